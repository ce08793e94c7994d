/*
 * Connects the MainModel's sonar to recording, GPS, pan-tilt control and discovery, and feeds the
 * NetworkInterface. The constructor subscribes to the sonar model's shown pings, image data and
 * navigation data, to the navigation manager's data and status, and to pan-tilt angle changes.
 * Each streaming handler sends only when its Stream flag in the view model is set and the stream
 * is running. Recording state is the _recorder field, where non-null means recording; handlers
 * copy it to a local so the null check and the use see the same object. Discovery runs on a task
 * and reports back on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using FENBETO;
using GalveTia.FENBETO;
using GalveTia.Sonar.Interfaces;
using GalveTia.Sonar.Model;
using GalveTia.Sonar.SdkWrapper;
using GalveTia.Unit;
using GalveTia.Wpf.Helpers;
using ProViewer4.ViewModels;

namespace ProViewer4.Models
{
    /// <summary>
    /// What ProViewer4 does with the sonar of the MainModel: records it (FileManager), reads GPS
    /// (NavigationManager), drives the pan-and-tilt unit (PanTiltManager), discovers network
    /// sonars (SonarDiscovery) and streams images, navigation and pan-tilt angles to other
    /// programs through the NetworkInterface, as the view model's Stream settings select.
    /// </summary>
    public sealed class ProViewerModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Supplies the MainModel and the Stream flags that each handler reads at send time.
        /// </summary>
        private readonly ProViewerViewModel _viewModel;
        private readonly MainModel _mainModel;
        /// <summary>
        /// Used for sending only; Dispose here leaves it running.
        /// </summary>
        private readonly NetworkInterface _stream;
        private readonly IModelFactory _factory = new ModelFactory();
        /// <summary>
        /// Null whenever no recording is running.
        /// </summary>
        private FileManager _recorder;
        /// <summary>
        /// 500 MB by default; copied into each new recorder and into the running one when set.
        /// </summary>
        private double _maxRecordFileSizeMb = 500;
        private bool _isSavingNavAsync;
        private string _currentRecordFile;
        private string _fileName;
        private bool _freezeImage;

        public ProViewerModel(ProViewerViewModel viewModel, NetworkInterface stream)
        {
            _viewModel = viewModel;
            _mainModel = viewModel.MainModel;
            _stream = stream;
            // Five seconds unless changed before FindSonars is called.
            SonarDiscoveryTimeout = 5;
            SonarInfo = new List<SonarInfo>();
            GPSMgr = new NavigationManager(_factory);
            GPSMgr.NewData += OnNavData;
            GPSMgr.StatusChanged += (s, e) => NavStatusChanged(this, e);
            PTMgr = new PanTiltManager();
            PTMgr.PanOrTiltAngleChanged += OnPanTiltAngleChanged;
            _mainModel.Sonar.PingShown += OnPing;
            _mainModel.Sonar.ImageDataReceived += OnImage;
            // Navigation data from the sonar itself goes out with the same "NAV " tag as GPS data.
            _mainModel.Sonar.NavDataReceived += (s, e) => Stream(_viewModel.StreamNavdata, "NAV ", NavText(e.Data));
        }

        public event EventHandler<RoutedEventArgs> SonarInfoUpdated = (s, e) => { };
        public event EventHandler<EventArgs> NavStatusChanged = (s, e) => { };

        public NavigationManager GPSMgr { get; private set; }
        public PanTiltManager PTMgr { get; private set; }
        public INavData CurrentNav { get; private set; }
        public List<SonarInfo> SonarInfo { get; private set; }

        /// <summary>
        /// Seconds that discovery listens for sonars.
        /// </summary>
        public int SonarDiscoveryTimeout { get; set; }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; RaisePropertyChanged(() => FileName); }
        }

        public bool FreezeImage
        {
            get { return _freezeImage; }
            set { _freezeImage = value; RaisePropertyChanged(() => FreezeImage); }
        }

        #region Recording

        public bool Recording { get { return _recorder != null; } }

        public string CurrentRecordFile { get { return _currentRecordFile; } }

        /// <summary>
        /// 0 while not recording.
        /// </summary>
        public double RecordFileSize { get { return _recorder == null ? 0 : _recorder.FileSizeMb; } }

        public double MaxRecordFileSizeMb
        {
            get { return _maxRecordFileSizeMb; }
            // No change notification is raised for this property.
            set
            {
                _maxRecordFileSizeMb = value;
                if (_recorder != null)
                {
                    _recorder.MaxFileSizeMb = value;
                }
            }
        }

        public bool IsSavingNavAsync
        {
            get { return _isSavingNavAsync; }
            set
            {
                _isSavingNavAsync = value;
                if (_recorder != null)
                {
                    _recorder.NavIsAsync = value;
                }
                RaisePropertyChanged(() => IsSavingNavAsync);
            }
        }

        /// <summary>
        /// Records the pings of the sonar that plays now, and the GPS data, into path (and
        /// further files when it grows past MaxRecordFileSizeMb).
        /// </summary>
        public void saveSONStart(string path)
        {
            // The recorder is tied to the sonar that is playing at this moment.
            var recorder = new FileManager(path, _mainModel.SonarRun.Sonar, _factory)
            {
                MaxFileSizeMb = _maxRecordFileSizeMb,
                NavIsAsync = _isSavingNavAsync,
            };
            // After a split, the last of the saved files becomes the current one.
            recorder.FileSplit += (s, e) => { _currentRecordFile = e.SavedFiles.Last(); RaisePropertyChanged(() => CurrentRecordFile); };
            _currentRecordFile = path;
            var controller = _mainModel.SonarRun;
            if (controller.Sonar.IsFile)
            {
                // A file is recorded (exported) from the ping on show, which GetPing fetched and
                // which PingShown therefore leaves out.
                recorder.putPing(controller.CurrentHead.GetPing(controller.PingIndex));
            }
            // The recorder is started before it is published in the field, so OnPing can only
            // reach a started recorder.
            recorder.Start();
            _recorder = recorder;
            RaisePropertyChanged(() => Recording);
            RaisePropertyChanged(() => CurrentRecordFile);
        }

        /// <summary>
        /// Stops recording; the files written, the first first.
        /// </summary>
        public string[] SaveSonarStop()
        {
            // The field is cleared before Stop so that handlers stop feeding the recorder; calling
            // this while not recording fails on the null recorder.
            var recorder = _recorder;
            _recorder = null;
            var files = recorder.Stop();
            RaisePropertyChanged(() => Recording);
            return files;
        }

        /// <summary>
        /// Ignored when not recording.
        /// </summary>
        public void PutEventMark(string key, string text)
        {
            var recorder = _recorder;
            if (recorder != null)
            {
                recorder.PutEventMark(key, text);
            }
        }

        #endregion

        #region GPS

        public bool StopNavPending { get { return GPSMgr.StopNavPending; } }

        public void startNav()
        {
            // Without workers, Start is not called and nothing happens.
            if (GPSMgr.WorkerCount > 0)
            {
                GPSMgr.Start();
            }
        }

        public void stopNav()
        {
            GPSMgr.Stop();
        }

        /// <summary>
        /// The order is: keep the latest fix, record it, pass it to MainModel's listeners, stream
        /// it, then notify.
        /// </summary>
        private void OnNavData(object sender, NavDataEventArgs e)
        {
            CurrentNav = e.Data;
            var recorder = _recorder;
            if (recorder != null)
            {
                recorder.OnNewNavDataReceived(sender, e);
            }
            _mainModel.OnNewNavData(e);
            Stream(_viewModel.StreamNavdata, "NAV ", NavText(e.Data));
            RaisePropertyChanged(() => CurrentNav);
        }

        #endregion

        #region Discovery

        /// <summary>
        /// Looks for sonars on the network, off the UI thread; SonarInfoUpdated tells when done.
        /// </summary>
        public void FindSonars()
        {
            // The timeout is read when this is called, so later changes do not affect a running
            // search.
            Report(() => new SonarDiscovery { Timeout = SonarDiscoveryTimeout }.FindSonar());
        }

        /// <summary>
        /// Looks for the sonar at one address only.
        /// </summary>
        public void TryConnectToNetworkSonarAt(string ip)
        {
            // The sonar is opened and disposed within the task; if Open throws, Report's catch
            // leaves an empty list.
            Report(() =>
            {
                using (var sonar = new ZALVENOR.Sonar())
                {
                    sonar.Open("NET", ip);
                    var heads = new SonarDiscovery().FillHeadInfo(sonar);
                    return new[] { new SonarInfo(ip, sonar.SonarModelName, heads, sonar.FirmwareRevision, sonar.SonarName) };
                }
            });
        }

        private void Report(Func<SonarInfo[]> find)
        {
            // Runs on the thread pool and replaces SonarInfo with a new list rather than changing
            // the old one.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    SonarInfo = find().ToList();
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError("No sonar found: {0}", e.Message);
                    SonarInfo = new List<SonarInfo>();
                }
                // The event is raised on the UI thread on both success and failure, so listeners
                // always learn that the search ended.
                Action done = () => SonarInfoUpdated(this, new RoutedEventArgs());
                done.ScheduleOnUiThread();
            });
        }

        #endregion

        #region Stream

        /// <summary>
        /// The recorder is fed only with pings that the sonar model actually shows.
        /// </summary>
        private void OnPing(object sender, PingEventArgs e)
        {
            var recorder = _recorder;
            if (recorder != null)
            {
                recorder.OnNewPing(sender, e);
            }
        }

        private void OnImage(object sender, ImageEventArgs e)
        {
            // Images that are not ImageModel, and any image while the stream is stopped, are
            // skipped.
            var image = e.Image as ImageModel;
            if (image == null || !_stream.Running)
            {
                return;
            }
            bool xy = image.Type == ImageType.TypeXy;
            // XY images go out under "XYIM" and R-theta images under "RTIM", each only if its own
            // flag is set.
            if (xy ? _viewModel.StreamXyImage : _viewModel.StreamRthetaImage)
            {
                // Width and height, then the Bgr32 pixels row by row.
                var pixels = new uint[image.Width * image.Height];
                image.CopyBits(pixels, (uint)pixels.Length);
                // The payload is 8 header bytes plus 4 bytes per pixel; for 640 × 480 that is 8 +
                // 1,228,800 = 1,228,808 bytes.
                var payload = new byte[8 + pixels.Length * 4];
                BitConverter.GetBytes(image.Width).CopyTo(payload, 0);
                BitConverter.GetBytes(image.Height).CopyTo(payload, 4);
                // BlockCopy copies the raw bytes of each uint in the machine's byte order.
                Buffer.BlockCopy(pixels, 0, payload, 8, pixels.Length * 4);
                _stream.Send(xy ? "XYIM" : "RTIM", payload);
            }
        }

        private void OnPanTiltAngleChanged(object sender, PanTiltEventArgs e)
        {
            // The invariant culture keeps a dot as the decimal point, for example "12.5,-3".
            Stream(_viewModel.StreamPanTiltdata, "PTAN", string.Format(CultureInfo.InvariantCulture, "{0},{1}", e.PanAngle, e.TiltAngle));
        }

        private void Stream(bool selected, string tag, string text)
        {
            if (selected && _stream.Running)
            {
                _stream.Send(tag, Encoding.ASCII.GetBytes(text));
            }
        }

        /// <summary>
        /// Latitude, longitude, heading, depth, altitude, pitch and roll, comma separated; a
        /// field without a valid value is empty.
        /// </summary>
        private static string NavText(INavData nav)
        {
            // "R" round-trips the value; a fix with only latitude 59.1 and longitude 10.7 valid
            // gives "59.1,10.7,,,,,".
            Func<Checked<double>, string> d = v => v.IsValid ? ((double)v).ToString("R", CultureInfo.InvariantCulture) : "";
            Func<Checked<float>, string> f = v => v.IsValid ? ((float)v).ToString("R", CultureInfo.InvariantCulture) : "";
            return string.Join(",", d(nav.Latitude), d(nav.Longitude), f(nav.Heading), f(nav.Depth), f(nav.Altitude), f(nav.PitchAngle), f(nav.RollAngle));
        }

        #endregion

        /// <summary>
        /// Recording is stopped only if one is running; the navigation manager and the stream are
        /// not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (_recorder != null)
            {
                SaveSonarStop();
            }
            PTMgr.Dispose();
        }
    }
}
