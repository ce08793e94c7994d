/*
 * Tests the GalveTia.Unit conversions. The Range property turns the Checked<float> field into a
 * Unit through the "Distance" configuration named in its attribute. Unit choices live on the
 * global UnitViewModel.ViewModel, so tests that change Distance.Current restore it in a finally
 * block. A further test covers display formatting and saving and reloading unit choices.
 */
using GalveTia.Unit;
using GalveTia.Unit.Attributes;
using GalveTia.Unit.Config;
using Xunit;

namespace ProViewer4.Tests
{
    public class UnitTests
    {
        /// <summary>
        /// Assigned by each test before Range is read; an unset Checked marks no value.
        /// </summary>
        private Checked<float> _range;

        [UnitFactory("Distance")]
        public Unit Range
        {
            get { return this.assignFloatPropertyUnit(_range, () => Range); }
        }

        private static UnitDefinition Distance
        {
            get { return UnitViewModel.ViewModel["Distance"].Definition; }
        }

        [Fact]
        public void DistanceShowsInTheChosenUnitWhileInternalStaysInMetres()
        {
            _range = 30.48f;
            var metres = Distance.Current;
            // Units[1] is feet, as the last test confirms; 30.48 m converts to 100.00 ft for
            // display.
            Distance.Current = Distance.Units[1];
            try
            {
                Assert.Equal("100.00 ft", Range.DisplayValue);
                // Internal, and the float cast, still give metres whatever unit is shown.
                Assert.Equal(30.48, Range.Internal, 4);
                Assert.Equal(30.48f, (float)Range, 4);
            }
            finally
            {
                Distance.Current = metres;
            }
        }

        [Fact]
        public void InvalidValueShowsAsNoValue()
        {
            // A default Checked shows as an empty string rather than as a number.
            _range = new Checked<float>();
            Assert.Equal("", Range.DisplayValue);
            _range = Validation.Invalid;
            Assert.False(Range.IsValid);
        }

        [Fact]
        public void HeadFrequencyShowsKilohertzWithoutDecimalsAndLeavesFrequencyAlone()
        {
            var units = UnitViewModel.ViewModel;
            // HeadFrequency is added as its own configuration from Frequency's. Changing its
            // formatter to kilo with no decimals turns 455000 into "455 kHz", while Frequency
            // keeps "455000.0 Hz".
            units.AddConfiguration("HeadFrequency", units["Frequency"]);
            var formatter = ((UnitFactory)units["HeadFrequency"]).Definition.Current.Formatter as GalveTia.Unit.Formatters.UnitUniversalFormatter;
            formatter.Prefix = "kilo";
            formatter.Precision = 0u;
            Assert.Equal("455 kHz", units["HeadFrequency"].Create(455000.0).DisplayValue);
            Assert.Equal("455000.0 Hz", units["Frequency"].Create(455000.0).DisplayValue);
        }

        [Fact]
        public void SavedUnitChoicesComeBackWithUpdate()
        {
            var metres = Distance.Current;
            Distance.Current = Distance.Units[1];
            try
            {
                // Saving feet, resetting to metres in memory and then calling Update must bring
                // feet back from the saved configuration.
                UnitConfigSection.Save(UnitViewModel.ViewModel);
                Distance.Current = metres;
                UnitConfigSection.Update(UnitViewModel.ViewModel);
                Assert.Equal("feet", Distance.Current.Name);
            }
            finally
            {
                Distance.Current = metres;
                // Saving again after the reset leaves the stored choice as metres for later runs.
                UnitConfigSection.Save(UnitViewModel.ViewModel);
            }
        }
    }
}
