using ProViewer4.Interfaces;
using ProViewer4.MessageBox;

namespace ProViewer4
{
    /// <summary>
    /// What the rest of the program asks of the application.
    /// </summary>
    public interface IApp
    {
        IInterlocution Interlocution { get; }
        IProViewerTrace ProViewerTrace { get; }
        string Version { get; }
        string VendorName { get; }
        string ExecutablePath { get; }
        string ProductIdentificationPrefix { get; }
        string ThisApplicationDataFolder { get; }
    }
}
