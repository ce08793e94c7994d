using System;
using System.Globalization;
using System.Windows.Data;
using GalveTia.Unit;

namespace GalveTia.Sonar.Wpf
{
    /// <summary>
    /// Shows a Unit as its number in the user's unit, and makes a Unit of the unit configuration
    /// named by the converter parameter ("Distance" ...) from a number the user typed.
    /// </summary>
    public class UnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var unit = value as GalveTia.Unit.Unit;
            return unit == null || !unit.IsValid ? "" : unit.External.ToString("0.###", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double external;
            if (!double.TryParse(value as string, NumberStyles.Float, culture, out external))
            {
                return Binding.DoNothing;
            }
            return UnitViewModel.ViewModel[(string)parameter].CreateFromExternal(external);
        }
    }
}
