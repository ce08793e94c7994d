namespace GalveTia.Wpf.Arithmetic
{
    /// <summary>
    /// Interface for arithmetic functions that can be used by algorithms and generics
    /// </summary>
    public interface IArithmetic<T> where T : struct
    {
        /// <summary>
        /// Returns the wrapped value as a plain object, for callers that cannot use T.
        /// </summary>
        object ToBaseObject();
        T Add(T Argument);
        T Substract(T Argument);
        T Divide(T Argument);
        T Multiply(T Argument);

        bool TryParse(string ValAsString, out T Value);
        T Parse(string ValAsString);

        /// <summary>
        /// Lets generic algorithms test for zero, for example before a Divide.
        /// </summary>
        bool IsZero();
    }

    /// <summary>
    /// Names the four operations so a caller can choose one at run time.
    /// </summary>
    public enum Operation
    {
        Add,
        Substract,
        Divide,
        Multiply
    }
}
