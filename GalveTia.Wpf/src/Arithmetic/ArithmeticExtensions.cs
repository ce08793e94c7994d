using System;
using System.Linq;

namespace GalveTia.Wpf.Arithmetic
{
    /// <summary>
    /// Generic arithmetic on the IArithmetic wrappers of this assembly.
    /// </summary>
    public static class ArithmeticExtensions
    {
        /// <summary>
        /// Applies one of the four operations.
        /// </summary>
        public static T Calculate<T>(this T value, T param, Operation op) where T : struct, IArithmetic<T>
        {
            switch (op)
            {
                case Operation.Add: return value.Add(param);
                case Operation.Substract: return value.Substract(param);
                case Operation.Divide: return value.Divide(param);
                default: return value.Multiply(param);
            }
        }

        /// <summary>
        /// The wrapper W (a struct implementing IArithmetic of W, made from a value of the target
        /// type) that does arithmetic for the target type; null when there is none.
        /// </summary>
        public static Type GetWrapperTypeOf(this Type targetType)
        {
            return typeof(ArithmeticExtensions).Assembly.GetTypes().FirstOrDefault(w =>
                w.IsValueType
                && typeof(IArithmetic<>).MakeGenericType(w).IsAssignableFrom(w)
                && w.GetConstructor(new[] { targetType }) != null);
        }
    }
}
