using System;

namespace GalveTia.Sonar.Interfaces
{
    /// <summary>
    /// Turns image intensities into colours with a colour map, thresholds and gamma.
    /// </summary>
    public interface IColorMapper : IDisposable
    {
        bool AutoMode { get; set; }
        int AutoModeTopThresholdMinimum { get; set; }
        int TopThreshold { get; }
        int BottomThreshold { get; }
        float Gamma { get; set; }
        void SetThresholds(int top, int bottom);
        void GetTopColor(out uint r, out uint g, out uint b);
        void GetBottomColor(out uint r, out uint g, out uint b);
        void Load(string file);
    }
}
