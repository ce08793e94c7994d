/*
 * Reads an optional script name and an optional .son recording path from the program arguments.
 */
using System;
using System.Linq;

namespace ProViewer4.DomainModels
{
    /// <summary>
    /// The command line: ProViewer4.exe [recording.son] [-script NAME], where NAME is a test
    /// script in %ROOT%\test_scripts.
    /// </summary>
    public class CommandLineOptions
    {
        public CommandLineOptions(string[] args)
        {
            // Only the first -script or /script counts.
            int script = Array.FindIndex(args, a => a == "-script" || a == "/script");
            // A trailing -script with nothing after it leaves ScriptPath null.
            if (script >= 0 && script + 1 < args.Length)
            {
                ScriptPath = args[script + 1];
            }
            // For example, {"-script", "a.son", "b.son"} gives ScriptPath "a.son" and
            // SonarFilePath "b.son".
            SonarFilePath = args.FirstOrDefault(a => a.EndsWith(".son", StringComparison.OrdinalIgnoreCase) && a != ScriptPath);
        }

        public bool IsToLoadSonarFile { get { return SonarFilePath != null; } }
        public string SonarFilePath { get; private set; }
        public bool IsScriptRequest { get { return ScriptPath != null; } }
        public string ScriptPath { get; private set; }
    }
}
