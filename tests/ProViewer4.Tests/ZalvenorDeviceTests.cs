using System;
using System.IO;
using System.Threading;
using Xunit;
using ZALVENOR;

namespace ProViewer4.Tests
{
    public class ZalvenorDeviceTests
    {
        [Fact]
        public void NmeaFileGivesPositionHeadingAndDepthAndSkipsBadChecksums()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[]
            {
                "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47",
                "$HEHDT,274.07,T*00",
                "$HEHDT,123.40,T*1B",
                "$SDDBS,72.2,f,22.0,M,12.0,F*35",
            });
            try
            {
                using (var controller = new NavController())
                {
                    controller.Initialize(path, 4800, 8, 0, 1, 0);
                    controller.enableChecksumTest(true);
                    foreach (int message in new[] { NavController.NMEA_GGA, NavController.NMEA_HDT, NavController.NMEA_DBS })
                        controller.enableMessage(message);
                    controller.Start();
                    double latitude, longitude;
                    float heading, depth;
                    var position = controller.getNewMessage();
                    Assert.True(position.TryGetLatitude(out latitude));
                    Assert.True(position.TryGetLongitude(out longitude));
                    Assert.Equal(48.1173, latitude, 4);
                    Assert.Equal(11.51667, longitude, 4);
                    Assert.True(controller.getNewMessage().TryGetHeading(out heading));
                    Assert.Equal(123.4f, heading);
                    Assert.True(controller.getNewMessage().TryGetDepth(out depth));
                    Assert.Equal(22.0f, depth);
                    controller.Stop();
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DiscoveryFindsTheSimulatedSonarAndItsTextOpensIt()
        {
            string address;
            using (var agent = new SonarDiscoveryAgent())
            {
                agent.Start();
                Thread.Sleep(200);
                agent.Stop();
                Assert.Equal(1, agent.SonarCount);
                address = agent.GetSonarInfo(0);
            }
            using (var sonar = new Sonar())
            {
                sonar.Open("NET", address);
                Assert.Equal(2, sonar.HeadCount);
            }
        }

        [Fact]
        public void PanTiltUnitMovesToAnAngleOnlyOnItsPort()
        {
            Environment.SetEnvironmentVariable("ZALVENOR_PANTILT_PORT", "/dev/ttyPT0");
            using (var unit = PanTilt.Create)
            {
                Assert.False(unit.TryOpenFast("/dev/ttyS7"));
                Assert.True(unit.TryOpenFast("/dev/ttyPT0"));
                unit.SetSpeed(Axis.Pan, 30);
                unit.MoveToAngle(Axis.Pan, 183);
                Assert.True(unit.IsAsyncCommandInProgress());
                for (int i = 0; i < 100 && unit.IsAsyncCommandInProgress(); i++)
                    Thread.Sleep(10);
                Assert.False(unit.IsAsyncCommandInProgress());
                Assert.Equal(183f, unit.GetAngle(Axis.Pan));
                unit.Close();
            }
        }
    }
}
