/*
 * Converts a bound value to and from its visual form through a RangeSlider held in
 * RangeSliderValue. Convert calls the slider's ConvertToVisual, and ConvertBack calls its Convert.
 * Deriving from Freezable gives the converter dependency properties, so the slider itself can be
 * supplied by a binding.
 */
namespace GalveTia.Wpf.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Markup;

	public class RangeSliderValueConverter : Freezable, IValueConverter
	{
		
		public RangeSlider RangeSliderValue
		{
			get { return GetValue(RangeSliderValueProperty) as RangeSlider; }
			set { SetValue(RangeSliderValueProperty, value); }
		}

		public static readonly DependencyProperty RangeSliderValueProperty =
			DependencyProperty.Register("RangeSliderValue", typeof(RangeSlider), typeof(RangeSliderValueConverter));

		/// <summary>
		/// Freezable requires this override, and it creates the new instances used when the
		/// converter is cloned.
		/// </summary>
		protected override Freezable CreateInstanceCore()
		{
			return new RangeSliderValueConverter();
		}

		#region IValueConverter Members
		
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// With no slider assigned, both directions return null instead of throwing.
			if (RangeSliderValue == null)
			{
				return null;
			}

			return RangeSliderValue.ConvertToVisual(value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (RangeSliderValue == null)
			{
				return null;
			}

			return RangeSliderValue.Convert(value);
		}

		#endregion
	}
}
