using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Threading;
using GalveTia.FENBETO;
using GalveTia.Sonar.FENBETO;
using GalveTia.Sonar.Interfaces;
using GalveTia.Sonar.SdkWrapper;
using Xunit;

namespace ProViewer4.Tests
{
    public class ManagerTests : IClassFixture<Recording>
    {
        private readonly Recording _recording;
        private readonly ModelFactory _factory = new ModelFactory();

        public ManagerTests(Recording recording)
        {
            _recording = recording;
        }

        private ISonar OpenFile(string path)
        {
            var sonar = _factory.CreateSonar();
            sonar.Open("File", path);
            return sonar;
        }

        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// Walks this process's open descriptors under /proc, so it works only on Linux. readlink
        /// writes no terminator and returns the byte count, so only that many bytes are decoded.
        /// </summary>
        private static bool IsOpen(string path)
        {
            var buffer = new byte[4096];
            return Directory.GetFiles("/proc/self/fd").Any(fd =>
            {
                int length = readlink(fd, buffer, buffer.Length);
                return length > 0 && Encoding.UTF8.GetString(buffer, 0, length) == path;
            });
        }

        private static bool Contains(string path, string text)
        {
            // Marks and nav lines are written as readable text, so a plain UTF-8 search of the
            // whole file finds them.
            return Encoding.UTF8.GetString(File.ReadAllBytes(path)).Contains(text);
        }

        [Fact]
        public void FileManagerRecordsThePlayedPingsSplitsAndWritesMarksAndNav()
        {
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".son");
            var source = OpenFile(_recording.Path);
            string[] files;
            var played = new System.Collections.Generic.List<double>();
            // 0.2 MB is small enough that the recording must be split. One-time playback lets the
            // run end after the last ping.
            using (var controller = new SonarController(source, 1) { IsPlaybackOneTime = true })
            using (var recorder = new FileManager(target, source, _factory) { MaxFileSizeMb = 0.2, NavIsAsync = true })
            {
                var end = new ManualResetEventSlim();
                var saved = new ManualResetEventSlim();
                recorder.DoneSaving += (s, e) => saved.Set();
                controller.PingReceived += recorder.OnNewPing;
                // Handlers may run on the controller's thread, hence the lock. Ping PingCount - 1
                // (11) is the last ping of head 1.
                controller.PingReceived += (s, e) => { lock (played) played.Add(e.Ping.TimeStamp); if (e.Ping.PingNumber == Recording.PingCount - 1) end.Set(); };
                // The mark and nav are put after Start and before any ping, so the asserts below
                // expect them in files[0].
                recorder.Start();
                recorder.PutEventMark("mark-key", "mark-text");
                var nav = _factory.CreateNavData();
                nav.Latitude = 12.5;
                recorder.OnNewNavDataReceived(this, new NavDataEventArgs("gps", nav));
                controller.Start();
                Assert.True(end.Wait(10000));
                // Gives the recorder time to write pings queued after the last one arrived.
                Thread.Sleep(300);
                files = recorder.Stop();
                controller.Stop();
                Assert.True(saved.Wait(5000));
                // A mark after Stop must not throw. A stopped recorder cannot be started again.
                recorder.PutEventMark("late-key", "late-text");
                Assert.Throws<InvalidOperationException>(() => recorder.Start());
            }
            try
            {
                Assert.True(files.Length >= 2, "no split: " + string.Join(", ", files));
                Assert.All(files, f => Assert.Equal(Path.GetDirectoryName(target), Path.GetDirectoryName(f)));
                // Every split file must be closed once the recorder is disposed.
                Assert.DoesNotContain(files, IsOpen);
                Assert.True(Contains(files[0], "mark-key") && Contains(files[0], "mark-text"));
                Assert.True(Contains(files[0], "NAV "));
                var recorded = files.SelectMany(f =>
                {
                    var sonar = OpenFile(f);
                    var head = sonar.GetHead(1);
                    return Enumerable.Range(0, head.PingCount).Select(n => head.GetPing(n).TimeStamp).ToList();
                });
                // Sorted on both sides, so file order does not matter. Still, no played ping may
                // be lost or written twice.
                Assert.Equal(played.OrderBy(t => t), recorded.OrderBy(t => t));
            }
            finally
            {
                foreach (var f in files) File.Delete(f);
            }
        }

        [Fact]
        public void FileManagerWritesQueuedPingsInOrderAndClosesAnUnusedFile()
        {
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".son");
            var source = OpenFile(_recording.Path);
            var head = source.GetHead(1);
            using (var recorder = new FileManager(target, source, _factory))
            {
                var saved = new ManualResetEventSlim();
                recorder.DoneSaving += (s, e) => saved.Set();
                // Pings given before Start are queued and written after it, in the order they
                // came.
                for (int n = 0; n < 5; n++)
                    recorder.OnNewPing(this, new PingEventArgs(head.GetPing(n)));
                recorder.Start();
                Thread.Sleep(300);
                recorder.Stop();
                Assert.True(saved.Wait(5000));
            }
            var written = OpenFile(target).GetHead(1);
            Assert.True(written.PingCount > 0);
            // Only the written count is compared, so this checks that the file holds the first
            // pings in order.
            Assert.Equal(Enumerable.Range(0, written.PingCount).Select(n => head.GetPing(n).TimeStamp), Enumerable.Range(0, written.PingCount).Select(n => written.GetPing(n).TimeStamp));
            File.Delete(target);

            string unused = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".son");
            // A recorder disposed without Start must still close the file it made.
            new FileManager(unused, source, _factory).Dispose();
            Assert.False(IsOpen(unused));
            File.Delete(unused);
        }

        // A recording sonar on a full disk: CreateFile leaves its file behind and fails.
        private class FullDiskSonar : RealProxy
        {
            public FullDiskSonar() : base(typeof(ISonar)) { }

            /// <summary>
            /// Every call but CreateFile returns null. CreateFile writes an empty file at its path
            /// and then throws.
            /// </summary>
            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                if (call.MethodName != "CreateFile")
                    return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
                File.WriteAllText((string)call.Args[0], "");
                return new ReturnMessage(new IOException("disk full"), call);
            }
        }

        // The first file is made on the real sonar, the splits on a full disk.
        private class FullDiskFactory : ModelFactory, IModelFactory
        {
            private int _made;

            ISonar IModelFactory.CreateSonar()
            {
                // Only the first sonar, used for the first file, is real.
                return _made++ == 0 ? CreateSonar() : (ISonar)new FullDiskSonar().GetTransparentProxy();
            }
        }

        [Fact]
        public void FileManagerKeepsRecordingWhenASplitFileCannotBeMade()
        {
            // The folder is removed after the start, or the disk is full.
            KeepsRecordingWhenSplitsFail(_factory, folder => Directory.Delete(folder, true));
            KeepsRecordingWhenSplitsFail(new FullDiskFactory(), folder => { });
        }

        private void KeepsRecordingWhenSplitsFail(IModelFactory factory, Action<string> afterStart)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            var source = OpenFile(_recording.Path);
            var head = source.GetHead(1);
            // A size limit of 0 makes every ping ask for a split.
            using (var recorder = new FileManager(Path.Combine(folder, "run.son"), source, factory) { MaxFileSizeMb = 0 })
            {
                var saved = new ManualResetEventSlim();
                string[] savedFiles = null;
                recorder.DoneSaving += (s, e) => { savedFiles = e.SavedFiles; saved.Set(); };
                recorder.Start();
                afterStart(folder);
                for (int n = 0; n < 3; n++)
                    recorder.OnNewPing(this, new PingEventArgs(head.GetPing(n)));
                Thread.Sleep(300);
                recorder.Stop();
                Assert.True(saved.Wait(5000));
                // The failed splits are not reported. The first file is still saved, and
                // DoneSaving is still raised.
                Assert.Equal(new[] { Path.Combine(folder, "run.son") }, savedFiles);
            }
            // The first case has already deleted the folder.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void NavigationManagerStopsRunningWhenAPortCannotBeOpened()
        {
            var parameters = new NavControllerParams();
            parameters.Init("/nonexistent/port", 4800, DataBitsOptions.DataBits8, ParityOptions.PARITY_NONE, StopBitsOptions.STOP_1, FlowCtrlOptions.FlowNone);
            var manager = new NavigationManager(_factory);
            manager.addController(parameters, "gps");
            var stopped = new ManualResetEventSlim();
            // Start must end with Running false rather than an exception.
            manager.StatusChanged += (s, e) => { if (!manager.Running) stopped.Set(); };
            manager.Start();
            Assert.True(stopped.Wait(5000));
        }

        [Fact]
        public void NavigationManagerNamesEachPortlessControllerApart()
        {
            var manager = new NavigationManager(_factory);
            manager.addController(new NavControllerParams());
            manager.addController(new NavControllerParams());
            // Controllers added without a name still get names of their own. One of the first two
            // is "1".
            Assert.True(manager.removeController("1"));
            manager.addController(new NavControllerParams());
            Assert.Equal(2, manager.WorkerCount);
        }

        [Fact]
        public void NavigationManagerKeepsTheWholeFixOfTheNmeaLines()
        {
            // A temp file stands in for the port. GLL 4916.45,N gives 49 + 16.45/60 = 49.274167.
            // 12311.12,W gives -(123 + 11.12/60) = -123.185333.
            string port = Path.GetTempFileName();
            File.WriteAllText(port, "$GPGLL,4916.45,N,12311.12,W,225444,A\r\n$HEHDT,274.5,T\r\n");
            var parameters = new NavControllerParams();
            parameters.Init(port, 4800, DataBitsOptions.DataBits8, ParityOptions.PARITY_NONE, StopBitsOptions.STOP_1, FlowCtrlOptions.FlowNone);
            parameters.enableString(NMEAString.GLL);
            parameters.enableString(NMEAString.HDT);
            var manager = new NavigationManager(_factory);
            manager.addController(parameters, "gps");
            var arrived = new ManualResetEventSlim();
            INavData data = null;
            // Waits for the HDT heading, then checks that the GLL position is still held in the
            // same data.
            manager.NewData += (s, e) => { if (e.Data.Heading.IsValid) { data = e.Data; arrived.Set(); } };
            manager.Start();
            Assert.True(arrived.Wait(5000));
            Assert.Equal(274.5f, (float)data.Heading);
            Assert.Equal(49.274167, (double)data.Latitude, 5);
            Assert.Equal(-123.185333, (double)data.Longitude, 5);
            File.Delete(port);
        }

        [Fact]
        public void SonarDiscoveryFindsTheSimulatedSonarWithItsHeads()
        {
            // The simulated sonar answers on loopback. It has heads of 900 and 2250.
            var found = new FENBETO.SonarDiscovery { Timeout = 1 }.FindSonar();
            var sonar = Assert.Single(found);
            Assert.Equal("127.0.0.1", sonar.IpAddress);
            Assert.Equal(new[] { "900", "2250" }, sonar.Heads.Select(h => h.Frequency));
        }
    }
}
