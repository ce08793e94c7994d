/*
 * WPF user control code-behind with no logic beyond loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProViewer4.Controls
{
    #region HeadSelectionControl Class

    public partial class HeadSelectionControl : UserControl
    {
        #region Constructor

        public HeadSelectionControl()
        { InitializeComponent(); }

        #endregion
    }

    #endregion
}
