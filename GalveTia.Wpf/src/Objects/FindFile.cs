using System.Collections.Generic;
using System.IO;

namespace GalveTia.Wpf.Objects
{
    public static class FindFile
    {
        /// <summary>
        /// The files in the folder (and its subfolders when recursive) whose names fit the
        /// pattern; none when the folder does not exist.
        /// </summary>
        public static IEnumerable<string> FindFiles(string path, string pattern, bool recursive)
        {
            if (!Directory.Exists(path))
            {
                return new string[0];
            }
            return Directory.EnumerateFiles(path, pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }
    }
}
