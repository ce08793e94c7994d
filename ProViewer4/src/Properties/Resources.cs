/*
 * Fixed English texts for the bug report, returned as constants rather than read from a resource
 * file. Those with {0} are format strings that take one value, such as the user or machine name.
 * The others are headings, or a message shown as it stands.
 */
namespace ProViewer4.Properties
{
    /// <summary>
    /// Texts of the bug report.
    /// </summary>
    internal static class Resources
    {
        internal static string Username { get { return "User name: {0}"; } }
        internal static string MachineName { get { return "Machine name: {0}"; } }
        internal static string IPAddress { get { return "IP address: {0}"; } }
        internal static string Stacktrace { get { return "Stack trace:"; } }
        internal static string InnerException { get { return "Inner exception:"; } }
        internal static string Assemblies { get { return "Loaded assemblies:"; } }
        internal static string UnableToProcessResult { get { return "The bug report service gave a result that could not be processed."; } }
    }
}
