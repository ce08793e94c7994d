/*
 * Exercises the application layer: command-line parsing, the exception report view model,
 * MainModel opening a recording or the simulated network sonar, and an XML round trip of GPS
 * settings. xUnit builds one Recording fixture for the class and hands it to the constructor, so
 * every test reads the same .son file. Event-driven tests go through First. It subscribes a
 * handler and then runs the action that starts playback. It waits up to ten seconds for the first
 * event's arguments, so a test fails rather than hangs when nothing arrives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Threading;
using GalveTia.Sonar.Interfaces;
using ProViewer4.DomainModels;
using ProViewer4.Models;
using ProViewer4.ViewModels;
using Xunit;

namespace ProViewer4.Tests
{
    public class ProViewerTests : IClassFixture<Recording>
    {
        /// <summary>
        /// Shared by every test in the class and deleted by xUnit after the last one; tests only
        /// read from it.
        /// </summary>
        private readonly Recording _recording;

        public ProViewerTests(Recording recording)
        {
            _recording = recording;
        }

        [Fact]
        public void CommandLineGivesTheSonarFileAndTheScript()
        {
            // The test expects the first bare argument to be taken as the sonar file and the
            // argument after "-script" to be taken as the script path.
            var options = new CommandLineOptions(new[] { @"C:\dives\harbour.son", "-script", "smoke.txt" });
            Assert.True(options.IsToLoadSonarFile);
            Assert.Equal(@"C:\dives\harbour.son", options.SonarFilePath);
            Assert.True(options.IsScriptRequest);
            Assert.Equal("smoke.txt", options.ScriptPath);

            // Without a leading path, no file load is requested and SonarFilePath stays null, even
            // though a script is given.
            var none = new CommandLineOptions(new[] { "-script", "smoke.txt" });
            Assert.False(none.IsToLoadSonarFile);
            Assert.Null(none.SonarFilePath);
        }

        [Fact]
        public void AnExceptionReportTakesAnUnthrownExceptionAndBracesInItsContext()
        {
            var never = new InvalidOperationException("never thrown");
            var report = new ProViewerExceptionViewModel { CurrentException = never, Description = never.Message, UnhandledExceptionContext = "task {0} faulted" };
            // The exception was never thrown, so it has no stack trace; the asserted hash is that
            // of an empty string. The literal "{0}" in the context must come through unformatted,
            // braces and all.
            report.SetException(never, false, "{0}");
            Assert.Contains("task {0} faulted", report.ExtraInformation);
            Assert.Contains("never thrown", report.Description);
            Assert.Contains("StackTraceHashCode=" + string.Empty.GetHashCode(), report.Description);
        }

        /// <summary>
        /// Subscribing before start matters: an event raised during or straight after start would
        /// otherwise be missed. The handler is never removed, so later events overwrite item, but
        /// only the first matters once Wait returns. Passing no start only waits, for events
        /// already flowing.
        /// </summary>
        private static T First<T>(Action<EventHandler<T>> subscribe, Action start = null)
        {
            T item = default(T);
            var arrived = new ManualResetEventSlim();
            subscribe((s, e) => { item = e; arrived.Set(); });
            if (start != null) start();
            Assert.True(arrived.Wait(10000));
            return item;
        }

        [Fact]
        public void MainModelOpensARecordingAndShowsItsPingsAsImages()
        {
            var model = new MainModel();
            Assert.False(model.IsConnectedFile);
            Assert.NotNull(model.Sonar.Head);
            // OpenSonarFile runs inside First so the image handler is attached before the first
            // ping can be drawn.
            var image = First<GalveTia.Sonar.Model.ImageEventArgs>(h => model.Sonar.ImageDataReceived += h,
                () => Assert.True(model.OpenSonarFile(_recording.Path)));
            Assert.True(model.IsConnectedFile);
            Assert.True(image.Image.Width > 0);
            Assert.Equal(0, image.Ping.Head.HeadID);
            model.DisconnectSonar();
            Assert.False(model.IsConnectedFile);
            // A missing file makes OpenSonarFile return false instead of throwing.
            Assert.False(model.OpenSonarFile("/nonexistent/recording.son"));
        }

        [Fact]
        public void MainModelKeepsRealTimeAndPlayOnceForTheSonarItOpens()
        {
            var model = new MainModel();
            // Both flags are set on the model's sonar before any file is open; the assertions
            // check that they reach SonarRun, which exists only after the open.
            model.Sonar.IsRealTime = true;
            model.Sonar.IsPlaybackOneTime = true;
            First<PingEventArgs>(h => model.SonarPingReceived += h, () => Assert.True(model.OpenSonarFile(_recording.Path)));
            Assert.True(model.SonarRun.IsRealTime);
            Assert.True(model.SonarRun.IsPlaybackOneTime);
            model.DisconnectSonar();
        }

        [Fact]
        public void MainModelPlaysTheSimulatedSonarAndSwitchesHead()
        {
            var model = new MainModel();
            // The loopback address reaches the same simulated sonar that the Recording fixture
            // copies from; the first ping comes from head 0.
            var ping = First<PingEventArgs>(h => model.SonarPingReceived += h, () => Assert.True(model.OpenSonarOnNetwork("127.0.0.1", 0)));
            Assert.True(model.IsConnectedNetwork);
            Assert.Equal(0, ping.Ping.Head.HeadID);
            // SetHead raises SonarDisconnected flagged as a head switch, and pings then resume
            // from head 1.
            var stop = First<StopEventArgs>(h => model.SonarDisconnected += h, () => model.Sonar.SetHead(1));
            Assert.True(stop.IsSwitchingHeads);
            // No start action is passed, because playback is already running again after the
            // switch.
            var after = First<PingEventArgs>(h => model.SonarPingReceived += h);
            Assert.Equal(1, after.Ping.Head.HeadID);
            model.DisconnectSonar();
            Assert.False(model.IsConnectedNetwork);
        }

        [Fact]
        public void GpsConfigurationsSurviveTheSettingsXml()
        {
            // RMC_Enabled is deliberately left unset, so the round trip also shows that a false
            // flag stays false.
            var gps = new GPSViewModel { HDT_Enabled = true, GGA_Enabled = true };
            gps.SerialPort.Port = "/dev/ttyUSB0";
            gps.SerialPort.Baud = 4800;
            // ProViewerViewModel's own XmlSerializer, less its extra types: it finds them among the
            // program's exported types, which Mono cannot load without WPF; none of them is one.
            var serializer = new XmlSerializer(typeof(List<GPSViewModel>));
            var xml = new StringWriter();
            serializer.Serialize(xml, new List<GPSViewModel> { gps });
            var back = Assert.Single((List<GPSViewModel>)serializer.Deserialize(new StringReader(xml.ToString())));
            Assert.Equal("/dev/ttyUSB0", back.SerialPort.Port);
            // Baud is unsigned, so the expected value needs the u suffix for Assert.Equal to match
            // types.
            Assert.Equal(4800u, back.SerialPort.Baud);
            Assert.True(back.HDT_Enabled && back.GGA_Enabled && !back.RMC_Enabled);
        }
    }
}
