using System.Windows;

namespace GalveTia.Wpf.Controls
{
    /// <summary>
    /// Where the logo shows on the sonar image, in snapshots and exported video. The logo art is
    /// not in the project: a blank placeholder.
    /// </summary>
    public class Logo : FrameworkElement
    {
    }
}
