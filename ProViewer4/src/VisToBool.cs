using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProViewer4
{
    /// <summary>
    /// Converts a Visibility to a bool (Visible is true), or, Inverted, a bool to a Visibility
    /// (true is Visible, false Collapsed). Not negates the bool.
    /// </summary>
    public class VisToBool : IValueConverter
    {
        public bool Inverted { get; set; }
        public bool Not { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Inverted ? ToVisibility(value) : ToBool(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Inverted ? ToBool(value) : ToVisibility(value);
        }

        private object ToVisibility(object value)
        {
            return value is bool && (bool)value != Not ? Visibility.Visible : Visibility.Collapsed;
        }

        private object ToBool(object value)
        {
            return value is Visibility && ((Visibility)value == Visibility.Visible) != Not;
        }
    }
}
