/*
 * Formats a value by dividing it by the chosen SI prefix's factor and writing it with a fixed
 * number of decimals in the current culture, followed by the prefix symbol and the unit symbol.
 * The three tables are parallel: one index gives a prefix's name, symbol and factor.
 */
using System;
using System.Globalization;
using System.Linq;

namespace GalveTia.Unit.Formatters
{
    /// <summary>
    /// Writes a number with an SI prefix given by name ("kilo": 455000 Hz is "455 kHz") and a
    /// number of decimals.
    /// </summary>
    public class UnitUniversalFormatter
    {
        private static readonly string[] Names = { "", "milli", "centi", "deci", "kilo", "mega", "giga" };
        private static readonly string[] Symbols = { "", "m", "c", "d", "k", "M", "G" };
        private static readonly double[] Factors = { 1, 1e-3, 1e-2, 1e-1, 1e3, 1e6, 1e9 };

        private string _prefix = "";

        public UnitUniversalFormatter(uint precision)
        {
            Precision = precision;
        }

        public string Prefix
        {
            get { return _prefix; }
            set
            {
                // Null means no prefix; any other name missing from Names throws, so the IndexOf
                // in Format never returns -1.
                if (!Names.Contains(value ?? ""))
                {
                    throw new ArgumentException("Unknown SI prefix: " + value);
                }
                _prefix = value ?? "";
            }
        }

        public uint Precision { get; set; }

        public UnitUniversalFormatter Clone()
        {
            return new UnitUniversalFormatter(Precision) { Prefix = Prefix };
        }

        public string Format(double value, string symbol)
        {
            int p = Array.IndexOf(Names, _prefix);
            // For example, 455000 with "kilo" and precision 1: 455000 / 1e3 formatted as F1 gives
            // "455.0".
            string number = (value / Factors[p]).ToString("F" + Precision, CultureInfo.CurrentCulture);
            // An empty unit symbol gives the bare number, dropping the prefix symbol as well.
            return symbol.Length == 0 ? number : number + " " + Symbols[p] + symbol;
        }
    }
}
