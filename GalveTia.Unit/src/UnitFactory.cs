using System;
using System.Collections.Generic;
using System.Linq;
using GalveTia.Unit.Formatters;

namespace GalveTia.Unit
{
    /// <summary>
    /// One unit the user can show a kind in: External = Internal * Factor + Offset, written by
    /// its formatter, or as text of its own (dates, degrees and minutes).
    /// </summary>
    public class DisplayUnit
    {
        private readonly Func<double, string> _text;

        public DisplayUnit(string name, string symbol, double factor, double offset, uint precision, Func<double, string> text = null)
        {
            Name = name;
            Symbol = symbol;
            Factor = factor;
            Offset = offset;
            Formatter = new UnitUniversalFormatter(precision);
            _text = text;
        }

        public string Name { get; private set; }
        public string Symbol { get; private set; }
        public double Factor { get; private set; }
        public double Offset { get; private set; }
        public UnitUniversalFormatter Formatter { get; private set; }

        public double ToExternal(double value)
        {
            return value * Factor + Offset;
        }

        public string Format(double value)
        {
            return _text != null ? _text(value) : Formatter.Format(ToExternal(value), Symbol);
        }

        public DisplayUnit Clone()
        {
            return new DisplayUnit(Name, Symbol, Factor, Offset, 0, _text) { Formatter = Formatter.Clone() };
        }
    }

    /// <summary>
    /// The units a kind can be shown in, and the one chosen.
    /// </summary>
    public class UnitDefinition
    {
        public UnitDefinition(IEnumerable<DisplayUnit> units)
        {
            Units = units.ToList();
            Current = Units[0];
        }

        public IList<DisplayUnit> Units { get; private set; }

        public DisplayUnit Current { get; set; }
    }

    /// <summary>
    /// Makes the Unit values of one configuration (a unit kind such as "Distance").
    /// </summary>
    public class UnitFactory
    {
        public UnitFactory(string name, UnitDefinition definition)
        {
            Name = name;
            Definition = definition;
        }

        public string Name { get; private set; }

        public UnitDefinition Definition { get; private set; }

        public Unit Create(Checked<double> value)
        {
            return new Unit(this, value, value.IsValid);
        }

        /// <summary>
        /// The Unit of a value given in the user's chosen unit.
        /// </summary>
        public Unit CreateFromExternal(double external)
        {
            return Create((external - Definition.Current.Offset) / Definition.Current.Factor);
        }

        /// <summary>
        /// A configuration of its own with this one's units, formatters and choice.
        /// </summary>
        public UnitFactory Copy(string name)
        {
            var units = Definition.Units.Select(u => u.Clone()).ToList();
            var definition = new UnitDefinition(units) { Current = units[Definition.Units.IndexOf(Definition.Current)] };
            return new UnitFactory(name, definition);
        }
    }
}
