using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GalveTia.Unit.Config
{
    /// <summary>
    /// Keeps the user's unit choices between runs: for each configuration the chosen unit and its
    /// formatter's prefix and precision, in Units.config in the user's application data folder.
    /// </summary>
    public static class UnitConfigSection
    {
        private static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalveTia", "Units.config"); }
        }

        /// <summary>
        /// Applies the saved choices to the configurations that exist.
        /// </summary>
        public static void Update(UnitViewModel units)
        {
            if (!File.Exists(FilePath))
            {
                return;
            }
            foreach (var saved in XDocument.Load(FilePath).Root.Elements("unit"))
            {
                UnitFactory factory;
                try { factory = units[(string)saved.Attribute("name")]; }
                catch (System.Collections.Generic.KeyNotFoundException) { continue; }
                var chosen = factory.Definition.Units.FirstOrDefault(u => u.Name == (string)saved.Attribute("display"));
                if (chosen == null)
                {
                    continue;
                }
                factory.Definition.Current = chosen;
                chosen.Formatter.Prefix = (string)saved.Attribute("prefix");
                chosen.Formatter.Precision = (uint)saved.Attribute("precision");
            }
        }

        public static void Save(UnitViewModel units)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            new XDocument(new XElement("units", units.Configurations.Select(f => new XElement("unit",
                new XAttribute("name", f.Name),
                new XAttribute("display", f.Definition.Current.Name),
                new XAttribute("prefix", f.Definition.Current.Formatter.Prefix),
                new XAttribute("precision", f.Definition.Current.Formatter.Precision))))).Save(FilePath);
        }
    }
}
