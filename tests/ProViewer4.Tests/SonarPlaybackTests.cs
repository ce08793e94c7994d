/*
 * Drives the SDK-wrapper layer against the fixture recording and the live simulated sonar. It
 * covers SonarController playback: order, pause, reverse speed, single fetches, one-time runs
 * between start and stop pings, failed fetches and head switches. It also covers SonarModel's
 * images, colour mapping and seabed detection, and nav data events. Open builds each sonar through
 * the shared ModelFactory, opens it and wraps it in a controller on a given head. Events arrive on
 * playback threads, so tests guard lists with locks and wait on events with timeouts instead of
 * sleeping blindly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GalveTia.Sonar.FENBETO;
using GalveTia.Sonar.Interfaces;
using GalveTia.Sonar.SdkWrapper;
using Xunit;

namespace ProViewer4.Tests
{
    public class SonarPlaybackTests : IClassFixture<Recording>
    {
        private readonly Recording _recording;
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own factory.
        /// </summary>
        private readonly ModelFactory _factory = new ModelFactory();

        public SonarPlaybackTests(Recording recording)
        {
            _recording = recording;
        }

        /// <summary>
        /// type is "File" with a path or "NET" with an address; head picks the head the controller
        /// starts on.
        /// </summary>
        private SonarController Open(string type, string where, int head)
        {
            var sonar = _factory.CreateSonar();
            sonar.Open(type, where);
            return new SonarController(sonar, head);
        }

        /// <summary>
        /// subscribe receives an add callback, hooks it to an event and may start playback itself,
        /// so nothing is missed. The handler stays attached, so items keep being added after count
        /// is reached. Returning a copy taken under the lock keeps those late arrivals out of the
        /// result.
        /// </summary>
        private static List<T> Collect<T>(int count, Action<Action<T>> subscribe)
        {
            var items = new List<T>();
            var done = new ManualResetEventSlim();
            subscribe(item => { lock (items) { items.Add(item); if (items.Count >= count) done.Set(); } });
            Assert.True(done.Wait(10000), "only " + items.Count + " of " + count + " arrived");
            lock (items) { return items.ToList(); }
        }

        [Fact]
        public void FilePlaysInOrderPausesReversesAndFetchesAPing()
        {
            using (var controller = Open("File", _recording.Path, 1))
            {
                var numbers = new List<int>();
                var arrived = new AutoResetEvent(false);
                // Read by the handler under the same lock and lowered to 3 for the reverse phase,
                // so each phase pauses after its own count.
                int pauseAt = 5;
                // The handler pauses before the next ping is asked for, so at most the two pings
                // already in flight follow, however late this thread runs: no wrap.
                controller.PingReceived += (s, e) => { lock (numbers) { numbers.Add(e.Ping.PingNumber); if (numbers.Count == pauseAt) controller.Pause(); } arrived.Set(); };
                controller.Start();
                Func<int, bool> fewer = n => { lock (numbers) return numbers.Count < n; };
                while (fewer(5)) Assert.True(arrived.WaitOne(5000));
                // The pause lets the up to two in-flight pings land before the snapshot, so the
                // next phase starts from an empty list.
                Thread.Sleep(200);
                int[] forward;
                lock (numbers) { forward = numbers.ToArray(); numbers.Clear(); pauseAt = 3; }
                // Head 1 plays from ping 0 upward with no gaps, so the 5 to 7 numbers must be 0,
                // 1, 2 and so on.
                Assert.Equal(Enumerable.Range(0, forward.Length), forward);

                // A negative speed plays backwards, stepping two pings at a time: from ping 6 the
                // next is 4, which the assertion checks on the first pair.
                controller.PlayAtSpeed(-2);
                while (fewer(3)) Assert.True(arrived.WaitOne(5000));
                Thread.Sleep(200);
                lock (numbers)
                {
                    Assert.Equal(numbers[0] - 2, numbers[1]);
                    numbers.Clear();
                }

                var fetched = new ManualResetEventSlim();
                // Fetching ping 7 while paused calls the callback when done; the ping itself still
                // arrives through PingReceived, which the loop below waits for.
                controller.GetPing(7, fetched.Set);
                Assert.True(fetched.Wait(5000));
                Func<bool> seen = () => { lock (numbers) return numbers.Contains(7); };
                while (!seen()) Assert.True(arrived.WaitOne(5000));
                controller.Stop();
            }
        }

        [Fact]
        public void PlayAtSpeedStartsANewControllerAndAFinishedOneTimeRunReplaysFromItsStartPing()
        {
            using (var controller = Open("File", _recording.Path, 1))
            {
                // A one-time run over pings 2 to 5 inclusive; reaching the stop ping raises
                // PingMarkerReached.
                controller.IsPlaybackOneTime = true;
                controller.StartPingNr = 2;
                controller.StopPingNr = 5;
                var numbers = new List<int>();
                var arrived = new AutoResetEvent(false);
                var ended = new AutoResetEvent(false);
                controller.PingReceived += (s, e) => { lock (numbers) numbers.Add(e.Ping.PingNumber); arrived.Set(); };
                controller.PingMarkerReached += (s, e) => ended.Set();
                controller.PlayAtSpeed(1);
                Assert.True(ended.WaitOne(5000));
                Thread.Sleep(200);
                lock (numbers)
                {
                    // Only the first four are checked, because a refetch of ping 5 may follow
                    // them.
                    Assert.Equal(new[] { 2, 3, 4, 5 }, numbers.Take(4));
                    numbers.Clear();
                    arrived.Reset();
                }

                // A refetch of the stop ping may still be in flight from the end of the run.
                controller.PlayAtSpeed(1);
                // Pings numbered 5 are ignored as leftovers of the last run; the first other ping
                // must be 2, showing that replay restarts at StartPingNr.
                Func<bool> fewer = () => { lock (numbers) return numbers.Count(n => n != 5) < 1; };
                while (fewer()) Assert.True(arrived.WaitOne(5000));
                lock (numbers) Assert.Equal(2, numbers.First(n => n != 5));
                controller.Stop();
            }
        }

        [Fact]
        public void AFailedPingFetchStopsTheRun()
        {
            using (var controller = Open("File", _recording.Path, 1))
            {
                // Head 1 holds pings 0 to 11, so fetching past 11 fails before the stop ping 14 is
                // reached. The controller must stop itself, polled for up to 500 × 10 ms = 5 s.
                controller.StopPingNr = Recording.PingCount + 2;
                controller.Start();
                for (int i = 0; i < 500 && controller.IsRunning; i++)
                    Thread.Sleep(10);
                Assert.False(controller.IsRunning);
            }
        }

        [Fact]
        public void GeneratorKeepsASetMapAlgorithmAndRangeDataClonesOutliveTheirSource()
        {
            using (var controller = Open("File", _recording.Path, 1))
            using (var mapper = _factory.CreateColorMapper())
            {
                mapper.Load("Grayscale.cmap");
                // The ping is fetched straight from the head, without starting playback.
                var ping = controller.CurrentHead.GetPing(0);
                var generator = new ImageGeneratorThreadProxy();
                generator.SetXYImageSize(400, 300);
                // An XY image is generated once before MapAlgorithm is set, and the setter must
                // then hold its value.
                generator.GetImageXY(ping, mapper);
                generator.MapAlgorithm = 0;
                Assert.Equal(0, generator.MapAlgorithm);

                var data = generator.GetRangeData(ping);
                var ranges = data.GetRanges().ToList();
                // The clone is made, and the source disposed, before the clone's ranges are
                // compared with those listed from the source beforehand.
                var clone = data.Clone();
                data.Dispose();
                Assert.Equal(ranges, clone.GetRanges());
                Assert.Equal(data.IntensityThreshold, clone.IntensityThreshold);
                clone.Dispose();
            }
        }

        [Fact]
        public void APingGivesTheNavDataLastSetOnIt()
        {
            using (var controller = Open("File", _recording.Path, 1))
            {
                var ping = controller.CurrentHead.GetPing(0);
                // Ping 0 of head 1 was recorded with latitude 50 + 0/100 = 50.
                Assert.Equal(50.0, (double)ping.NavDataCopy.Latitude, 6);
                var nav = _factory.CreateNavData();
                nav.Latitude = 12.5;
                // Setting new nav data replaces the recorded position in what NavDataCopy returns.
                ping.SetNavData(nav);
                Assert.Equal(12.5, (double)ping.NavDataCopy.Latitude, 6);
            }
        }

        [Fact]
        public void ADisposedSonarModelHearsNoMoreOfItsController()
        {
            using (var controller = Open("File", _recording.Path, 1))
            using (var mapper = _factory.CreateColorMapper())
            {
                var model = new GalveTia.Sonar.Model.SonarModel(controller, mapper);
                bool heard = false;
                model.SonarDisconnected += (s, e) => heard = true;
                // After Dispose, the disconnect raised by Stop must not reach the model's
                // SonarDisconnected handler.
                model.Dispose();
                controller.Stop();
                Assert.False(heard);
            }
        }

        [Fact]
        public void ASwitchedHeadOfARecordingPlaysItsOwnPingsRound()
        {
            // The controller starts on head 0, which has 20 pings, and is switched to head 1,
            // which has 12, while it plays.
            using (var controller = Open("File", _recording.Path, 0))
            {
                var numbers = new List<int>();
                var playing = new ManualResetEventSlim();
                var wrapped = new ManualResetEventSlim();
                controller.PingReceived += (s, e) =>
                {
                    playing.Set();
                    // Head 0 pings only confirm that playback has begun before the switch.
                    if (e.Ping.Head.HeadID != 1) return;
                    lock (numbers)
                    {
                        numbers.Add(e.Ping.PingNumber);
                        // A wrap is ping 11 followed by ping 0, so it shows head 1 looping at its
                        // own last ping rather than at head 0's 19.
                        if (numbers.Count > 1 && numbers[numbers.Count - 2] == Recording.PingCount - 1 && e.Ping.PingNumber == 0) wrapped.Set();
                    }
                };
                controller.Start();
                Assert.True(playing.Wait(5000));
                controller.HeadIndex = 1;
                Assert.True(wrapped.Wait(10000));
                // Playback is continuous, not one-time, so the run is still going after the wrap.
                Assert.True(controller.IsRunning);
                controller.Stop();
            }
        }

        [Fact]
        public void SonarModelMakesXyImagesAndRThetaImagesWhenXyIsOff()
        {
            using (var controller = Open("File", _recording.Path, 1))
            using (var mapper = _factory.CreateColorMapper())
            {
                mapper.Load("Grayscale.cmap");
                var model = new GalveTia.Sonar.Model.SonarModel(controller, mapper) { UseXyForDisplay = true };
                EventHandler<GalveTia.Sonar.Model.ImageEventArgs> handler = null;
                // The handler is kept so it can be detached after the first XY image; otherwise
                // the later R-theta collection would also see XY events.
                var xy = Collect<GalveTia.Sonar.Model.ImageEventArgs>(1, add => { model.ImageDataReceived += handler = (s, e) => add(e); controller.Start(); })[0];
                model.ImageDataReceived -= handler;
                var image = (ImageModel)xy.Image;
                Assert.Equal(ImageType.TypeXy, image.Type);
                Assert.True(xy.UseForDisplay);
                // Width × Height pixels packed as 0xRRGGBB; with the grayscale map, the strongest
                // echoes show as white 0xFFFFFF.
                var pixels = new uint[image.Width * image.Height];
                image.CopyBits(pixels, (uint)pixels.Length);
                Assert.Contains(pixels, p => p == 0xFFFFFF);

                model.UseXyForDisplay = false;
                // The third image is used so that XY images already in flight when the flag
                // changed are skipped.
                var rtheta = Collect<GalveTia.Sonar.Model.ImageEventArgs>(3, add => model.ImageDataReceived += (s, e) => add(e)).Last();
                Assert.Equal(ImageType.TypeRTheta, ((ImageModel)rtheta.Image).Type);
                controller.Stop();
            }
        }

        [Fact]
        public void SonarModelColoursTheShownPingByTheMapItsThresholdsAndGamma()
        {
            using (var controller = Open("File", _recording.Path, 1))
            using (var mapper = _factory.CreateColorMapper())
            {
                mapper.Load("Grayscale.cmap");
                mapper.SetThresholds(20000, 40);
                var model = new GalveTia.Sonar.Model.SonarModel(controller, mapper) { UseXyForDisplay = true };
                var images = new BlockingCollection<IImage>();
                model.ImageDataReceived += (s, e) => images.Add(e.Image);
                controller.Start();
                // Playback is paused after the first image so every redraw shows the same ping.
                Assert.True(images.TryTake(out _, 10000));
                controller.Pause();
                Thread.Sleep(200);
                // Drains queued images, re-renders the shown ping and takes the fresh image within
                // five seconds, so each comparison sees only that redraw.
                Func<uint[]> redraw = () =>
                {
                    while (images.TryTake(out _)) { }
                    model.RedrawImage(false);
                    IImage taken;
                    Assert.True(images.TryTake(out taken, 5000));
                    var image = (ImageModel)taken;
                    var pixels = new uint[image.Width * image.Height];
                    image.CopyBits(pixels, (uint)pixels.Length);
                    return pixels;
                };
                var grey = redraw();
                Assert.Contains(grey, p => p == 0xFFFFFF);

                mapper.Gamma = 2;
                var lighter = redraw();
                // A gamma of 2 must leave no pixel's low byte darker and change at least one
                // pixel.
                Assert.All(grey.Zip(lighter, (g, l) => (l & 0xFF) >= (g & 0xFF)), Assert.True);
                Assert.Contains(grey.Zip(lighter, (g, l) => l != g), changed => changed);

                mapper.Load("Copper.cmap");
                uint r, gr, b;
                mapper.GetTopColor(out r, out gr, out b);
                var copper = redraw();
                // Pixels that were white under the grayscale map must turn to Copper's top colour,
                // packed as r << 16 | g << 8 | b.
                Assert.All(Enumerable.Range(0, grey.Length).Where(i => grey[i] == 0xFFFFFF), i => Assert.Equal(r << 16 | gr << 8 | b, copper[i]));

                mapper.SetThresholds(40001, 40000);
                // With these thresholds the test expects every pixel to be 0.
                Assert.All(redraw(), p => Assert.Equal(0u, p));
                controller.Stop();
            }
        }

        [Fact]
        public void SonarModelFindsTheSeabedInTheRangeDataAboveItsThreshold()
        {
            using (var controller = Open("File", _recording.Path, 1))
            using (var mapper = _factory.CreateColorMapper())
            {
                // The image size is set before playback starts, since the detection line is
                // computed for the displayed image.
                var model = new GalveTia.Sonar.Model.SonarModel(controller, mapper) { ShowDetectionLine = true, RangeDataThreshold = 1000 };
                model.SetXYImageSize(400, 300);
                var found = Collect<IRangeData>(1, add => { model.RangeDataReceived += (s, e) => add(e.RangeData); controller.Start(); })[0];
                Assert.Equal(1000, found.IntensityThreshold);
                // At least one detected range must lie inside the head's stop range, meaning an
                // echo above 1000 was found.
                Assert.Contains(found.GetRanges(), range => range < controller.CurrentHead.StopRange);
                model.RangeDataThreshold = ushort.MaxValue;
                // No echo can exceed ushort.MaxValue; the third result skips range data produced
                // before the change, and every range must then read 999.
                var none = Collect<IRangeData>(3, add => model.RangeDataReceived += (s, e) => add(e.RangeData)).Last();
                Assert.All(none.GetRanges(), range => Assert.Equal(999f, range));
                controller.Stop();
            }
        }

        [Fact]
        public void LiveSonarPlaysInRealTimeAndSwitchesHead()
        {
            using (var controller = Open("NET", "127.0.0.1", 0))
            using (var mapper = _factory.CreateColorMapper())
            {
                var model = new GalveTia.Sonar.Model.SonarModel(controller, mapper);
                Assert.False(controller.Sonar.IsFile);
                var pings = Collect<IPing>(3, add => { model.PingReceived += (s, e) => add(e.Ping); controller.Start(); });
                Assert.All(pings, p => Assert.Equal(0, p.Head.HeadID));
                // Three pings must be at least 0.15 apart in TimeStamp, showing that live data is
                // paced rather than delivered as fast as possible.
                Assert.True(pings[2].TimeStamp - pings[0].TimeStamp >= 0.15);

                bool switching = false;
                model.SonarDisconnected += (s, e) => switching |= e.IsSwitchingHeads;
                // SetHead raises the disconnect synchronously, which is why switching is checked
                // straight after the call.
                model.SetHead(1);
                Assert.True(switching);
                // Two pings are collected and only the last is checked, so one head 0 ping still
                // in flight does no harm.
                var after = Collect<IPing>(2, add => model.PingReceived += (s, e) => add(e.Ping));
                Assert.Equal(1, after.Last().Head.HeadID);
                controller.Stop();
            }
        }

        [Fact]
        public void NavDataOfAPingReachesTheListeners()
        {
            using (var controller = Open("File", _recording.Path, 1))
            {
                // Head 1 pings 0 and 5 carry nav data, giving latitudes 50 and 50.05; the second
                // event having 50.05 shows that pings without nav data raise no event.
                var nav = Collect<NavDataEventArgs>(2, add => { controller.NavDataReceived += (s, e) => add(e); controller.Start(); });
                controller.Stop();
                double latitude = nav[0].Data.Latitude;
                Assert.Equal(50.0, latitude, 6);
                Assert.Equal(50.05, (double)nav[1].Data.Latitude, 6);
            }
        }
    }
}
