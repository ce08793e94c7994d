using System;

namespace GalveTia.Sonar.Interfaces
{
    /// <summary>
    /// The image of a ping, XY or R-Theta, with its geometry.
    /// </summary>
    public interface IImage : IDisposable
    {
        int Width { get; }
        int Height { get; }
        int OriginCol { get; }
        int OriginRow { get; }
        double FOVMinAngle { get; }
        double FOVMaxAngle { get; }
        float MaxRangeOfPixel { get; }
        double GetPixelRange(int row, int col);
        double GetPixelRelativeBearing(int row, int col);
        void GetPixelCoordinateAtRangeBearing(float range, float radians, out int x, out int y);
        /// <summary>
        /// The coloured image, a WPF ImageSource; typed object so that the interface, and the
        /// models that pass images on, need no WPF assembly.
        /// </summary>
        object GetBitmap();
    }
}
