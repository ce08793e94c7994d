/*
 * Tests the SDK wrapper directly. A failed open throws SdkException, whose message joins
 * Error.GetName and Error.GetString for the return code. The pan-tilt unit comes from
 * PanTilt.Create, with its port named through an environment variable.
 */
using System;
using System.Threading;
using Xunit;
using ZALVENOR;

namespace ProViewer4.Tests
{
    /// <summary>
    /// The SDK wrapper's own rules, and the pan-tilt unit, which is reached through the wrapper
    /// because PanTiltManager does not load under Mono.
    /// </summary>
    public class ZalvenorTests
    {
        [Fact]
        public void FailedOpenThrowsWithCodeAndText()
        {
            using (var sonar = new Sonar())
            {
                // Opening a file that does not exist must throw rather than return a status.
                var e = Assert.Throws<SdkException>(() => sonar.Open("File", "/nonexistent/recording.son"));
                Assert.Equal(4, e.ReturnCode);
                Assert.Equal(Error.GetName(4) + ": " + Error.GetString(4), e.Message);
                // The message must not contain UNKNOWN, so the name lookup found the code.
                Assert.DoesNotContain("UNKNOWN", e.Message);
            }
        }

        [Fact]
        public void PanTiltUnitMovesToAnAngleOnlyOnItsPort()
        {
            // The variable is set before Create, and only the named port is expected to open.
            Environment.SetEnvironmentVariable("ZALVENOR_PANTILT_PORT", "/dev/ttyPT0");
            using (var unit = PanTilt.Create)
            {
                Assert.False(unit.TryOpenFast("/dev/ttyS7"));
                Assert.True(unit.TryOpenFast("/dev/ttyPT0"));
                unit.SetSpeed(Axis.Pan, 30);
                // The move runs asynchronously; it is polled for up to 100 × 10 ms = 1 s before
                // the final angle is read.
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
