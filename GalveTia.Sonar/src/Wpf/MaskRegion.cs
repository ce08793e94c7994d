/*
 * Holds a range band and bearing span for masking, fixed at construction since the setters are
 * private.
 */
using System.Reflection;
using System.Windows;
using GalveTia.Unit;
using GalveTia.Unit.Attributes;

namespace GalveTia.Sonar.Wpf
{
    public class MaskRegion
    {
        public Unit.Unit MinRange { get; private set; }
        public Unit.Unit MaxRange { get; private set; }
        public float MinBearing { get; private set; }
        public float MaxBearing { get; private set; }

        public MaskRegion(Unit.Unit minRange, Unit.Unit maxRange, float minBearing, float maxBearing)
        {
            MinRange = minRange;
            MaxRange = maxRange;
            MinBearing = minBearing;
            MaxBearing = maxBearing;
        }

        /// <summary>
        /// Converts plain floats to Unit values through UnitExtensions.createUnit, passing this
        /// constructor's MethodBase, which carries the Distance UnitFactory attribute. Bearings
        /// stay raw floats, and no ordering between min and max is checked.
        /// </summary>
        [UnitFactory("Distance")]
        public MaskRegion(float minRange, float maxRange, float minBearing, float maxBearing)
        {
            MinRange = UnitExtensions.createUnit((double)minRange, MethodBase.GetCurrentMethod());
            MaxRange = UnitExtensions.createUnit((double)maxRange, MethodBase.GetCurrentMethod());
            MinBearing = minBearing;
            MaxBearing = maxBearing;
        }
    }
}
