using System;
using System.IO;
using Xunit;
using ZALVENOR;

namespace ProViewer4.Tests
{
    public class ZalvenorImageTests : IDisposable
    {
        private readonly Sonar _sonar = new Sonar();
        private readonly Head _head;
        private readonly ImageGenerator _generator = new ImageGenerator();
        private readonly Ping _ping;

        public ZalvenorImageTests()
        {
            _sonar.Open("NET", "127.0.0.1");
            _head = _sonar.GetHead(0);
            _generator.SetHead(_head);
            _ping = _head.GetPing(-1);
        }

        public void Dispose()
        {
            _head.Dispose();
            _sonar.Dispose();
        }

        private static void Brightest(MagImage image, out int row, out int col)
        {
            row = col = 0;
            for (int r = 0; r < image.Height; r++)
                for (int c = 0; c < image.Width; c++)
                    if (image.GetPixel(r, c) > image.GetPixel(row, col)) { row = r; col = c; }
        }

        private float ProfileRangeAt(double bearing)
        {
            var profile = _generator.GetRangeProfile(_ping);
            var ranges = new float[profile.Count];
            var bearings = new float[profile.Count];
            profile.CopyRangeValues(ranges, ranges.Length);
            profile.CopyBearingValues(bearings, bearings.Length);
            int nearest = 0;
            for (int i = 0; i < bearings.Length; i++)
                if (Math.Abs(bearings[i] - bearing) < Math.Abs(bearings[nearest] - bearing)) nearest = i;
            return ranges[nearest];
        }

        [Fact]
        public void XyImageHasTheAskedSizeAndShowsTheSeabedAtItsRange()
        {
            _generator.SetXYImageSize(300, 200);
            var image = _generator.GetImageXY(_ping);
            Assert.Equal(300, image.Width);
            Assert.Equal(200, image.Height);
            Assert.Equal(ImageType.XY, image.ImageType);
            int row, col;
            Brightest(image, out row, out col);
            double range = image.GetPixelRange(row, col);
            Assert.InRange(range - ProfileRangeAt(image.GetPixelRelativeBearing(row, col)), -0.5, 0.5);
            int x, y;
            image.GetPixelCoordinateAtRangeBearing((float)range, (float)image.GetPixelRelativeBearing(row, col), out x, out y);
            Assert.InRange(x, col - 1, col + 1);
            Assert.InRange(y, row - 1, row + 1);
        }

        [Fact]
        public void RThetaImageHasTheAskedWidthAndShowsTheSeabedAtItsRange()
        {
            _generator.SetRThetaImageWidth(128);
            var image = _generator.GetImageRTheta(_ping);
            Assert.Equal(128, image.Width);
            Assert.Equal(ImageType.RTHETA, image.ImageType);
            int row, col;
            Brightest(image, out row, out col);
            Assert.InRange(image.GetPixelRange(row, col) - ProfileRangeAt(image.GetPixelRelativeBearing(row, col)), -0.5, 0.5);
        }

        [Fact]
        public void RangeProfileFindsTheSeabedInEachBeamThatSeesIt()
        {
            _generator.SetXYImageSize(400, 300);
            var image = _generator.GetImageXY(_ping);
            var profile = _generator.GetRangeProfile(_ping);
            var ranges = new float[profile.Count];
            var bearings = new float[profile.Count];
            profile.CopyRangeValues(ranges, ranges.Length);
            profile.CopyBearingValues(bearings, bearings.Length);
            Assert.Equal(999f, ranges[0]);
            Assert.True(ranges[ranges.Length / 2] < _head.StopRange);
            for (int i = 0; i < ranges.Length; i++)
            {
                if (ranges[i] >= 999) continue;
                int x, y;
                image.GetPixelCoordinateAtRangeBearing(ranges[i], bearings[i], out x, out y);
                int echo = 0;
                for (int r = y - 1; r <= y + 1; r++)
                    for (int c = x - 1; c <= x + 1; c++)
                        echo = Math.Max(echo, image.GetPixel(r, c));
                Assert.True(echo > 1000, "no echo where beam " + i + " found the seabed");
            }
        }

        [Fact]
        public void ColorMapFollowsThresholdsAndGamma()
        {
            _generator.SetRThetaImageWidth(32);
            var image = _generator.GetImageRTheta(_ping);
            using (var mapper = new ColorMapper())
            {
                mapper.Load("Grayscale.cmap");
                mapper.SetThresholds(20000, 40);
                mapper.SetGamma(2);
                var colors = mapper.MapImage(image);
                var pixels = new uint[image.Width * image.Height];
                colors.CopyBits(pixels, (uint)pixels.Length);
                for (int i = 0; i < pixels.Length; i++)
                {
                    double t = Math.Min(1, Math.Max(0, (image.GetPixel(i / image.Width, i % image.Width) - 40) / 19960.0));
                    uint grey = (uint)Math.Round(255 * Math.Pow(t, 0.5));
                    Assert.Equal((grey << 16) | (grey << 8) | grey, pixels[i]);
                }
            }
        }

        [Fact]
        public void LoadingAMissingColorMapFails()
        {
            using (var mapper = new ColorMapper())
            {
                Assert.Throws<SdkException>(() => mapper.Load(Path.Combine(Path.GetTempPath(), "missing.cmap")));
            }
        }
    }
}
