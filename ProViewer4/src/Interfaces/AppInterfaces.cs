using System;
using System.Diagnostics;

namespace ProViewer4.Interfaces
{
    /// <summary>
    /// The product's name and version.
    /// </summary>
    public interface IAppVersion
    {
        string ProductName { get; }
        string ProductNameShort { get; }
        string Version { get; }
    }

    /// <summary>
    /// A view model of the application as a whole.
    /// </summary>
    public interface IApplicationViewModel
    {
        void LoadSettings();
    }

    /// <summary>
    /// The program's trace: a file of what happened, for support.
    /// </summary>
    public interface IProViewerTrace
    {
        SourceSwitch Switch { get; }
        void TraceInfo(string message);
        void TraceError(string message);
        void TraceException(Exception exception);
        void Flush();
        void Close();
    }

    /// <summary>
    /// What the exception window shows and submits.
    /// </summary>
    public interface IProViewerExceptionViewModel
    {
    }
}
