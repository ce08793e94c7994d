using System.Windows.Controls;

namespace ProViewer4
{
    /// <summary>
    /// The pan-and-tilt unit's controls, over the window's PanTiltViewModel (PT).
    /// </summary>
    public partial class PanTiltPanel : UserControl
    {
        public PanTiltPanel()
        {
            InitializeComponent();
        }
    }
}
