/*
 * Exposes the application's settings and finds the colormap files with the .cmap extension,
 * turning each path into an entry with a capitalized display name. The search tries the current
 * working directory first. It falls back to the entry assembly's folder only when the working
 * directory holds no matches.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using GalveTia.Wpf.Commands;
using GalveTia.Wpf.Helpers;
using GalveTia.Wpf.Objects;
using GalveTia.Wpf.Controls;
using System.Diagnostics;
using Microsoft.Win32;
namespace GalveTia.Sonar.Helpers
{
    public static class Property
    {
        /// <summary>
        /// Returns the default settings instance typed as the base class, so callers need not
        /// reference the generated settings type.
        /// </summary>
        public static ApplicationSettingsBase Settings { get { return GalveTia.Sonar.Properties.Settings.Default; } }

    }

    internal class LocateColormaps
    {
        internal static IEnumerable<ColormapProperties> GetColormaps()
        {
            // first try current working path
            string path = Environment.CurrentDirectory;
            IEnumerable<string> files = FindFile.FindFiles(path, "*.cmap", false);

            // now try path of program (if its known) because current working path dosn't work on startup
            if (!files.Any())
            {
                path = string.Empty;
                try
                {
                    Assembly assembly = Assembly.GetEntryAssembly();
                    // With no entry assembly the method returns null rather than an empty
                    // sequence, so callers must handle both null and empty results.
                    if (assembly == null)
                        return null;

                    path = Path.GetDirectoryName(assembly.Location);
                }
                catch (Exception e)
                {
                    // Logs only the message text, then rethrows the original exception with its
                    // stack intact.
                    Trace.TraceError("Exception in GetColormaps {0}", e.Message);
                    throw;
                }
                files = FindFile.FindFiles(path, "*.cmap", false);
            }

            return CreateColorMapperProperties(files);
        }

        private static IEnumerable<ColormapProperties> CreateColorMapperProperties(IEnumerable<string> files)
        {
            // Runs lazily, creating an entry only as the result is enumerated. The display name
            // drops both folder and extension before its first letter is capitalized.
            foreach (string file in files)
                yield return new ColormapProperties { FileName = file, ShowName = StringLib.WithFirstLetterCapitalized(Path.GetFileNameWithoutExtension(file)) };
        }


    }
}
