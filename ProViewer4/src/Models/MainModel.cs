using System;
using System.Diagnostics;
using GalveTia.Sonar.FENBETO;
using GalveTia.Sonar.Interfaces;
using GalveTia.Wpf.Helpers;

namespace ProViewer4.Models
{
    /// <summary>
    /// The sonar that the program shows: its SonarController (SonarRun), the sonar model that
    /// turns its pings into images, and the colour mapper. Until a file or a network sonar is
    /// opened, and after it is disconnected, a simulated sonar of the project's Mock stands in,
    /// unstarted, so that the view models always have a sonar with a head.
    /// </summary>
    public class MainModel : ObservableObject
    {
        private readonly IModelFactory _factory = new GalveTia.Sonar.SdkWrapper.ModelFactory();
        private readonly object _lock = new object();
        private bool _isShowingAdvancedSettings;

        public MainModel()
        {
            ColorMapper = _factory.CreateColorMapper();
            SonarRun = NoSonar();
            Sonar = new SonarModel(SonarRun, ColorMapper);
            Sonar.SonarConnected += (s, e) => SonarConnected(s, e);
            Sonar.SonarDisconnected += (s, e) => SonarDisconnected(s, e);
            Sonar.PingReceived += (s, e) => SonarPingReceived(s, e);
        }

        public IColorMapper ColorMapper { get; private set; }
        public SonarModel Sonar { get; private set; }
        public SonarController SonarRun { get; private set; }
        public bool IsConnectedFile { get; private set; }
        public bool IsConnectedNetwork { get; private set; }

        public bool IsShowingAdvancedSettings
        {
            get { return _isShowingAdvancedSettings; }
            set
            {
                _isShowingAdvancedSettings = value;
                RaisePropertyChanged(() => IsShowingAdvancedSettings);
            }
        }

        public event EventHandler<EventArgs> SonarConnected = (s, e) => { };
        public event EventHandler<StopEventArgs> SonarDisconnected = (s, e) => { };
        public event EventHandler<PingEventArgs> SonarPingReceived = (s, e) => { };
        public event EventHandler<NavDataEventArgs> NewNavDataReceived = (s, e) => { };

        public bool OpenSonarFile(string path)
        {
            return Open("File", path, 0);
        }

        public bool OpenSonarOnNetwork(string ip, int head)
        {
            return Open("NET", ip, head);
        }

        /// <summary>
        /// Stops the sonar and puts the stand-in back.
        /// </summary>
        public void DisconnectSonar()
        {
            lock (_lock)
            {
                Use(NoSonar(), false, false);
            }
        }

        /// <summary>
        /// Hands on navigation data from another source (the GPS) to the listeners.
        /// </summary>
        internal void OnNewNavData(NavDataEventArgs e)
        {
            NewNavDataReceived(this, e);
        }

        private bool Open(string type, string where, int head)
        {
            ISonar sonar = _factory.CreateSonar();
            try
            {
                sonar.Open(type, where);
            }
            catch (Exception e)
            {
                Trace.TraceError("Could not open {0} sonar {1}: {2}", type, where, e.Message);
                sonar.Dispose();
                return false;
            }
            var controller = new SonarController(sonar, head);
            if (controller.CurrentHead == null)
            {
                Trace.TraceError("{0} has no head with pings", where);
                controller.Dispose();
                sonar.Dispose();
                return false;
            }
            lock (_lock)
            {
                Use(controller, sonar.IsFile, !sonar.IsFile);
                controller.Start();
            }
            return true;
        }

        private void Use(SonarController controller, bool isFile, bool isNetwork)
        {
            var old = SonarRun;
            old.Stop();
            controller.IsRealTime = old.IsRealTime;
            controller.IsPlaybackOneTime = old.IsPlaybackOneTime;
            Sonar.UpdateSonar(ColorMapper, controller);
            SonarRun = controller;
            IsConnectedFile = isFile;
            IsConnectedNetwork = isNetwork;
            RaisePropertyChanged(() => SonarRun);
            old.Dispose();
            old.Sonar.Dispose();
        }

        private static SonarController NoSonar()
        {
            return new SonarController(new GalveTia.Sonar.Mock.ModelFactory().CreateSonar(), 0);
        }
    }
}
