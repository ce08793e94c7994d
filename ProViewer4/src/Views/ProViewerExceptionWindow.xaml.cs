/*
 * WPF window that stores an exception view model in its DataContext for XAML bindings.
 */
using System.Windows;
using ProViewer4.Interfaces;

namespace ProViewer4.Views
{
    public partial class ProViewerExceptionWindow : Window
    {
        #region Properties

        /// <summary>
        /// The getter casts DataContext, throwing InvalidCastException if an object of another type
        /// was set.
        /// </summary>
        public IProViewerExceptionViewModel ProViewerExceptionViewModel
        { get { return (IProViewerExceptionViewModel)DataContext; } set { DataContext = value; } }

        #endregion

        #region Constructor

        public ProViewerExceptionWindow()
        { InitializeComponent(); }

        #endregion
    }
}
