using System;
using GalveTia.Sonar.FENBETO;
using GalveTia.Sonar.Interfaces;

namespace ProViewer4.Models
{
    /// <summary>
    /// The sonar model of ProViewer4: besides the image it shows, it makes the XY and R-Theta
    /// images that the data stream needs (RequiresXy, RequiresRTheta); those are raised through
    /// ImageDataReceived with UseForDisplay false. PingShown follows the shown image of each ping.
    /// </summary>
    public class SonarModel : GalveTia.Sonar.Model.SonarModel
    {
        private readonly ImageGeneratorThreadProxy _streamGenerator = new ImageGeneratorThreadProxy();
        private IColorMapper _colorMapper;

        public SonarModel(SonarController sonarRun, IColorMapper colorMapper)
            : base(sonarRun, colorMapper)
        {
            _colorMapper = colorMapper;
            // Stream images come in the generator's automatic size and resolution.
            _streamGenerator.SetXYImageSize(-1, -1);
            _streamGenerator.SetRThetaImageWidth(-1);
            _streamGenerator.SetAutoRangeResolution();
        }

        public bool RequiresXy { get; set; }
        public bool RequiresRTheta { get; set; }

        /// <summary>
        /// Raised for a ping that playback brought (not one fetched by GetPing) once every
        /// ImageDataReceived handler of its shown image has run, so an export that ends at that
        /// ping has ended before the recorder hears of it.
        /// </summary>
        public event EventHandler<PingEventArgs> PingShown = (s, e) => { };

        public override void UpdateSonar(IColorMapper colorMapper, SonarController sonarRun)
        {
            _colorMapper = colorMapper;
            base.UpdateSonar(colorMapper, sonarRun);
        }

        protected override void ImageXyCalculation(ref ImageThreadProperties properties, IPing ping, bool external)
        {
            base.ImageXyCalculation(ref properties, ping, external);
            if (properties.Image == null && RequiresXy)
            {
                properties.Image = _streamGenerator.GetImageXY(ping, _colorMapper);
            }
        }

        protected override void ImageRThetaCalculation(ref ImageThreadProperties properties, IPing ping, bool external)
        {
            base.ImageRThetaCalculation(ref properties, ping, external);
            if (properties.Image == null && RequiresRTheta)
            {
                properties.Image = _streamGenerator.GetImageRTheta(ping, _colorMapper);
            }
        }

        protected override void ImageXyExpose(ref ImageThreadProperties properties, IPing ping, bool external)
        {
            base.ImageXyExpose(ref properties, ping, external);
            Shown(properties, ping, external);
        }

        protected override void ImageRThetaExpose(ref ImageThreadProperties properties, IPing ping, bool external)
        {
            base.ImageRThetaExpose(ref properties, ping, external);
            Shown(properties, ping, external);
        }

        private void Shown(ImageThreadProperties properties, IPing ping, bool external)
        {
            if (properties.UseForDisplay && !external)
            {
                PingShown(this, new PingEventArgs(ping));
            }
        }
    }
}
