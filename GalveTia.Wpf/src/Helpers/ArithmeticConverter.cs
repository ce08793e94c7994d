/*
 * Binding converter that applies Operation, which is Add by default, between the bound value and
 * the ConverterParameter, and ConvertBack applies the inverse operation. GetWrapperTypeOf maps the
 * target type to an IArithmetic wrapper, and the generic Calculate is invoked by reflection with
 * that type to parse both operands and compute the result.
 */
namespace GalveTia.Wpf.Helpers
{
	using System;
	using System.Globalization;
	using System.Reflection;
	using System.Windows.Data;
	using GalveTia.Wpf.Arithmetic;

	public class ArithmeticConverter : IValueConverter
	{
		public ArithmeticConverter()
		{
			Operation = Operation.Add;
		}

		public Operation Operation { get; set; }

		private object Calculate<T>(object Value, object Parameter, Operation calculation)
			where T : struct, IArithmetic<T>
		{
			T value = default(T);
			T param = default(T);

			// TryParse is an instance member of the interface, so it is called on the default
			// value. If either operand's text fails to parse, the result is null.
			if (!value.TryParse(Value.ToString(), out value))
			{
				return null;
			}

			if (!value.TryParse(Parameter.ToString(), out param))
			{
				return null;
			}

			return value.Calculate(param, calculation).ToBaseObject();
		}

		private object DoCalculate(object value, Type targetType, object parameter, Operation calculation)
		{
			if (value == null || parameter == null || targetType == null)
			{
				return null;
			}

			// When GetWrapperTypeOf yields null, the binding receives null instead of an
			// exception.
			Type inputType = targetType.GetWrapperTypeOf();
			if (inputType == null)
			{
				return null;
			}

			// The wrapper type is only known at runtime, so the generic Calculate is looked up and
			// closed with MakeGenericMethod before it is invoked.
			MethodInfo methodCalc = typeof(ArithmeticConverter)
				.GetMethod("Calculate", BindingFlags.Instance | BindingFlags.NonPublic);
			if (methodCalc == null)
			{
				return null;
			}

			MethodInfo genericMethodCalc = methodCalc.MakeGenericMethod(inputType);
			return genericMethodCalc.Invoke(this, new object[] { value, parameter, calculation });
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (parameter == null)
			{
				// A missing parameter throws, unlike the other failure paths, which return null.
				throw new ArgumentException("ConverterParameter should have a value");
			}

			return DoCalculate(value, targetType, parameter, Operation);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (parameter == null)
			{
				throw new ArgumentException("ConverterParameter should have a value");
			}

			Operation calculation;
			// ConvertBack undoes Convert with the inverse operation. With Add and a parameter of
			// 5, Convert maps 10 to 15 and ConvertBack maps 15 back to 10. Any other Operation
			// value returns null.
			switch (Operation)
			{
				case Operation.Add:
					calculation = Operation.Substract;
					break;
				case Operation.Substract:
					calculation = Operation.Add;
					break;
				case Operation.Divide:
					calculation = Operation.Multiply;
					break;
				case Operation.Multiply:
					calculation = Operation.Divide;
					break;
				default:
					return null;
			}

			return DoCalculate(value, targetType, parameter, calculation);
		}

		private delegate T ArithmeticFn<T>(T arg);
	}
}
