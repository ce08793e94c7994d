/*
 * Holds one shared table of unit configurations, each a UnitFactory over a list of DisplayUnit
 * entries, keyed by name and built once in the private constructor. Callers reach the table
 * through the static ViewModel instance, look entries up by name or enumerate them, and may add
 * copies under new names. Two entries format values with their own functions: seconds since the
 * Unix epoch become dates, and signed degrees become degrees, decimal minutes and a hemisphere
 * letter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GalveTia.Unit
{
    /// <summary>
    /// The unit configurations of the program, by name.
    /// </summary>
    public class UnitViewModel
    {
        /// <summary>
        /// Created when the type is first used, so every caller shares this one table.
        /// </summary>
        private static readonly UnitViewModel _viewModel = new UnitViewModel();
        /// <summary>
        /// Keys use the default string comparer, so lookups are case-sensitive.
        /// </summary>
        private readonly Dictionary<string, UnitFactory> _configurations = new Dictionary<string, UnitFactory>();

        private UnitViewModel()
        {
            // 1 / 0.3048 ≈ 3.2808, the number of feet in one metre.
            Add("Distance", new DisplayUnit("metres", "m", 1, 0, 2), new DisplayUnit("feet", "ft", 1 / 0.3048, 0, 2));
            // Math.PI / 180 is the number of radians in one degree.
            Add("Angle", new DisplayUnit("degrees", "°", 1, 0, 1), new DisplayUnit("radians", "rad", Math.PI / 180, 0, 3));
            Add("Frequency", new DisplayUnit("hertz", "Hz", 1, 0, 1), new DisplayUnit("per minute", "/min", 60, 0, 0));
            // 3600 / 1852.0 ≈ 1.9438 knots per metre per second; the .0 keeps the division in
            // floating point, since 3600 / 1852 in integers gives 1.
            Add("Speed", new DisplayUnit("metres per second", "m/s", 1, 0, 1), new DisplayUnit("knots", "kn", 3600 / 1852.0, 0, 1),
                new DisplayUnit("feet per second", "ft/s", 1 / 0.3048, 0, 1));
            // 1.8 and 32 match °F = °C × 1.8 + 32.
            Add("Temperature", new DisplayUnit("degrees Celsius", "°C", 1, 0, 1), new DisplayUnit("degrees Fahrenheit", "°F", 1.8, 32, 1));
            Add("Date/Time", new DisplayUnit("UTC", "", 1, 0, 0, s => Time(s).ToString("yyyy-MM-dd HH:mm:ss") + " UTC"),
                new DisplayUnit("local time", "", 1, 0, 0, s => Time(s).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")));
            Add("Latitude", new DisplayUnit("degrees", "°", 1, 0, 6), new DisplayUnit("degrees and minutes", "", 1, 0, 0, d => Minutes(d, "N", "S")));
            Add("Longitude", new DisplayUnit("degrees", "°", 1, 0, 6), new DisplayUnit("degrees and minutes", "", 1, 0, 0, d => Minutes(d, "E", "W")));
        }

        public static UnitViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public UnitFactory this[string name]
        {
            // An unknown name throws KeyNotFoundException.
            get { return _configurations[name]; }
        }

        public IEnumerable<UnitFactory> Configurations
        {
            get { return _configurations.Values; }
        }

        /// <summary>
        /// Adds a configuration that starts as a copy of 'source' and then goes its own way.
        /// </summary>
        public void AddConfiguration(string name, UnitFactory source)
        {
            // An existing entry of the same name, built-in or not, is replaced.
            _configurations[name] = source.Copy(name);
        }

        private void Add(string name, params DisplayUnit[] units)
        {
            _configurations[name] = new UnitFactory(name, new UnitDefinition(units));
        }

        private static DateTime Time(double unixSeconds)
        {
            // For example, 86400 seconds gives 1970-01-02 00:00:00 UTC.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixSeconds);
        }

        private static string Minutes(double degrees, string positive, string negative)
        {
            double a = Math.Abs(degrees);
            // For example, -33.5 gives a = 33.5, 33 whole degrees and 0.5 × 60 = 30 minutes, which
            // is "33° 30.000' S".
            return string.Format(CultureInfo.CurrentCulture, "{0}° {1:00.000}' {2}", (int)a, (a - (int)a) * 60, degrees < 0 ? negative : positive);
        }
    }
}
