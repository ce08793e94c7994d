using System;
using System.IO;
using ZALVENOR;

namespace ProViewer4.Tests
{
    /// <summary>
    /// A .son file of pings from head 1 of the simulated sonar; every fifth ping carries a
    /// position (latitude 50 + ping/100).
    /// </summary>
    public sealed class Recording : IDisposable
    {
        public const int PingCount = 12;
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".son");

        public Recording()
        {
            using (var live = new Sonar())
            using (var file = new Sonar())
            {
                live.Open("NET", "127.0.0.1");
                file.CreateFile(Path, live, "");
                var source = live.GetHead(1);
                var target = file.GetHead(1);
                source.SetPingInterval(5);
                for (int i = 0; i < PingCount; i++)
                {
                    var ping = source.GetPing(-1).Copy();
                    if (i % 5 == 0)
                    {
                        var nav = new NavData();
                        nav.SetLatitude(50 + i / 100.0);
                        ping.SetNavData(nav);
                    }
                    target.PutPing(ping);
                }
            }
        }

        public void Dispose()
        {
            File.Delete(Path);
        }
    }
}
