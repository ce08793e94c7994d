/*
 * Writes trace events of every level to a log file per process under the local application data
 * folder, so two running instances never share a file. Each entry is stamped with its date and
 * time. The three Trace methods map plain messages and exceptions onto the Information and Error
 * event types, always with event id zero.
 */
using System;
using System.Diagnostics;
using System.IO;
using ProViewer4.Interfaces;

namespace ProViewer4
{
    /// <summary>
    /// Traces to ProViewerTrace_&lt;process id&gt;.log in the user's application data folder
    /// (GalveTia\ProViewer4).
    /// </summary>
    public class ProViewerTrace : TraceSource, IProViewerTrace
    {
        public ProViewerTrace(int processId, string name)
            : base(name, SourceLevels.All)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GalveTia", "ProViewer4");
            // CreateDirectory does nothing when the folder already exists and creates any missing
            // parent folders, so the listener can open its file on the first run.
            Directory.CreateDirectory(folder);
            Listeners.Add(new TextWriterTraceListener(Path.Combine(folder, string.Format("{0}_{1}.log", name, processId)))
            {
                TraceOutputOptions = TraceOptions.DateTime
            });
        }

        public void TraceInfo(string message)
        {
            TraceEvent(TraceEventType.Information, 0, message);
        }

        public void TraceError(string message)
        {
            TraceEvent(TraceEventType.Error, 0, message);
        }

        public void TraceException(Exception exception)
        {
            // ToString puts the exception type, message, stack trace and any inner exceptions into
            // one Error entry.
            TraceEvent(TraceEventType.Error, 0, exception.ToString());
        }
    }
}
