using System;
using System.IO;
using Xunit;
using ZALVENOR;

namespace ProViewer4.Tests
{
    public class ZalvenorSonarTests
    {
        [Fact]
        public void SimulatedSonarAtLoopbackDeliversPingsFromBothHeads()
        {
            using (var sonar = new Sonar())
            {
                sonar.Open("NET", "127.0.0.1");
                Assert.False(sonar.IsFile);
                Assert.Equal(2, sonar.HeadCount);
                for (int h = 0; h < 2; h++)
                {
                    using (var head = sonar.GetHead(h))
                    {
                        Assert.Equal(h, head.HeadID);
                        var first = head.GetPing(-1);
                        var second = head.GetPing(-1);
                        Assert.Equal(first.PingNumber + 1, second.PingNumber);
                        Assert.True(second.Timestamp > first.Timestamp);
                    }
                }
            }
        }

        [Fact]
        public void RecordedPingsReadBackFromTheFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".son");
            var stamps = new double[3];
            try
            {
                using (var live = new Sonar())
                using (var file = new Sonar())
                {
                    live.Open("NET", "localhost");
                    file.CreateFile(path, live, "");
                    Assert.Equal(0, file.GetHead(1).PingCount);
                    using (var source = live.GetHead(1))
                    using (var target = file.GetHead(1))
                    {
                        for (int i = 0; i < stamps.Length; i++)
                        {
                            var ping = source.GetPing(-1);
                            stamps[i] = ping.Timestamp;
                            target.PutPing(ping.Copy());
                        }
                    }
                    Assert.True(file.FileSize > 0);
                }
                using (var reopened = new Sonar())
                {
                    reopened.Open("File", path);
                    Assert.True(reopened.IsFile);
                    Assert.Equal(0, reopened.GetHead(0).PingCount);
                    var head = reopened.GetHead(1);
                    Assert.Equal(stamps.Length, head.PingCount);
                    for (int i = 0; i < stamps.Length; i++)
                    {
                        var ping = head.GetPing(i);
                        Assert.Equal(i, ping.PingNumber);
                        Assert.Equal(stamps[i], ping.Timestamp);
                    }
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData("File", "/nonexistent/recording.son", 4)]
        [InlineData("NET", "192.0.2.1", 1015)]
        public void FailedOpenThrowsWithCodeAndText(string type, string where, int code)
        {
            using (var sonar = new Sonar())
            {
                var e = Assert.Throws<SdkException>(() => sonar.Open(type, where));
                Assert.Equal(code, e.ReturnCode);
                Assert.Equal(Error.GetName(code) + ": " + Error.GetString(code), e.Message);
                Assert.DoesNotContain("UNKNOWN", e.Message);
            }
        }
    }
}
