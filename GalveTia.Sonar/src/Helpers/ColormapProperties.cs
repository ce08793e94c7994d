/*
 * Pairs a colormap file's path with its display name; only this assembly can set either.
 */
namespace GalveTia.Sonar.Helpers
{
    public class ColormapProperties
    {
        public string FileName { get; internal set; }
        public string ShowName { get; internal set; }
    }
}
