using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;

namespace GalveTia.Wpf.Helpers
{
    /// <summary>
    /// Base of the models and view models: raises PropertyChanged by property name or by an
    /// expression such as () => Property.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(propertyExpression.ExtractPropertyName());
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// True when the object was made by a XAML designer rather than the running program.
        /// </summary>
        public bool IsInDesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }
    }
}
