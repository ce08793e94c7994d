using System.ComponentModel;

namespace GalveTia.Wpf.Interfaces
{
    /// <summary>
    /// This interface is implemented by all sources that can get a OnPropertyChanged<> OnPropertyChangedEvent 
    /// </summary>
    public interface IOnPropertyChanged
    {
        /// <summary>
        /// Lets a helper raise the change event for the object without access to its event field.
        /// </summary>
        void OnPropertyChanged(PropertyChangedEventArgs e);
    }
}
