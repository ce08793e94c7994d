namespace GalveTia.Wpf.Helpers
{
    public static class StringLib
    {
        /// <summary>
        /// The text without one trailing c, if it ends in one.
        /// </summary>
        public static string WithoutAtEnd(string s, char c)
        {
            return s.Length > 0 && s[s.Length - 1] == c ? s.Substring(0, s.Length - 1) : s;
        }

        public static string WithFirstLetterCapitalized(string s)
        {
            return string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0]) + s.Substring(1);
        }
    }
}
