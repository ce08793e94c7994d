namespace GalveTia.Wpf.Controls
{
    /// <summary>
    /// The context menu of the sonar image.
    /// </summary>
    public class ContextMenu : System.Windows.Controls.ContextMenu
    {
    }
}
