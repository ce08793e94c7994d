/*
 * Adapts a ZALVENOR.ImageGenerator to IImageGenerator for one head. The constructor creates the
 * SDK generator and binds it to the head. Each image or range request converts the ping to a
 * PingModel, passes it to the SDK and wraps the result in an ImageModel or RangeDataModel. Setting
 * calls go straight to the SDK object. The wrapper creates the SDK generator and disposes it in
 * Dispose.
 */
using GalveTia.Sonar.Interfaces;

namespace GalveTia.Sonar.SdkWrapper
{
    internal sealed class ImageGeneratorModel : IImageGenerator
    {
        private readonly ZALVENOR.ImageGenerator _Sdk;
        private readonly HeadModel _Head;

        internal ImageGeneratorModel(HeadModel Head)
        {
            _Head = Head;
            _Sdk = new ZALVENOR.ImageGenerator();
            // The head is bound here, so every later image or range call works against this head.
            _Sdk.SetHead(Head);
        }

        public IHead Head
        {
            get { return _Head; }
        }

        public IImage GetImageRTheta(IPing ping, IColorMapper ColorMapper)
        {
            // Only PingModel pings can reach the SDK. A ping of another type, or null, becomes
            // null after the cast and throws ArgumentException.
            var ping_model = ping as PingModel;

            if (ping_model == null) { throw new System.ArgumentException(); }

            return new ImageModel(_Sdk.GetImageRTheta(ping_model), ColorMapper);
        }

        public IImage GetImageXY(IPing ping, IColorMapper ColorMapper)
        {
            var ping_model = ping as PingModel;

            if (ping_model == null) { throw new System.ArgumentException(); }

            return new ImageModel(_Sdk.GetImageXY(ping_model), ColorMapper);
        }

        public IRangeData GetRangeData(IPing ping)
        {
            var ping_model = ping as PingModel;

            if (ping_model == null) { throw new System.ArgumentException(); }

            return new RangeDataModel(_Sdk.GetRangeProfile(ping_model));
        }

        public void SetXYImageSize(int width, int height)
        {
            _Sdk.SetXYImageSize(width, height);
        }

        public void SetRThetaImageWidth(int width)
        {
            _Sdk.SetRThetaImageWidth(width);
        }

        public void SetRangeResolution(float resolution)
        {
            _Sdk.SetRangeResolution(resolution);
        }

        public void SetRangeDataThreshold(ushort threshold)
        {
            _Sdk.SetRangeProfileIntensityThreshold(threshold);
        }

        public void SetAutoRangeResolution()
        {
            _Sdk.SetImageResolutionPolicy(ZALVENOR.ImageRes.Auto);
        }

        /// <summary>
        /// The filter is cast by numeric value to the SDK flag enum, so both enums must use the
        /// same numbering.
        /// </summary>
        public void SetImageFilterFlags(ImageFilter filter)
        {
            _Sdk.SetImageFilterFlags((ZALVENOR.ImageFilterFlags)filter);
        }

        public int MapAlgorithm
        {
            get
            {
                return _Sdk.MapAlgorithm;
            }
            set
            {
                _Sdk.SetMapAlgorithm(value);
            }
        }

        public void Dispose()
        {
            // Releases only the SDK generator this wrapper created. The head passed to the
            // constructor is not disposed.
            _Sdk.Dispose();
        }
    }
}
