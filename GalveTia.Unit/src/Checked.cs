namespace GalveTia.Unit
{
    public enum Validation
    {
        Invalid,
    }

    /// <summary>
    /// A value that may be missing: empty (new Checked&lt;T&gt;() or Validation.Invalid) is not
    /// valid; one made from a T is. An invalid value converts to default(T).
    /// </summary>
    public class Checked<T> where T : struct
    {
        private readonly T _value;

        public Checked()
        {
        }

        public Checked(T value)
        {
            _value = value;
            IsValid = true;
        }

        public bool IsValid { get; private set; }

        public static implicit operator Checked<T>(T value)
        {
            return new Checked<T>(value);
        }

        public static implicit operator T(Checked<T> value)
        {
            return value._value;
        }

        public static implicit operator Checked<T>(Validation validation)
        {
            return new Checked<T>();
        }
    }
}
