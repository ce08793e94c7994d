/*
 * Builds a temporary .son recording at construction by copying pings from the live simulated sonar
 * into a file-backed sonar, one head after the other, and deletes the file on Dispose. xUnit
 * creates one per test class that declares it as a class fixture. Head 1 gets PingCount pings,
 * numbered 0 to 11. Pings 0, 5 and 10 of head 1 carry latitudes 50, 50.05 and 50.10, and head 0
 * gets a fourth at 50.15.
 */
using System;
using System.IO;
using ZALVENOR;

namespace ProViewer4.Tests
{
    /// <summary>
    /// A .son file of pings from both heads of the simulated sonar, 20 of head 0 and 12 of
    /// head 1; every fifth ping carries a position (latitude 50 + ping/100).
    /// </summary>
    public sealed class Recording : IDisposable
    {
        public const int PingCount = 12;
        public const int Head0PingCount = 20;
        /// <summary>
        /// A fresh Guid per instance keeps recordings from different test classes apart in the
        /// shared temp folder.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".son");

        public Recording()
        {
            using (var live = new Sonar())
            using (var file = new Sonar())
            {
                live.Open("NET", "127.0.0.1");
                file.CreateFile(Path, live, "");
                foreach (int h in new[] { 0, 1 })
                {
                    var source = live.GetHead(h);
                    var target = file.GetHead(h);
                    source.SetPingInterval(5);
                    // PingCount is head 1's count; head 0 gets Head0PingCount, so the two heads
                    // wrap at different ping numbers.
                    for (int i = 0; i < (h == 0 ? Head0PingCount : PingCount); i++)
                    {
                        // The copy is what gets nav data attached and stored, rather than the
                        // object the live head handed out.
                        var ping = source.GetPing(-1).Copy();
                        if (i % 5 == 0)
                        {
                            var nav = new NavData();
                            // i is an int, so dividing by 100.0 keeps the fraction: i = 5 gives
                            // 50.05.
                            nav.SetLatitude(50 + i / 100.0);
                            ping.SetNavData(nav);
                        }
                        target.PutPing(ping);
                    }
                }
            }
        }

        public void Dispose()
        {
            // The recording must outlive every test of the class, so it is removed only here.
            File.Delete(Path);
        }
    }
}
