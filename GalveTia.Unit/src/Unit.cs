namespace GalveTia.Unit
{
    /// <summary>
    /// A value of one unit kind: Internal in the model's unit (metres, degrees, Hz ...), External
    /// and DisplayValue in the unit that the user chose for the kind. A value made from an invalid
    /// Checked shows as no value.
    /// </summary>
    public class Unit
    {
        private readonly UnitFactory _factory;

        public Unit(UnitFactory factory, double value, bool isValid)
        {
            _factory = factory;
            Internal = isValid ? value : double.NaN;
            IsValid = isValid;
        }

        public bool IsValid { get; private set; }

        public double Internal { get; private set; }

        public double External
        {
            get { return _factory.Definition.Current.ToExternal(Internal); }
        }

        public string DisplayValue
        {
            get { return IsValid ? _factory.Definition.Current.Format(Internal) : string.Empty; }
        }

        public override string ToString()
        {
            return DisplayValue;
        }

        public static explicit operator double(Unit unit)
        {
            return unit.Internal;
        }

        public static explicit operator float(Unit unit)
        {
            return (float)unit.Internal;
        }
    }
}
