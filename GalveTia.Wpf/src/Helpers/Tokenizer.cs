using System.Collections.Generic;
using System.Linq;

namespace GalveTia.Wpf.Helpers
{
    public static class Tokenizer
    {
        /// <summary>
        /// Splits the text at white space into words. Unless newlines are ignored, each line end
        /// is a token "\n" of its own.
        /// </summary>
        public static List<string> ListFrom(string text, bool doIgnoreNewline)
        {
            var tokens = new List<string>();
            var lines = text.Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                tokens.AddRange(lines[i].Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries));
                if (!doIgnoreNewline && i < lines.Length - 1)
                {
                    tokens.Add("\n");
                }
            }
            return tokens;
        }
    }
}
