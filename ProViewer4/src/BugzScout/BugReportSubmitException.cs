using System;

namespace ProViewer4.BugzScout
{
    /// <summary>
    /// A bug report could not be submitted.
    /// </summary>
    public class BugReportSubmitException : Exception
    {
        public BugReportSubmitException(string message)
            : base(message)
        {
        }
    }
}
