using System;

namespace ProViewer4
{
    public static class DateStringGenerator
    {
        /// <summary>
        /// A file name made of the local date and time and the extension, such as
        /// 2026-12-13_14-05-09.son.
        /// </summary>
        public static string generate(string extension)
        {
            return DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + extension;
        }
    }
}
