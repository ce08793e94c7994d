// Stand-in for the Extended WPF Toolkit assembly WPFToolkit.Extended (not served here): only the
// DoubleUpDown that ProViewer4's settings menu places, as a plain numeric box. See README.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A text box for a number; Value follows what is typed when it parses.
    /// </summary>
    public class DoubleUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?),
            typeof(DoubleUpDown), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DoubleUpDown)d).ShowValue()));

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            double value;
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
            {
                Value = value;
            }
        }

        private void ShowValue()
        {
            string text = Value.HasValue ? Value.Value.ToString(CultureInfo.CurrentCulture) : "";
            double shown;
            if (!double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out shown) || shown != Value)
            {
                Text = text;
            }
        }
    }
}
