/*
 * Acts as the main WPF view model of the viewer. It owns a ProViewerModel and a NetworkInterface,
 * wraps the shared MainModel's sonar in SonarViewModel and WedgeViewModel, and turns model events
 * into property-change notifications for bindings. Connection, recording, navigation-device and
 * head-switching actions are exposed as RelayCommands; their slow parts run on Task threads and
 * report back through ScheduleOnUiThread. Settings come in through LoadSettings during
 * InitInstance and go out through SaveSettings during ExitInstance, so InitInstance must run after
 * construction and before use. Two in-progress flags make a second connect or disconnect request
 * return at once while the first is still running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Win32;
using ProViewer4;
using ProViewer4.Models;
using ProViewer4.Properties;
using ProViewer4.ViewModels;
using FENBETO;
using GalveTia.FENBETO;
using GalveTia.Sonar.Helpers;
using GalveTia.Sonar.Mock;
using GalveTia.Sonar.Interfaces;
using GalveTia.Sonar.Wpf;
using GalveTia.Wpf;
using GalveTia.Wpf.Commands;
using GalveTia.Wpf.Helpers;
using GalveTia.Unit;
using GalveTia.Unit.Attributes;

namespace ProViewer4.ViewModels
{
    /// <summary>
    /// Sealed view model that implements IDisposable because it creates and owns the network
    /// interface, the model, and the sonar and wedge view models in its constructor.
    /// </summary>
    [UnitContainerAttribute]
    public sealed class ProViewerViewModel : ObservableObject, IDisposable
    {
        #region Constants

        private const string _applicationPrefix = "GalveTia ProViewer4";

        #endregion Constants

        #region Fields

        private ProViewer4.Models.MainModel _mainModel;
        /// <summary>
        /// Number of equal divisions the range slider shows while the tracker runs; zero or less
        /// keeps the ticks hidden.
        /// </summary>
        private int _TrackerRangeTicks;
        private bool _IsSonarButtonChecked;
        private bool _IsExportChecked;
        /// <summary>
        /// True from the moment a save-as path is accepted until the background move finishes;
        /// exposed to bindings as IsBusy.
        /// </summary>
        private bool _IsSaving;
        private double _RangeDistance;
        private bool _IsRangeTickVisible;
        private int _ProductSuiteBugfixVersion;
        private bool _trimRangeGridToStartRange = true;
        /// <summary>
        /// Reported as MinorVersion; unlike MajorVersion and BuildNumber it is not read from the
        /// SDK.
        /// </summary>
        private int _ProductSuiteMinorVersion = 3;
        /// <summary>
        /// The default recording folder is the system temp path; saveSonStop asks for a destination
        /// only when the finished recording lies under that path.
        /// </summary>
        private String _tempRecordDirectory = System.IO.Path.GetTempPath();
        /// <summary>
        /// Static cache filled on the first read of Unit and shared by every instance.
        /// </summary>
        private static UnitViewModel _UnitViewModel;
        /// <summary>
        /// Empty until a network connection succeeds; a null assigned on disconnect reads back as
        /// empty through the property getter.
        /// </summary>
        private string currentNetSonarAddress = string.Empty;
        private bool _refreshImageCanExecutePreventRecursionHack = true;
        /// <summary>
        /// Re-entry guards that are read and set on the UI thread through InvokeOnUiThread and
        /// cleared by the completion callback, so a second open or disconnect request made while
        /// one is pending returns at once.
        /// </summary>
        private bool _RunningNetExecuteInProgress;
        private bool _DisconnectInProgress;

        #endregion Fields

        #region Settings

        /// <summary>
        /// Writes the recording limit, the stream choices, the serialized GPS list and the network
        /// interface's receive endpoint to the user settings store, and Settings.Save persists
        /// them. It writes fewer keys than LoadSettings reads: tracker ticks, alternate logo, help
        /// file and the fixed-address connect options are only read here.
        /// </summary>
        public void SaveSettings()
        {
            var settings = ProViewer4.Properties.Settings.Default;
            settings.MaxFileSize = MaxRecordFileSizeMb;
            settings.StreamXYImage = StreamXyImage;
            settings.StreamRThetaImage = StreamRthetaImage;
            settings.StreamTargets = StreamTargets;
            settings.StreamNavdata = StreamNavdata;
            settings.StreamPanTiltdata = StreamPanTiltdata;
            settings.GpsConfigurations = SerializedGpsConfigurations;
            settings.AppExAddress = this.NetworkInterface.ReceiveAddress;
            settings.AppExPort = this.NetworkInterface.ReceivePort;
            settings.Save();
        }

        /// <summary>
        /// Copies the stored settings into properties through their setters, so each one raises
        /// PropertyChanged. The StreamXyImage and StreamRthetaImage setters read _networkInterface,
        /// so this needs the constructor to have run outside design mode.
        /// SerializedGpsConfigurations is only stored as text here; this method does not turn it
        /// back into GPSConfigurations entries.
        /// </summary>
        public void LoadSettings()
        {
            var settings = ProViewer4.Properties.Settings.Default;
            MaxRecordFileSizeMb = settings.MaxFileSize;
            StreamXyImage = settings.StreamXYImage;
            StreamRthetaImage = settings.StreamRThetaImage;
            StreamTargets = settings.StreamTargets;
            StreamNavdata = settings.StreamNavdata;
            StreamPanTiltdata = settings.StreamPanTiltdata;
            TrackerRangeTicks = settings.TrackerRangeTicks;
            AlternateLogo = settings.AlternateLogo;
            HelpFile = settings.HelpFile;
            SerializedGpsConfigurations = settings.GpsConfigurations;
            this.NetworkInterface.ReceiveAddress = settings.AppExAddress;
            this.NetworkInterface.ReceivePort = settings.AppExPort;
            ConnectButtonUsesFixedIpAddress = settings.ConnectButtonUsesFixedIpAddress;
            ConnectButtonFixedIpAddress = settings.ConnectButtonFixedIpAddress;
        }

        #endregion Settings

        #region Constructors

        /// <summary>
        /// In design mode only the main model is kept and everything else stays null, which is why
        /// many getters test IsInDesignMode first. Otherwise it builds a NetworkInterface on the
        /// loopback address and the ProViewerModel on top of it, subscribes to model, main-model
        /// and interface events, then creates the child view models. PanTiltViewModel needs
        /// Model.PTMgr, so it is created after _model.
        /// </summary>
        public ProViewerViewModel(ProViewer4.Models.MainModel mainModel)
        {
            _mainModel = mainModel;
            if (IsInDesignMode) return;
            // Initial receive endpoint only; LoadSettings later overwrites ReceiveAddress and
            // ReceivePort with the stored values.
            _networkInterface = new NetworkInterface("127.0.0.1", 1152);
            _model = new ProViewerModel(this, _networkInterface);
            _model.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Model_PropertyChanged);
            _mainModel.SonarConnected += new EventHandler<EventArgs>(OnSonarConnected);
            _mainModel.SonarDisconnected += new EventHandler<StopEventArgs>(OnSonarDisconnected);
            _mainModel.SonarPingReceived += new EventHandler<PingEventArgs>(mainModel_SonarPingReceived);
            _mainModel.PropertyChanged += _mainModel_PropertyChanged;

            _model.SonarInfoUpdated += new EventHandler<RoutedEventArgs>(OnSonarInfoUpdated);
            _networkInterface.NetworkInterfaceStarted += new EventHandler<EventArgs>(OnAppExStarted);
            _networkInterface.NetworkInterfaceStopped += new EventHandler<EventArgs>(OnAppExStopped);

            var colors = mainModel.ColorMapper;

            _sonarModel = mainModel.Sonar;
            _sonarVM = new SonarViewModel(_sonarModel);
            // The wedge view model receives the sonar view model, the sonar model, the colour
            // mapper and this instance, so the sonar view model must be created before it.
            _wedgeVM = new WedgeViewModel(mainModel, _sonarVM, _sonarModel, colors, this);

            _netSettings = new NetworkSettingsViewModel();
            _availableSerialPortsVm = new AvailableSerialPortsViewModel();
            _gpsVM = new GPSViewModel();
            // Index zero selects the first loaded configuration for RemoveCurrentNavConfig, which
            // bounds-checks it against the list before use.
            _selectedGPSConfig = 0;
            _model.NavStatusChanged += new EventHandler<EventArgs>(OnNavStatusChanged);
            _panTiltVM = new PanTiltViewModel(this.Model.PTMgr);
            // Only the pan-tilt IsConnected change is forwarded, renamed as IsPanTiltConnected, so
            // bindings on this view model follow the pan-tilt link state.
            _panTiltVM.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsConnected")
                {
                    RaisePropertyChanged(() => this.IsPanTiltConnected);
                }
            };
        }

        /// <summary>
        /// Forwards every model property name unchanged, so a model property and a same-named
        /// property here, such as FreezeImage, Recording or IsSavingNavAsync, refresh together.
        /// </summary>
        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Of the main model's changes only IsShowingAdvancedSettings is re-raised. The
        /// IsShowingAdvancedSettings setter here writes through to the main model and depends on
        /// this echo, because it does not raise the notification itself.
        /// </summary>
        private void _mainModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsShowingAdvancedSettings":
                    RaisePropertyChanged(e.PropertyName);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The recording file grows with each ping, so each ping makes bindings re-read
        /// CurrentRecordFileSize.
        /// </summary>
        private void mainModel_SonarPingReceived(object sender, PingEventArgs e)
        {
            RaisePropertyChanged(() => CurrentRecordFileSize);
        }

        /// <summary>
        /// Loads this instance's settings and the pan-tilt settings before the sonar and wedge view
        /// models are initialised.
        /// </summary>
        public void InitInstance()
        {
            LoadSettings();
            _panTiltVM.LoadSettings();
            _sonarVM.InitInstance();
            _wedgeVM.InitInstance();
        }

        /// <summary>
        /// Runs in the reverse order of InitInstance: the wedge and sonar view models shut down
        /// first, and the pan-tilt settings and this instance's settings are saved last.
        /// </summary>
        public void ExitInstance()
        {
            _wedgeVM.ExitInstance();
            _sonarVM.ExitInstance();

            _panTiltVM.SaveSettings();
            SaveSettings();
        }

        /// <summary>
        /// When the network interface stops, image streams are no longer needed, so both
        /// sonar-model requirements drop whatever the user's stream choices are.
        /// </summary>
        private void OnAppExStopped(object sender, EventArgs e)
        {
            _sonarModel.RequiresXy = false;
            _sonarModel.RequiresRTheta = false;
        }

        /// <summary>
        /// On start the stored stream choices take effect; while the interface is running, the
        /// StreamXyImage and StreamRthetaImage setters apply changes directly.
        /// </summary>
        private void OnAppExStarted(object sender, EventArgs e)
        {
            _sonarModel.RequiresXy = _isStreamingXyImage;
            _sonarModel.RequiresRTheta = _isStreamingRthetaImage;
        }

        /// <summary>
        /// Hides the ticks only when ticks were configured, which matches the condition that showed
        /// them.
        /// </summary>
        private void OnTrackerStopped(object sender, EventArgs e)
        {
            if (TrackerRangeTicks > 0)
                IsRangeTickVisible = false;
        }

        /// <summary>
        /// Splits the current head's range into TrackerRangeTicks equal steps; for example, a range
        /// from 0 to 50 with 10 ticks gives a tick distance of 5. Nothing happens without a head or
        /// with zero ticks, which also keeps the division away from zero.
        /// </summary>
        private void OnTrackerStarted(object sender, EventArgs e)
        {
            if (TrackerRangeTicks > 0 && Sonar.Head != null)
            {
                RangeTickDistance = (Sonar.Head.MaximumRange - Sonar.Head.MinimumRange) / TrackerRangeTicks;
                IsRangeTickVisible = true;
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Takes UnitViewModel.ViewModel lazily and keeps the first non-null value in the static
        /// field; while that value is null, each read asks again.
        /// </summary>
        public static UnitViewModel Unit
        {
            get { return _UnitViewModel = _UnitViewModel ?? UnitViewModel.ViewModel; }
        }

        public ProViewer4.Models.MainModel MainModel
        {
            get { return _mainModel; }
        }

        public int TrackerRangeTicks
        {
            get { return _TrackerRangeTicks; }
            set
            {
                _TrackerRangeTicks = value;
                RaisePropertyChanged(() => TrackerRangeTicks);
            }
        }

        private bool _canShowHelpToolTips;

        public bool CanShowHelpToolTips
        {
            get { return _canShowHelpToolTips; }
            set
            {
                _canShowHelpToolTips = value;
                RaisePropertyChanged(() => CanShowHelpToolTips);
            }
        }

        /// <summary>
        /// The saved window settings themselves represent the fullscreen state: non-null means
        /// fullscreen. Setting true records style, topmost flag and state, then switches to a
        /// borderless, topmost, maximised window. Setting false restores the recorded values and
        /// clears them. Setting false when not fullscreen changes nothing but still raises the
        /// notification.
        /// </summary>
        public bool IsFullscreen
        {
            get { return _nonfullscreenSettings != null; }
            set
            {
                Window window = Application.Current.MainWindow;

                if (value)
                {
                    // backup settings
                    _nonfullscreenSettings = new NonFullscreenWindowSettings();
                    _nonfullscreenSettings.WindowStyle = window.WindowStyle;
                    _nonfullscreenSettings.Topmost = window.Topmost;
                    _nonfullscreenSettings.WindowState = window.WindowState;
                    // change this settings order for proper redraw
                    if (window.WindowState == WindowState.Maximized)
                    {
                        window.WindowState = WindowState.Normal;
                    }
                    window.WindowStyle = WindowStyle.None;
                    window.Topmost = true;
                    window.WindowState = WindowState.Maximized;
                }
                else if (_nonfullscreenSettings != null)
                {
                    window.WindowStyle = _nonfullscreenSettings.WindowStyle;
                    window.Topmost = _nonfullscreenSettings.Topmost;
                    window.WindowState = _nonfullscreenSettings.WindowState;
                    _nonfullscreenSettings = null;
                }
                RaisePropertyChanged(() => IsFullscreen);
            }
        }
        bool _canShowSampleTargetBox;
        public bool CanShowSampleTargetBox
        {
            get { return _canShowSampleTargetBox; }
            set
            {
                _canShowSampleTargetBox = value;
                RaisePropertyChanged(() => CanShowSampleTargetBox);
            }
        }

        /// <summary>
        /// Raised after this view model has handled MainModel.SonarConnected. Unlike
        /// TargetBoxOptionsChanged it has no empty default handler, so it is null-checked before it
        /// is raised.
        /// </summary>
        public event EventHandler<EventArgs> SonarConnected;
        public event EventHandler<EventArgs> TargetBoxOptionsChanged = delegate { };

        /// <summary>
        /// Design mode gets placeholder text so the designer has something to show.
        /// </summary>
        public string CurrentRecordFile
        {
            get
            {
                if (IsInDesignMode) return "CurrentRecordFile";
                return _model.CurrentRecordFile;
            }
        }

        /// <summary>
        /// Refreshed on each ping by mainModel_SonarPingReceived rather than by a model
        /// notification.
        /// </summary>
        public double CurrentRecordFileSize
        {
            get
            {
                if (IsInDesignMode) return 100;
                return _model.RecordFileSize;
            }
        }

        /// <summary>
        /// The setter also raises ProductTitle because the title shows the open file name first.
        /// Setting null, as OpenNetExecute does, lets the title fall back to the network address.
        /// </summary>
        public string InputSonarFileName
        {
            get
            {
                if (IsInDesignMode) return "FileName";
                return _model.FileName;
            }
            set
            {
                _model.FileName = value;
                RaisePropertyChanged(() => InputSonarFileName);
                RaisePropertyChanged(() => ProductTitle);
            }
        }

        /// <summary>
        /// The alternate logo is used whenever its settings value contains any non-whitespace text.
        /// </summary>
        public bool UseAlternateLogo
        {
            get
            {
                return !string.IsNullOrWhiteSpace(AlternateLogo);
            }
        }

        public string AlternateLogo
        {
            get;
            private set;
        }


        public bool FreezeImage
        {
            get
            {
                if (IsInDesignMode) return false;
                return Model.FreezeImage;
            }
            set
            {
                Model.FreezeImage = value;
                RaisePropertyChanged(() => FreezeImage);
            }
        }

        AvailableSerialPortsViewModel _availableSerialPortsVm;
        public AvailableSerialPortsViewModel AvailableSerialPorts
        {
            get
            {
                return _availableSerialPortsVm;
            }
            private set
            {
                _availableSerialPortsVm = value;
                RaisePropertyChanged(() => AvailableSerialPorts);
            }
        }

        private GPSViewModel _gpsVM;
        public GPSViewModel GPS
        {
            get
            {
                return _gpsVM;
            }
            private set
            {
                _gpsVM = value;
                RaisePropertyChanged(() => GPS);
            }
        }

        private ObservableCollection<GPSViewModel> _loadedGPSConfigs = new ObservableCollection<GPSViewModel>();

        /// <summary>
        /// If null was assigned, the getter creates an empty collection, so readers never receive
        /// null.
        /// </summary>
        public ObservableCollection<GPSViewModel> GPSConfigurations
        {
            get
            {
                if (_loadedGPSConfigs == null)
                {
                    _loadedGPSConfigs = new ObservableCollection<GPSViewModel>();
                }
                return _loadedGPSConfigs;
            }
            set
            {
                _loadedGPSConfigs = value;
                RaisePropertyChanged(() => GPSConfigurations);
            }
        }

        private double _gpsOffsetX;
        /// <summary>
        /// Notifications are raised only when the value actually changes; GpsOffsetY follows the
        /// same rule.
        /// </summary>
        public double GpsOffsetX
        {
            get
            {
                return _gpsOffsetX;
            }
            set
            {
                if (value != _gpsOffsetX)
                {
                    _gpsOffsetX = value;
                    RaisePropertyChanged(() => GpsOffsetX);
                }
            }
        }

        private double _gpsOffsetY;
        public double GpsOffsetY
        {
            get
            {
                return _gpsOffsetY;
            }
            set
            {
                if (value != _gpsOffsetY)
                {
                    _gpsOffsetY = value;
                    RaisePropertyChanged(() => GpsOffsetY);
                }
            }
        }

        public bool IsSonarButtonChecked
        {
            get
            {
                return _IsSonarButtonChecked;
            }
            set
            {
                _IsSonarButtonChecked = value;
                RaisePropertyChanged(() => IsSonarButtonChecked);
            }
        }

        public bool IsExportChecked
        {
            get
            {
                return _IsExportChecked;
            }
            set
            {
                _IsExportChecked = value;
                RaisePropertyChanged(() => IsExportChecked);
            }
        }

        /// <summary>
        /// False when the model has no GPS manager. IsGpsStopped is its negation, so
        /// OnNavStatusChanged raises both together.
        /// </summary>
        public bool IsGpsRunning
        {
            get
            {
                if (IsInDesignMode) return true;
                if (Model.GPSMgr == null) return false;
                return Model.GPSMgr.Running;
            }
        }

        public bool IsGpsStopped { get { return !IsGpsRunning; } }

        public bool TrimRangeGridToStartRange
        {
            get
            {
                return _trimRangeGridToStartRange;
            }
            set
            {
                _trimRangeGridToStartRange = value;
                RaisePropertyChanged(() => TrimRangeGridToStartRange);
            }
        }

        public bool IsInternalSDKPresent
        {
            get
            {
                return InternalSDKHelper.IsInternalSDKPresent;
            }
        }

        public bool IsNetworkSonarConnected
        {
            get
            {
                if (IsInDesignMode) return true;
                return _mainModel.IsConnectedNetwork;
            }
        }

        public bool IsFileSonarConnected
        {
            get
            {
                if (IsInDesignMode) return true;
                return _mainModel.IsConnectedFile;
            }
        }

        /// <summary>
        /// False while the pan-tilt view model does not exist yet during construction, and in
        /// design mode.
        /// </summary>
        public bool IsPanTiltConnected
        {
            get
            {
                if (_panTiltVM == null || IsInDesignMode) return false;
                return _panTiltVM.IsConnected;
            }
        }

        public bool IsSavingNavAsync
        {
            get
            {
                if (IsInDesignMode) return true;
                return Model.IsSavingNavAsync;
            }
            set
            {
                Model.IsSavingNavAsync = value;
                RaisePropertyChanged(() => IsSavingNavAsync);
            }
        }

        public bool IsSearchingForNet { get; private set; }

        public string SearchingForNetCaption { get; private set; }

        /// <summary>
        /// Writes through to MainModel; the change notification comes back through
        /// _mainModel_PropertyChanged.
        /// </summary>
        public bool IsShowingAdvancedSettings
        {
            get
            {
                return _mainModel.IsShowingAdvancedSettings;
            }
            set
            {
                _mainModel.IsShowingAdvancedSettings = value;
            }
        }

        /// <summary>
        /// The tracker shows when the sonar view model has tracking enabled or whenever a recorded
        /// file is open.
        /// </summary>
        public bool IsShowingTracker
        {
            get
            {
                if (IsInDesignMode) return true;
                return Sonar.SeebyteTrackingEnabled || IsFileSonarConnected;
            }
        }

        /// <summary>
        /// Either a file or a network connection counts; OnSonarConnected raises this together with
        /// the two underlying flags.
        /// </summary>
        public bool IsSonarConnected
        {
            get { return IsFileSonarConnected || IsNetworkSonarConnected; }
        }

        /// <summary>
        /// Backed by _IsSaving and raised by saveSonStop around the background file move.
        /// </summary>
        public bool IsBusy
        {
            get { return _IsSaving; }
        }

        bool _isThresholdsEnabled;
        public bool IsThresholdsEnabled
        {
            get
            {
                return _isThresholdsEnabled;
            }
            set
            {
                if (value != _isThresholdsEnabled)
                {
                    _isThresholdsEnabled = value;
                    RaisePropertyChanged(() => IsThresholdsEnabled);
                }
            }
        }

        public double RangeTickDistance
        {
            get
            {
                return _RangeDistance;
            }
            set
            {
                _RangeDistance = value;
                RaisePropertyChanged(() => RangeTickDistance);
            }
        }

        /// <summary>
        /// The three derived properties have no fields of their own, so they are raised here to
        /// keep the slider's tick placement and step sizes in line with visibility.
        /// </summary>
        public bool IsRangeTickVisible
        {
            get
            {
                return _IsRangeTickVisible;
            }
            set
            {
                _IsRangeTickVisible = value;
                RaisePropertyChanged(() => IsRangeTickVisible);
                RaisePropertyChanged(() => RangeTickPlacement);
                RaisePropertyChanged(() => RangeSmallChange);
                RaisePropertyChanged(() => RangeLargeChange);
            }
        }

        public TickPlacement RangeTickPlacement
        {
            get
            {
                if (IsRangeTickVisible)
                {
                    return TickPlacement.BottomRight;
                }
                else
                    return TickPlacement.None;
            }
        }

        /// <summary>
        /// With ticks shown, both the small and the large change equal the tick distance, so arrow
        /// keys and page keys each move exactly one tick; otherwise the steps are 0.1 and 1.
        /// </summary>
        public double RangeSmallChange
        {
            get
            {
                if (IsRangeTickVisible)
                    return RangeTickDistance;
                else
                    return 0.1;
            }
        }

        public double RangeLargeChange
        {
            get
            {
                if (IsRangeTickVisible)
                    return RangeTickDistance;
                else
                    return 1;
            }
        }

        /// <summary>
        /// Design mode returns fixed values instead of querying the SDK; BuildNumber does the same.
        /// </summary>
        public int MajorVersion
        {
            get
            {
                if (IsInDesignMode) return 1;
                return ZALVENOR.SDK.MajorVersion;
            }
        }

        public int MinorVersion
        {
            get { return _ProductSuiteMinorVersion; }
        }

        public int BugfixVersion
        {
            get { return _ProductSuiteBugfixVersion; }
        }

        public int BuildNumber
        {
            get
            {
                if (IsInDesignMode) return 1;
                return ZALVENOR.SDK.BuildNumber;
            }
        }

        public bool Recording
        {
            get
            {
                return _model.Recording;
            }
        }

        double max_file_sizeMb;

        public double MaxRecordFileSizeMb
        {
            get
            {
                return max_file_sizeMb;
            }
            set
            {
                max_file_sizeMb = value;
                RaisePropertyChanged(() => MaxRecordFileSizeMb);
            }
        }

        public string TemporaryRecordDirectory
        {
            get { return _tempRecordDirectory; }
            set
            {
                if (_tempRecordDirectory != value)
                {
                    _tempRecordDirectory = value;
                    RaisePropertyChanged(() => TemporaryRecordDirectory);
                }
            }
        }

        private ProViewerModel _model;

        /// <summary>
        /// Returns null in design mode even when the field is set, so callers that can run in the
        /// designer must check for null.
        /// </summary>
        public ProViewerModel Model
        {
            get
            {
                if (IsInDesignMode) return null;
                return _model;
            }
            private set
            {
                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }

        /// <summary>
        /// Reads through Model without a design-mode check.
        /// </summary>
        public INavData CurrentNav
        {
            get { return Model.CurrentNav; }
        }

        /// <summary>
        /// A stored null reads back as empty, so ProductTitle never sees null. Setting the address
        /// also refreshes the title.
        /// </summary>
        public string CurrentNetSonarAddress
        {
            get
            {
                return currentNetSonarAddress ?? (currentNetSonarAddress = string.Empty);
            }
            set
            {
                currentNetSonarAddress = value;
                RaisePropertyChanged(() => CurrentNetSonarAddress);
                RaisePropertyChanged(() => ProductTitle);
            }
        }

        NetworkInterface _networkInterface;

        /// <summary>
        /// Assigning a new interface disposes the previous one first, so the old instance must not
        /// be used afterwards. The constructor's start and stop subscriptions were made on the
        /// instance it created.
        /// </summary>
        public NetworkInterface NetworkInterface
        {
            get
            {
                return _networkInterface;
            }
            set
            {
                if (_networkInterface != null)
                {
                    _networkInterface.Dispose();
                }
                _networkInterface = value;
                RaisePropertyChanged(() => NetworkInterface);
            }
        }

        NetworkSettingsViewModel _netSettings;

        public NetworkSettingsViewModel SonarNetworkSettings
        {
            get
            {
                return _netSettings;
            }
            set
            {
                _netSettings = value;
                RaisePropertyChanged(() => SonarNetworkSettings);
            }
        }

        public int OriginalSoundSpeed
        {
            get;
            private set;
        }

        /// <summary>
        /// The title uses the open file name first, then the network address, then the bare product
        /// name. Any ":1149" text is removed from the address, so an address written as host:1149
        /// is shown as host.
        /// </summary>
        public string ProductTitle
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(InputSonarFileName))
                {
                    return InputSonarFileName + " - " + App.The.ProductNameShort;
                }
                if (!string.IsNullOrWhiteSpace(CurrentNetSonarAddress))
                {
                    var a = CurrentNetSonarAddress.Replace(":1149", string.Empty);
                    return "Connected to " + a + " - " + App.The.ProductNameShort;
                }
                return App.The.ProductNameShort;
            }
        }

        PanTiltViewModel _panTiltVM;

        public PanTiltViewModel PT
        {
            get
            {
                return _panTiltVM;
            }
        }

        int _selectedGPSConfig;
        public int SelectedGPSConfiguration
        {
            get
            {
                return _selectedGPSConfig;
            }
            set
            {
                _selectedGPSConfig = value;
                RaisePropertyChanged(() => SelectedGPSConfiguration);
            }
        }

        SonarViewModel _sonarVM;

        /// <summary>
        /// The setter is private; the constructor assigns the field directly.
        /// </summary>
        public SonarViewModel Sonar
        {
            get
            {
                return _sonarVM;
            }
            private set
            {
                _sonarVM = value;
                RaisePropertyChanged(() => Sonar);
            }
        }

        WedgeViewModel _wedgeVM;

        public WedgeViewModel Wedge
        {
            get
            {
                return _wedgeVM;
            }
        }

        /// <summary>
        /// In design mode the getter returns 10, and the setter ignores the value and raises
        /// nothing.
        /// </summary>
        public int SonarDiscoveryTimeout
        {
            get
            {
                if (IsInDesignMode) return 10;
                return _model.SonarDiscoveryTimeout;
            }
            set
            {
                if (!IsInDesignMode)
                {
                    _model.SonarDiscoveryTimeout = value;
                    RaisePropertyChanged(() => SonarDiscoveryTimeout);
                }
            }
        }

        bool _isStreamingTargets;
        public bool StreamTargets
        {
            get
            {
                return _isStreamingTargets;
            }
            set
            {
                _isStreamingTargets = value;
                RaisePropertyChanged(() => StreamTargets);
            }
        }

        bool _isStreamingXyImage;
        /// <summary>
        /// The flag is always stored, but it reaches the sonar model only while the network
        /// interface runs; otherwise OnAppExStarted applies it when the interface starts.
        /// _networkInterface must be non-null here.
        /// </summary>
        public bool StreamXyImage
        {
            get
            {
                return _isStreamingXyImage;
            }
            set
            {
                _isStreamingXyImage = value;
                if (_networkInterface.Running)
                {
                    _sonarModel.RequiresXy = value;
                }
                RaisePropertyChanged(() => StreamXyImage);
            }
        }

        bool _isStreamingRthetaImage;
        /// <summary>
        /// Same rule as StreamXyImage, applied to the RTheta image requirement.
        /// </summary>
        public bool StreamRthetaImage
        {
            get
            {
                return _isStreamingRthetaImage;
            }
            set
            {
                _isStreamingRthetaImage = value;
                if (_networkInterface.Running)
                {
                    _sonarModel.RequiresRTheta = value;
                }
                RaisePropertyChanged(() => StreamRthetaImage);
            }
        }

        bool _isStreamingNavdata;
        public bool StreamNavdata
        {
            get
            {
                return _isStreamingNavdata;
            }
            set
            {
                _isStreamingNavdata = value;
                RaisePropertyChanged(() => StreamNavdata);
            }
        }

        bool _isStreamingPanTiltdata;
        public bool StreamPanTiltdata
        {
            get
            {
                return _isStreamingPanTiltdata;
            }
            set
            {
                _isStreamingPanTiltdata = value;
                RaisePropertyChanged(() => StreamPanTiltdata);
            }
        }

        /// <summary>
        /// Counts only heads that have received at least one ping. For a sonar reporting three
        /// heads with ping counts 5, 0 and 2 the count is 2, so the result is true; with 5, 0 and 0
        /// it is false. Without a connection, or with at most one head, the result is false.
        /// </summary>
        public bool IsMultipleHead
        {
            get
            {
                if (!IsSonarConnected) return false;

                var sonar = MainModel.SonarRun.Sonar;
                if (sonar.HeadCount <= 1)
                    return false;

                int count = 0;
                for (int i = 0; i < sonar.HeadCount; i++)
                {
                    var head = sonar.GetHead(i);
                    if (head.PingCount != 0)
                        count++;
                }

                return count > 1;
            }
        }

        public string HelpFile { get; private set; }
        /// <summary>
        /// XML text of the loaded GPS list; it is rewritten after each add or remove and persisted
        /// by SaveSettings.
        /// </summary>
        public string SerializedGpsConfigurations { get; private set; }

        GalveTia.Sonar.Wpf.SonarPlayState _PlayState;
        public GalveTia.Sonar.Wpf.SonarPlayState PlayState
        {
            get { return _PlayState; }
            set
            {
                _PlayState = value;
                RaisePropertyChanged(() => PlayState);
            }
        }


        ProViewer4.Models.SonarModel _sonarModel;
        #endregion Properties

        #region Public Methods

        /// <summary>
        /// On success the path becomes InputSonarFileName, which also refreshes the title; on
        /// failure the previous name stays.
        /// </summary>
        public bool OpenSonarFile(string path)
        {
            bool result = _mainModel.OpenSonarFile(path);
            if (result)
            {
                InputSonarFileName = path;
            }
            return result;
        }

        public bool OpenSonarOnNetwork(string ip, int head = 0)
        {
            return _mainModel.OpenSonarOnNetwork(ip, head);
        }

        public void PutEventMark(string key, string text)
        {
            this.Model.PutEventMark(key, text);
        }

        /// <summary>
        /// Picks a destination and starts recording. With no path given, a timestamped .son name in
        /// TemporaryRecordDirectory is generated. An existing file at the destination is deleted
        /// first. If deletion throws IOException, the user is told, the path is reset, and the next
        /// pass tries a freshly generated name. The loop ends once the path does not exist or has
        /// been deleted.
        /// </summary>
        public void SaveSonarStart(string path = null)
        {
            while (true)
            {
                // Only a null path gets a generated name, so a path passed by the caller is kept
                // unless deleting it failed.
                path = path ?? System.IO.Path.Combine(this.TemporaryRecordDirectory, DateStringGenerator.generate(".son"));
                if (!File.Exists(path))
                    break;

                try
                {
                    File.Delete(path);
                }
                catch (IOException)
                {
                    ((IApp)(Application.Current)).Interlocution.NotifyUserOfMistake("The file can not be overwritten, you will be asked again for filename after recording");

                    path = null;
                    continue;
                }
                break;
            }

            Model.saveSONStart(path);

            // Settings aren't applied.  This is a last-second hack!
            Model.MaxRecordFileSizeMb = this.MaxRecordFileSizeMb;
        }

        /// <summary>
        /// Stops recording and, when the recording lies under the system temp path, asks where to
        /// keep it. The dialog repeats until the user picks a path that can be cleared, or cancels
        /// and confirms deletion. Picking a path starts a background move, and the method returns
        /// while the move runs.
        /// </summary>
        public void saveSonStop()
        {
            // The returned array holds the recorded file paths; files[0] supplies the dialog's
            // default name and is the source of a single-file move.
            var files = Model.SaveSonarStop();
            // Only ask the user where to save files when they are in the root directory, i.e., set to record to root directory but forget to push the button to change directory.
            if (!this.CurrentRecordFile.Contains(Path.GetTempPath()))
                return;
            while (true)
            {
                var sfd = new SaveFileDialog();
                sfd.FileName = Path.GetFileName(files[0]);
                sfd.DefaultExt = ".son";
                sfd.Filter = "SON Files (.son)|*.son";
                sfd.CreatePrompt = false;

                var result = sfd.ShowDialog();
                string path = "";
                if (result == true)
                {
                    // Busy is raised before the existing file is deleted, so the UI shows saving
                    // during the overwrite too.
                    _IsSaving = true;
                    RaisePropertyChanged(() => IsBusy);

                    path = sfd.FileName;
                    if (File.Exists(path))
                    {
                        try
                        {
                            File.Delete(path);
                        }
                        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                        {
                            ((IApp)(Application.Current)).Interlocution.NotifyUserOfMistake("The file can not be overwritten");

                            _IsSaving = false;
                            RaisePropertyChanged(() => IsBusy);
                            continue;
                        }
                    }
                    // The move runs on a Task thread. Nothing moves when the chosen path equals
                    // the first file. With several files, each gets the chosen base name plus _1,
                    // _2 and so on in returned order: choosing run.son for three files yields
                    // run.son, run_1.son and run_2.son in the chosen folder.
                    Task t = Task.Factory.StartNew(() =>
                    {
                        if (path != files[0])
                        {
                            if (files.Length > 1)
                            {
                                var dirName = Path.GetDirectoryName(path);
                                var fileBaseName = Path.GetFileNameWithoutExtension(path);
                                for (int i = 0; i < files.Length; i++)
                                {
                                    var fileBefore = files[i];
                                    var fileAfter = Path.Combine(dirName, fileBaseName);
                                    if (i > 0)
                                    {
                                        fileAfter += "_" + i;
                                    }
                                    fileAfter += Path.GetExtension(path);

                                    File.Move(fileBefore, fileAfter);
                                }
                            }
                            else
                            {
                                File.Move(files[0], path);
                            }
                        }
                    });
                    // Runs whether the move succeeded or threw, so IsBusy is always cleared. A failed
                    // move is told to the user; the recording stays where it was.
                    t.ContinueWith((task) =>
                    {
                        _IsSaving = false;
                        RaisePropertyChanged(() => IsBusy);
                        if (task.IsFaulted)
                        {
                            Action tell = () => App.The.Interlocution.NotifyUserOfError(string.Format("The recording could not be saved as {0}: {1}", path, task.Exception.InnerException.Message));
                            tell.ScheduleOnUiThread();
                        }
                    }
                    );
                    // Returning here skips the deletion below; the files are handed to the
                    // background move.
                    return;
                }
                // Cancelling the dialog asks for confirmation; answering no shows the save dialog
                // again.
                if (ProViewer4.MessageBox.MessageResult.Yes == App.The.Interlocution.AskYesOrNo("Are you sure? The data you have just recorded will be permanently deleted", ProViewer4.MessageBox.MessageResult.Yes))
                    break;
            }
            // Reached only after the user confirms; every recorded file is deleted, not just the
            // first.
            foreach (var file in files)
            {
                File.Delete(file);
            }
        }

        #endregion Public Methods

        #region Commands

        /// <summary>
        /// Each read of a command property builds a new RelayCommand, so bindings receive a fresh
        /// instance each time they read one. Cancelling this folder dialog keeps the current
        /// directory.
        /// </summary>
        public ICommand BrowseFile
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        var dialog = new System.Windows.Forms.FolderBrowserDialog();
                        dialog.SelectedPath = TemporaryRecordDirectory;
                        dialog.ShowNewFolderButton = true;
                        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                            return;
                        TemporaryRecordDirectory = dialog.SelectedPath;
                    });
            }
        }

        public ICommand AddCurrentNavConfig
        {
            get
            {
                return new RelayCommand(
                    new Action(AddCurrentNavConfigExecute),
                    new Func<bool>(AddCurrentNavConfigCanExecute));
            }
        }

        public ICommand RemoveCurrentNavConfig
        {
            get
            {
                return new RelayCommand(
                    new Action(RemoveCurrentNavConfigExecute),
                    new Func<bool>(RemoveCurrentNavConfigCanExecute));
            }
        }

        /// <summary>
        /// The connect button goes either to a fixed address or to discovery, depending on the
        /// loaded settings, and is always enabled.
        /// </summary>
        public ICommand ConnectOrDiscoverCommand
        {
            get
            {
                return new RelayCommand(
                    new Action(ConnectToFixedIpAddressOrDiscoverExecute),
                    new Func<bool>(DiscoverNetCanExecute));
            }
        }

        /// <summary>
        /// No CanExecute delegate is given; DisconnectSonarExecute uses _DisconnectInProgress to
        /// ignore repeated requests.
        /// </summary>
        public ICommand DisconnectSonar
        {
            get
            {
                return new RelayCommand(
                    new Action(DisconnectSonarExecute));
            }
        }

        /// <summary>
        /// NextHead and UseNextHead share the same execute and can-execute delegates.
        /// </summary>
        public ICommand NextHead
        {
            get
            {
                return new RelayCommand(new Action(nextHeadExecute), new Func<bool>(nextHeadCanExecute));
            }
        }

        public ICommand OpenFile
        {
            get
            {
                return new RelayCommand(new Action(OpenFileExecute), new Func<bool>(OpenFileCanExecute));
            }
        }


        public ICommand OpenNetCommand
        {
            get
            {
                return new RelayCommand(
                    new Action(OpenNetExecute),
                    new Func<bool>(OpenNetCanExecute));
            }
        }

        public ICommand RefreshImage
        {
            get
            {
                return new RelayCommand(new Action(RefreshImageExecute), new Func<bool>(RefreshImageCanExecute));
            }
        }

        private bool RefreshImageCanExecute()
        {
            return _refreshImageCanExecutePreventRecursionHack;
        }

        /// <summary>
        /// Delegates to the wedge view model's RefreshImage command.
        /// </summary>
        private void RefreshImageExecute()
        {
            if (IsInDesignMode) return;
            Wedge.RefreshImage.Execute(null);
        }

        /// <summary>
        /// Resets the stored configuration, then reloads settings and reinitialises through the
        /// static application view models on App, and finally reloads the global view model's
        /// settings.
        /// </summary>
        public ICommand ResetApplicationSettings
        {
            get
            {
                return new RelayCommand(
                    new Action(() =>
                    {
                        GalveTia.Wpf.Helpers.ConfigurationHelpers.ResetConfig();
                        App.ApplicationViewModel.LoadSettings();
                        App.ApplicationViewModel.InitInstance();
                        App.GlobalApplicationViewModel.LoadSettings();
                    }));
            }
        }

        public ICommand StartNav
        {
            get
            {
                return new RelayCommand(new Action(startNavExecute), new Func<bool>(startNavCanExecute));
            }
        }


        public ICommand StopNav
        {
            get
            {
                return new RelayCommand(new Action(stopNavExecute), new Func<bool>(stopNavCanExecute));
            }
        }


        public ICommand ToggleRecording
        {
            get
            {
                return new RelayCommand(new Action(toggleRecordingExecute), new Func<bool>(toggleRecordingCanExecute));
            }
        }

        public ICommand UseNextHead
        {
            get
            {
                return new RelayCommand(new Action(nextHeadExecute), new Func<bool>(nextHeadCanExecute));
            }
        }

        public ICommand UsePrevHead
        {
            get
            {
                return new RelayCommand(new Action(prevHeadExecute), new Func<bool>(prevHeadCanExecute));
            }
        }
        /// <summary>
        /// A missing manual is reported together with its configured path. Any exception while
        /// launching the file, for example when no program is registered for it, is reported to the
        /// user instead of propagating.
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        try
                        {
                            if (!File.Exists(HelpFile))
                            {
                                App.The.Interlocution.NotifyUserOfError(String.Format("The manual is missing, it should be located at ({0})", HelpFile), null);
                            }
                            else
                            {
                                Process.Start(ProViewer4.Properties.Settings.Default.HelpFile);
                            }
                        }
                        catch
                        {
                            App.The.Interlocution.NotifyUserOfError(String.Format("Unable to open manual ({0})\nIs a PDF reader installed?", HelpFile), null);
                        }
                    });
            }
        }

        #region File Commands

        /// <summary>
        /// The dialog runs on the calling thread, and the file check and open run on a new Task so
        /// that loading a file does not block the UI. A cancelled dialog or a missing file leaves
        /// nothing opened.
        /// </summary>
        private void OpenFileExecute()
        {
            OpenFileDialog sfd = new OpenFileDialog();
            sfd.FileName = "Sonar File";
            sfd.DefaultExt = ".son";
            sfd.Filter = "Sonar Files (.son)|*.son";
            var result = sfd.ShowDialog();
            var requestedFilename = sfd.FileName;
            Task t = new Task(() =>
            {
                if (result == true)
                {
                    if (!File.Exists(requestedFilename))
                    {
                        return;
                    }

                    if (!OpenSonarFile(requestedFilename))
                    {
                        return;
                    }
                }
                Action cb = () =>
                {
                };
                cb.ScheduleOnUiThread();
            });
            t.Start();
        }

        /// <summary>
        /// Opening needs at least one colour map in the wedge view model; OpenNetCanExecute applies
        /// the same rule.
        /// </summary>
        private bool OpenFileCanExecute()
        {
            if (IsInDesignMode) return true;
            return _wedgeVM.ColorMaps.Count() > 0;
        }

        /// <summary>
        /// Works in three stages: a UI-thread check that claims _RunningNetExecuteInProgress and
        /// captures the selected sonar and head, a background Task that opens the connection, and a
        /// UI-thread callback that publishes the result and releases the flag. Each early exit in
        /// the check releases the flag itself.
        /// </summary>
        private void OpenNetExecute()
        {
            AllAvailableNetSonarViewModel available = null;
            int headIndex = 0;
            bool showWarning = false;
            Func<bool> tryBegin = () =>
            {
                if (_RunningNetExecuteInProgress)
                {
                    return false;
                }
                _RunningNetExecuteInProgress = true;
                available = AllAvailableNetSonar;
                if (available.NetSonarDisplayNames == null)
                {
                    _RunningNetExecuteInProgress = false;
                    return false;
                }
                // An index at or past the end of the display list means no valid selection; with
                // two names, index 2 is rejected.
                if (available.NetSonarDisplayNames.Count <= available.IndexOfSelectedNetSonar)
                {
                    _RunningNetExecuteInProgress = false;
                    return false;
                }
                headIndex = available.SelectedNetSonar.SelectedHead.Index;
                return true;
            };
            if (!tryBegin.InvokeOnUiThread())
            {
                return;
            }
            Action cb = null;
            Task t = new Task(() =>
                {
                    // The address comes from the list captured in the check. On failure only the
                    // flag is released, and the address and title stay as they were.
                    if (!OpenSonarOnNetwork(available.SelectedNetSonar.IpAddress, headIndex))
                    {
                        cb = cb ?? (() =>
                        {
                            _RunningNetExecuteInProgress = false;
                        });
                        cb.ScheduleOnUiThread();
                        return;
                    }
                    cb = () =>
                        {

                            // Runs on the UI thread. It reads the selection from the current
                            // AllAvailableNetSonar list, shows that address in the title and
                            // clears the file name, so ProductTitle switches from the file to the
                            // network.
                            CurrentNetSonarAddress = AllAvailableNetSonar.SelectedNetSonar.IpAddress;
                            InputSonarFileName = null;
                            if (showWarning)
                            {
                                Wedge.PingImageTooltipChanged();
                            }

                            _RunningNetExecuteInProgress = false;
                        };
                    cb.ScheduleOnUiThread();
                });
            t.Start();
        }


        private bool OpenNetCanExecute()
        {
            if (IsInDesignMode) return true;
            return _wedgeVM.ColorMaps.Count() > 0;
        }

        /// <summary>
        /// Uses the same claim-and-release pattern as OpenNetExecute: the flag is claimed on the UI
        /// thread, MainModel.DisconnectSonar runs on a Task, and a UI-thread completion clears the
        /// address, releases the flag and refreshes the connection properties.
        /// </summary>
        private void DisconnectSonarExecute()
        {
            Func<bool> tryBegin = () =>
            {
                if (_DisconnectInProgress)
                {
                    return false;
                }
                _DisconnectInProgress = true;
                return true;
            };
            if (!tryBegin.InvokeOnUiThread())
            {
                return;
            }
            Task t = new Task(() =>
            {
                _mainModel.DisconnectSonar();
                Action done = () =>
                {
                    CurrentNetSonarAddress = null;
                    _DisconnectInProgress = false;
                    RaisePropertyChanged(() => IsSonarConnected);
                    RaisePropertyChanged(() => IsNetworkSonarConnected);
                    RaisePropertyChanged(() => IsFileSonarConnected);
                    RaisePropertyChanged(() => IsMultipleHead);
                };
                done.ScheduleOnUiThread();
            });
            t.Start();
        }

        /// <summary>
        /// With a fixed address configured, it shows a connecting caption and asks the model to
        /// connect to that address; otherwise it runs discovery. Both paths set IsSearchingForNet,
        /// which OnSonarInfoUpdated clears when results arrive.
        /// </summary>
        private void ConnectToFixedIpAddressOrDiscoverExecute()
        {
            if (ConnectButtonUsesFixedIpAddress)
            {
                var ip = ConnectButtonFixedIpAddress;
                IsSearchingForNet = true;
                SearchingForNetCaption = string.Format("Connecting to Sonar at {0}", ip);
                RaisePropertyChanged(() => IsSearchingForNet);
                RaisePropertyChanged(() => SearchingForNetCaption);
                Model.TryConnectToNetworkSonarAt(ip);
            }
            else
            {
                DiscoverNetExecute();
            }
        }

        /// <summary>
        /// Discovery results come back through the model's SonarInfoUpdated event, which
        /// OnSonarInfoUpdated handles.
        /// </summary>
        private void DiscoverNetExecute()
        {
            IsSearchingForNet = true;
            SearchingForNetCaption = "Searching for Sonar";
            RaisePropertyChanged(() => IsSearchingForNet);
            RaisePropertyChanged(() => SearchingForNetCaption);
            Model.FindSonars();
        }

        private bool DiscoverNetCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Does nothing when no sonar run exists.
        /// </summary>
        public void StopNonBlocking()
        {
            if (_mainModel.SonarRun != null)
            {
                _mainModel.SonarRun.StopNonBlocking();
            }
        }
        #endregion

        /// <summary>
        /// Follows the model's recording state: a running recording stops through saveSonStop,
        /// otherwise a new recording starts at a generated path.
        /// </summary>
        private void toggleRecordingExecute()
        {
            if (Model.Recording)
            {
                saveSonStop();
            }
            else
            {
                SaveSonarStart();
            }
        }

        /// <summary>
        /// Recording is offered only for a network sonar, not for a file that is being played.
        /// </summary>
        private bool toggleRecordingCanExecute()
        {
            return IsNetworkSonarConnected;
        }

        /// <summary>
        /// Steps forward through head IDs with modulo wrap-around and skips heads that have no
        /// pings: with three heads and current ID 2 it tries 0, then 1 if head 0 has no pings. The
        /// loop needs at least one head with pings, and the command's CanExecute requires
        /// IsMultipleHead. SetHead runs on a Task.
        /// </summary>
        private void nextHeadExecute()
        {
            int n = MainModel.Sonar.Head.HeadID;
            do
            {
                ++n;
                n %= MainModel.Sonar.AvailableHeads.Count;
            } while (MainModel.Sonar.Sonar.GetHead(n).PingCount == 0);

            var task = new Task(() => MainModel.Sonar.SetHead(n));
            task.Start();
        }

        private bool nextHeadCanExecute()
        {
            if (IsInDesignMode) return true;
            if (MainModel.Sonar.AvailableHeads == null) return false;
            return IsSonarConnected && IsMultipleHead;
        }

        /// <summary>
        /// Steps backward. The C# remainder keeps the sign of the dividend, so -1 % 3 is -1, and
        /// adding the head count turns it into 2, the last head. Unlike nextHeadExecute, SetHead is
        /// called on the calling thread.
        /// </summary>
        private void prevHeadExecute()
        {
            int n = MainModel.Sonar.Head.HeadID;
            do
            {
                --n;
                n %= MainModel.Sonar.AvailableHeads.Count;
                if (n < 0)
                    n += MainModel.Sonar.AvailableHeads.Count;
            } while (MainModel.Sonar.Sonar.GetHead(n).PingCount == 0);
            MainModel.Sonar.SetHead(n);
        }

        private bool prevHeadCanExecute()
        {
            if (IsInDesignMode) return true;
            if (MainModel.Sonar.AvailableHeads == null) return false;
            return IsSonarConnected && IsMultipleHead;
        }

        private void startNavExecute()
        {
            Model.startNav();
        }

        /// <summary>
        /// Starting requires navigation to be stopped, a GPS manager to exist, and that manager to
        /// have at least one worker.
        /// </summary>
        private bool startNavCanExecute()
        {
            return
                IsGpsStopped &&
                Model.GPSMgr != null &&
                Model.GPSMgr.WorkerCount > 0;
        }

        private void stopNavExecute()
        {
            Model.stopNav();
        }

        /// <summary>
        /// Stopping is disabled while an earlier stop request is still pending.
        /// </summary>
        private bool stopNavCanExecute()
        {
            return IsGpsRunning && !Model.StopNavPending;
        }

        /// <summary>
        /// Does nothing if a loaded configuration already uses the same serial port, so each port
        /// appears at most once. Otherwise a new GPSViewModel constructed from the one being edited
        /// is added, not the edited instance itself.
        /// </summary>
        private void AddCurrentNavConfigExecute()
        {
            foreach (GPSViewModel gvm in _loadedGPSConfigs)
            {
                if (gvm.SerialPort.Port == _gpsVM.SerialPort.Port)
                {
                    return;
                }
            }
            GPSViewModel newLoadedGps = new GPSViewModel(_gpsVM);
            AddNavConfig(newLoadedGps);
        }

        /// <summary>
        /// Builds controller parameters from the serial port and the enabled NMEA sentence flags. A
        /// configuration with no sentence enabled is dropped without being listed or saved.
        /// Otherwise it is appended, the list is re-serialized into SerializedGpsConfigurations,
        /// and, when a GPS manager exists, a controller is registered under the port name.
        /// </summary>
        internal void AddNavConfig(GPSViewModel c)
        {
            NavControllerParams p = new NavControllerParams();
            c.SerialPort.stuffNavCtrlParams(ref p);

            if (c.GGA_Enabled)
            {
                p.enableString(NMEAString.GGA);
            }
            if (c.GLL_Enabled)
            {
                p.enableString(NMEAString.GLL);
            }
            if (c.RMC_Enabled)
            {
                p.enableString(NMEAString.RMC);
            }
            if (c.RMC_COG_Enabled)
            {
                p.enableString(NMEAString.RMC_COG);
            }
            if (c.HDG_Enabled)
            {
                p.enableString(NMEAString.HDG);
            }
            if (c.HDT_Enabled)
            {
                p.enableString(NMEAString.HDT);
            }
            if (c.DBS_Enabled)
            {
                p.enableString(NMEAString.DBS);
            }
            if (c.DBT_Enabled)
            {
                p.enableString(NMEAString.DBT);
            }
            if (c.ZDA_Enabled)
            {
                p.enableString(NMEAString.ZDA);
            }
            if (c.HDM_Enabled)
            {
                p.enableString(NMEAString.HDM);
            }
            // default(NMEAString) is the value with no flags set, which means no enableString call
            // was made above.
            if (p.EnabledStrings == default(NMEAString))
            {
                return;
            }
            _loadedGPSConfigs.Add(c);
            SerializedGpsConfigurations = SerializeToString(_loadedGPSConfigs);

            if (Model.GPSMgr != null)
            {
                Model.GPSMgr.addController(p, c.SerialPort.Port);
            }
        }

        /// <summary>
        /// Collects each exported, non-interface type in this assembly that implements
        /// IXmlSerializable and passes them to XmlSerializer as extra types. The reflection runs
        /// again on every read.
        /// </summary>
        static System.Type[] ExtraTypes
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetExportedTypes()
                    .Where(t => !t.IsInterface)
                    .Where(t => typeof(System.Xml.Serialization.IXmlSerializable).IsAssignableFrom(t)).ToArray();
            }
        }

        /// <summary>
        /// Serializes into an in-memory string; SaveSettings stores this text as the GPS
        /// configuration setting.
        /// </summary>
        static String SerializeToString<T>(T instance)
        {
            System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(T), ExtraTypes);
            using (var stream = new StringWriter())
            {
                ser.Serialize(stream, instance);
                return stream.GetStringBuilder().ToString();
            }
        }
        /// <summary>
        /// Null or whitespace text yields an empty list, so an empty settings value loads as no
        /// configurations; malformed XML makes Deserialize throw.
        /// </summary>
        internal static List<GPSViewModel> DeserializeGpsViewModels(String s)
        {
            if (String.IsNullOrWhiteSpace(s)) return new List<GPSViewModel>();
            System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(List<GPSViewModel>), ExtraTypes);
            using (var stream = new StringReader(s))
                return (List<GPSViewModel>)ser.Deserialize(stream);
        }

        /// <summary>
        /// Adding requires a serial port to be chosen on the GPS configuration being edited.
        /// </summary>
        private bool AddCurrentNavConfigCanExecute()
        {
            if (IsInDesignMode) return true;
            return !string.IsNullOrEmpty(_gpsVM.SerialPort.Port);
        }

        /// <summary>
        /// An index outside the list does nothing. The controller is removed from the GPS manager
        /// by port before the entry leaves the list, and then the list is re-serialized.
        /// </summary>
        private void RemoveCurrentNavConfigExecute()
        {
            if (_selectedGPSConfig < 0 || _selectedGPSConfig >= _loadedGPSConfigs.Count)
            {
                return;
            }
            GPSViewModel c = _loadedGPSConfigs[_selectedGPSConfig];
            if (Model.GPSMgr != null)
            {
                Model.GPSMgr.removeController(c.SerialPort.Port);
            }
            _loadedGPSConfigs.RemoveAt(_selectedGPSConfig);

            SerializedGpsConfigurations = SerializeToString(_loadedGPSConfigs);
        }

        private bool RemoveCurrentNavConfigCanExecute()
        {
            return true;
        }

        #endregion Commands

        #region Methods

        /// <summary>
        /// Clears the sonar button, refreshes the connection-dependent properties, and points the
        /// network settings view model at the sonar's own settings for a network sonar or at the
        /// shared defaults otherwise. A network sonar starts pan-tilt discovery unless a pan-tilt
        /// is already connected or the pan-tilt view model reports an error, while opening a file
        /// drops a connected pan-tilt. SonarConnected subscribers are notified last.
        /// </summary>
        private void OnSonarConnected(object sender, EventArgs e)
        {
            IsSonarButtonChecked = false;

            RaisePropertyChanged(() => Sonar);
            RaisePropertyChanged(() => IsShowingTracker);
            RaisePropertyChanged(() => IsNetworkSonarConnected);
            RaisePropertyChanged(() => IsFileSonarConnected);
            RaisePropertyChanged(() => IsSonarConnected);
            RaisePropertyChanged(() => InputSonarFileName);
            RaisePropertyChanged(() => IsMultipleHead);
            if (Sonar.IsNetSonar)
                SonarNetworkSettings.Model = Sonar.NetworkSettings;
            else
                SonarNetworkSettings.Model = NetworkSettingsModel.NetworkSettings;


            if (IsNetworkSonarConnected && !IsPanTiltConnected)
            {
                if (PT != null && !PT.Error)
                {
                    PT.BeginPanTiltDiscovery();
                }
            }
            else if (IsFileSonarConnected && IsPanTiltConnected)
            {
                PT.Disconnect();
            }
            if (SonarConnected != null)
            {
                SonarConnected(sender, e);
            }
        }

        /// <summary>
        /// Clears the address so the title falls back, and returns network settings to the shared
        /// defaults. A disconnect caused by switching heads keeps the pan-tilt connected.
        /// </summary>
        private void OnSonarDisconnected(object sender, StopEventArgs e)
        {
            CurrentNetSonarAddress = null;
            SonarNetworkSettings.Model = NetworkSettingsModel.NetworkSettings;
            RaisePropertyChanged(() => Sonar);
            RaisePropertyChanged(() => IsNetworkSonarConnected);
            RaisePropertyChanged(() => IsFileSonarConnected);
            if (!e.IsSwitchingHeads && IsPanTiltConnected)
            {
                PT.Disconnect();
            }
        }

        /// <summary>
        /// Replaces the discovered-sonar list on every update and ends the search state.
        /// </summary>
        private void OnSonarInfoUpdated(object sender, RoutedEventArgs e)
        {
            var sonarInfo = Model.SonarInfo;
            AllAvailableNetSonar = new AllAvailableNetSonarViewModel();
            AllAvailableNetSonar.UpdateFrom(sonarInfo);
            IsSearchingForNet = false;
            // Exactly one sonar with one head is opened at once without asking the user. That path
            // raises the list and the search flag, and returns before the other notifications.
            if (sonarInfo.Count == 1 && sonarInfo[0].Heads.Length == 1 && OpenNetCanExecute())
            {
                RaisePropertyChanged(() => AllAvailableNetSonar);
                RaisePropertyChanged(() => IsSearchingForNet);
                OpenNetExecute();
                return;
            }
            RaisePropertyChanged(() => AllAvailableNetSonar);
            RaisePropertyChanged(() => IsSearchingForNet);
            RaisePropertyChanged(() => IsMultipleHead);


            // When a fixed address was tried and no sonar answered, it falls back to a full
            // discovery.
            if (ConnectButtonUsesFixedIpAddress && sonarInfo.Count == 0)
            {
                DiscoverNetExecute();
            }
        }

        /// <summary>
        /// Both values are loaded from settings but are not written back by SaveSettings.
        /// </summary>
        private bool ConnectButtonUsesFixedIpAddress { get; set; }
        private string ConnectButtonFixedIpAddress { get; set; }

        AllAvailableNetSonarViewModel _allAvailableNetSonarViewModel = new AllAvailableNetSonarViewModel();
        /// <summary>
        /// The setter raises nothing; OnSonarInfoUpdated raises AllAvailableNetSonar itself after
        /// it fills the new list.
        /// </summary>
        public AllAvailableNetSonarViewModel AllAvailableNetSonar
        {
            get
            {
                return _allAvailableNetSonarViewModel;
            }
            set
            {
                _allAvailableNetSonarViewModel = value;
            }
        }

        /// <summary>
        /// A change in GPS manager status refreshes both running flags.
        /// </summary>
        private void OnNavStatusChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => IsGpsRunning);
            RaisePropertyChanged(() => IsGpsStopped);
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Holds the window values captured before entering fullscreen, which IsFullscreen restores
        /// when it is set to false.
        /// </summary>
        class NonFullscreenWindowSettings
        {
            public WindowState WindowState;
            public bool Topmost;
            public WindowStyle WindowStyle;
        }
        NonFullscreenWindowSettings _nonfullscreenSettings;

        /// <summary>
        /// Disposes the model, then the network interface, the wedge view model and the sonar view
        /// model, and sets the last three fields to null.
        /// </summary>
        public void Dispose()
        {
            _model.Dispose();
            if (_networkInterface != null)
            {
                _networkInterface.Dispose();
                _networkInterface = null;
            }
            if (_wedgeVM != null)
            {
                _wedgeVM.Dispose();
                _wedgeVM = null;
            }

            if (_sonarVM != null)
            {
                _sonarVM.Dispose();
                _sonarVM = null;
            }
        }

        #endregion
    }
}
