/*
 * Declares the per-head image maker: a head's pings go in, and XY or R-Theta images coloured
 * through a colour mapper, or range data, come out, shaped by the size, resolution, filter and
 * threshold setters.
 */
using System;

namespace GalveTia.Sonar.Interfaces
{
    /// <summary>
    /// Makes the images and range data of a head's pings.
    /// </summary>
    public interface IImageGenerator : IDisposable
    {
        IHead Head { get; }
        int MapAlgorithm { get; set; }
        IImage GetImageXY(IPing ping, IColorMapper ColorMapper);
        IImage GetImageRTheta(IPing ping, IColorMapper ColorMapper);
        IRangeData GetRangeData(IPing ping);
        void SetXYImageSize(int width, int height);
        void SetRThetaImageWidth(int width);
        void SetRangeResolution(float resolution);
        void SetAutoRangeResolution();
        void SetImageFilterFlags(ImageFilter filter);
        void SetRangeDataThreshold(ushort threshold);
    }
}
