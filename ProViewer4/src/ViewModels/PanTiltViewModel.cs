/*
 * Wraps a PanTiltManager as a WPF view model, turning its state into bindable properties and its
 * actions into commands. The constructor subscribes to the manager's events. Those handlers
 * refresh the cached pan and tilt angles, the error flag and the connection-dependent bindings.
 * Discovery runs on a background task that tries each serial port in turn, trying the last known
 * port first. A continuous scan swings pan between the two ends of ScanProfile, each DoneMoving
 * event starting the next leg until EndScan unsubscribes. SaveSettings and LoadSettings carry the
 * last found port and the inversion flag to and from the application settings.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalveTia.FENBETO;
using GalveTia.Unit;
using GalveTia.Unit.Attributes;
using GalveTia.Wpf.Commands;
using GalveTia.Wpf.Helpers;
using ProViewer4.Properties;
using Ports = System.IO.Ports;




namespace ProViewer4.ViewModels
{
    [UnitContainer]
    public class PanTiltViewModel : ObservableObject
    {
        /// <summary>
        /// Holds the device state; most properties below read through to it rather than keeping
        /// copies.
        /// </summary>
        private readonly PanTiltManager _mgr;
        bool _err;
        int _panHome, _tiltHome;
        /// <summary>
        /// True only while discovery is running; IsConnectButtonAvailable reads it directly.
        /// </summary>
        bool _IsConnecting;

        /// <summary>
        /// PanTiltLastKnownComPort is set only by a successful discovery or by LoadSettings, so
        /// before either it saves whatever the property holds.
        /// </summary>
        public void SaveSettings()
        {
            Settings.Default.PanTiltLastKnownComPort = PanTiltLastKnownComPort;
            Settings.Default.PanTiltIsInverted = IsInverted;
            Settings.Default.Save();
        }

        /// <summary>
        /// The constructor already applies the saved inversion to the manager; this also restores
        /// the last port and raises IsInverted.
        /// </summary>
        public void LoadSettings()
        {
            PanTiltLastKnownComPort = Settings.Default.PanTiltLastKnownComPort;
            IsInverted = Settings.Default.PanTiltIsInverted;
        }

        public PanTiltViewModel(PanTiltManager manager)
        {
            _mgr = manager;

            //  Register for events here...
            _mgr.ErrorOccurred += ErrorHandler;
            _mgr.PanOrTiltAngleChanged += PanOrTiltAngleChangedHandler;
            _mgr.Connected += ConnectedHandler;
            _mgr.Disconnected += DisconnectHandler;
            _mgr.Stalled += StallHandler;
            _mgr.DoneMoving += StoppedHandler;
            // Inversion is applied from settings here, before any connection is attempted.
            _mgr.IsInverted = Settings.Default.PanTiltIsInverted;
            PanHome = 0;
            TiltHome = 0;

            ScanProfile = new PanTiltScan();


            // Enables the DetectPanTilts command from the start.
            DetectPanTiltsCanExecute = true;
        }


        public string Port
        {
            get { return _mgr.Port; }
            
        }

        public bool IsConnected
        {
            get { return _mgr.IsConnected; }
        }

        public bool IsConnecting 
        {
            get { return _IsConnecting; }
            // IsConnectButtonAvailable depends on this field, so its change is raised too.
            set
            {
                _IsConnecting = value;
                RaisePropertyChanged(() => IsConnecting);
                RaisePropertyChanged(() => IsConnectButtonAvailable);
            }
        }

        /// <summary>
        /// Changes in the manager's connection state reach bindings through
        /// RaiseAllPropertiesChanged in the Connected and Disconnected handlers.
        /// </summary>
        public bool IsConnectButtonAvailable
        {
            get { return !_IsConnecting && !_mgr.IsConnected; }
        }

        public string PanTiltLastKnownComPort { get; private set; }

        public bool IsInverted
        {
            get { return _mgr.IsInverted; }
            set
            {
                _mgr.IsInverted = value;
                RaisePropertyChanged(() => IsInverted);
            }
        }

        public int CommDelayMs
        {
            get { return _mgr.CommDelayMs; }
        }

        public bool IsScanning { get; private set; }

        public float ClosedLoopSpeed
        {
            get { return _mgr.ClosedLoopSpeed; }
            set { _mgr.ClosedLoopSpeed = value; }
        }

        float _interactiveSpeed = 10f;

        public float InteractiveSpeed 
        {
            get { return _interactiveSpeed; }
            set
            {
                // Inclusive range: 0.5 and 20 are accepted, 0.49 or 20.1 throw. The movement
                // commands read this value each time they run.
                if ((value < 0.5f) || (value > 20f))
                {
                    throw new ArgumentOutOfRangeException("InteractiveSpeed");
                }
                _interactiveSpeed = value;
            }
        }

        [UnitFactory("Angle")]
        public Unit TiltAngle
        {
            get
            {
                // Built from the cached value, which the Connected and angle-changed handlers
                // replace.
                return this.assignFloatPropertyUnit(_cachedTiltAngle, () => TiltAngle);
            }
        }

        [UnitFactory("Angle")]
        public Unit PanAngle
        {
            get
            {
                return this.assignFloatPropertyUnit(_cachedPanAngle, () => PanAngle);
            }
        }

        /// <summary>
        /// Replaced wholesale with the event's values, never updated in place.
        /// </summary>
        Checked<float> _cachedTiltAngle = new Checked<float>();
        Checked<float> _cachedPanAngle = new Checked<float>();

        /// <summary>
        /// Set by the error and stall handlers; only clearErrors resets it.
        /// </summary>
        public bool Error
        {
            get { return _err; }
            private set
            {
                _err = value;
                base.RaisePropertyChanged(() => Error);
            }
        }

        /// <summary>
        /// Target for GoHomeCommand; it starts at 0 from the constructor.
        /// </summary>
        public int PanHome
        {
            get { return _panHome; }
            set
            {
                _panHome = value;
                base.RaisePropertyChanged(() => PanHome);
            }
        }

        public int TiltHome
        {
            get { return _tiltHome; }
            set
            {
                _tiltHome = value;
                base.RaisePropertyChanged(() => TiltHome);
            }
        }

        public PanTiltScan ScanProfile { get; private set; }

        public void clearErrors()
        {
            Error = false;
        }


        /// <summary>
        /// Only a false result is handled here; on success the discovery task has already cleared
        /// IsConnecting.
        /// </summary>
        private void FindFirstPanTilt()
        {
            Task<bool> open = BeginPanTiltDiscovery();
            open.ContinueWith(found =>
            {
                if (!found.Result)
                {
                    IsConnecting = false;
                    App.The.Interlocution.NotifyUserOfError(
                        "No pan and tilt detected. Is something else using the serial port?");
                }
            });
        }


        /// <summary>
        /// The returned task yields true once a port opens. Other code must not call SaveSettings
        /// until it completes, since that is when the found port is recorded.
        /// </summary>
        public Task<bool> BeginPanTiltDiscovery()
        {
            // Disables the detect command first so a second discovery cannot start while this one
            // runs.
            DetectPanTiltsCanExecute = false;
            RaisePropertyChanged(() => DetectPanTiltsCanExecute);

            IsConnecting = true;
            var factory = new TaskFactory();
            var open = factory.StartNew(() =>
            {
                if (_mgr.IsConnected)
                {
                    _mgr.Close();
                }
                // Ports are sorted, then the last known one is moved to the front. For example,
                // COM1, COM3, COM5 with COM5 last known are tried as COM5, COM1, COM3. A saved
                // port that is absent leaves the sorted order unchanged.
                List<string> portNames = new List<string>(Ports.SerialPort.GetPortNames());
                portNames.Sort();
                string lastKnownPort = Settings.Default.PanTiltLastKnownComPort;
                if (portNames.Contains(lastKnownPort))
                {
                    portNames.Remove(lastKnownPort);
                    portNames.Insert(0, lastKnownPort);
                }
                foreach (string pn in portNames)
                {
                    // Property changes here are raised from the background task, not the UI
                    // thread.
                    _mgr.Port = pn;
                    RaisePropertyChanged(() => Port);

                    App.The.ProViewerTrace.TraceInfo(("Trying to find PanTilt on port " + pn));

                    if (!_mgr.TryOpen())
                    {
                        // Closed before moving on so the next port starts from a closed manager.
                        _mgr.Close();
                        continue;
                    }
                    IsConnecting = false;
                    // SaveSettings writes the port found to the settings and to disk.
                    PanTiltLastKnownComPort = pn;
                    // On the first port that opens, motion is stopped and a fixed closed-loop
                    // speed of 10 is set before reporting success.
                    _mgr.Stop();
                    _mgr.ClosedLoopSpeed = 10f;
                    return true;
                }
                return false;
            });
            // Runs whatever the outcome: a fault is rethrown on the UI thread, and detection is
            // enabled again.
            open.ContinueWith(previous =>
            {
                if (previous.Exception != null)
                {
                    Action rethrow = () =>
                    {
                        throw previous.Exception;
                    };
                    rethrow.ScheduleOnUiThread();
                }
                DetectPanTiltsCanExecute = true;
                // Raising DetectPanTilts makes bindings fetch a new command whose can-execute
                // reads the restored flag.
                RaisePropertyChanged(() => DetectPanTilts);
            });
            return open;
        }

        private void GoHomeExecute()
        {
            // Tilt is commanded before pan, each to its absolute home value.
            _mgr.MoveTiltAbsolute(TiltHome);
            _mgr.MovePanAbsolute(PanHome);
        }

        private bool GoHomeCanExecute()
        {
            return _mgr.IsConnected && _mgr.SupportsClosedLoopControl;
        }


        public bool SupportsScanning
        {
            get { return _mgr.SupportsClosedLoopControl; }
        }

        public void Disconnect()
        {
            // CloseAsync returns without waiting; WaitForClosed blocks on the manager until its
            // closing is done.
            if (IsConnected)
                _mgr.CloseAsync();
        }

        public void WaitForClosed()
        {
            _mgr.WaitForClosingDone(-1);
        }

        public void StartContinuousScan()
        {
            IsScanning = true;
            // Subscribed before the first move, so that move's DoneMoving starts the next leg.
            _mgr.DoneMoving += ScanPointReached;
            _mgr.ClosedLoopPanSpeed = (float)ScanProfile.Speed;

            double currentPanAngle = _mgr.PanAngle;
            double startToCurrent = Math.Abs(ScanProfile.PanStartPosition - currentPanAngle);
            double stopToCurrent = Math.Abs(ScanProfile.PanStopPosition - currentPanAngle);
            // The first leg heads to the farther end. For example, with start 0, stop 90 and
            // current 80, the distances are 80 and 10, so the flag is set false and the toggle in
            // MoveToNextScanPoint sends the mount to 0; nearer the start it is set true.
            ScanProfile.MovingToStartPosition = !(startToCurrent > stopToCurrent);

            MoveToNextScanPoint();
            RaisePropertyChanged(() => IsScanning);
        }

        public bool StartContinuousScanCanExecute()
        {
            // The IsScanning check keeps a second start from adding ScanPointReached twice.
            return _mgr.IsConnected && _mgr.SupportsClosedLoopControl && !IsScanning;
        }

        private void MoveToNextScanPoint()
        {
            // The flag is flipped before the endpoint is chosen, so each call heads to the end
            // opposite the previous target.
            ScanProfile.MovingToStartPosition = !ScanProfile.MovingToStartPosition;
            double nextPanAngle = ScanProfile.MovingToStartPosition ? ScanProfile.PanStartPosition : ScanProfile.PanStopPosition;
            App.The.ProViewerTrace.TraceInfo("Moving to Pan Angle " + nextPanAngle.ToString("F1"));
            _mgr.MovePanAbsolute((float)nextPanAngle);
        }

        #region Bound properties

        public bool DetectPanTiltsCanExecute
        {
            get; private set;
        }

        #endregion


        #region Exposed commands

        /// <summary>
        /// Each command getter builds a new RelayCommand; those gated on connection use the
        /// manager's GetIsConnected.
        /// </summary>
        public ICommand Close
        {
            get
            {
                return new RelayCommand(Disconnect, _mgr.GetIsConnected);
            }
        }


        public ICommand EmergencyStop
        {
            get
            {
                // Like StopCommand, it also ends a scan.
                return new RelayCommand(() => { EndScan(); _mgr.EmergencyStop(); }, _mgr.GetIsConnected);
            }
        }

        public ICommand StopCommand
        {
            get
            {
                return new RelayCommand(
                    () => { EndScan(); _mgr.Stop();},
                    _mgr.GetIsConnected);
            }
        }

        public ICommand StopPan
        {
            get
            {
                return new RelayCommand(_mgr.StopPan, _mgr.GetIsConnected);
            }
        }

        public ICommand StopTilt
        {
            get
            {
                return new RelayCommand(_mgr.StopTilt, _mgr.GetIsConnected);
            }
        }

        public ICommand PanCW
        {
            get
            {
                return new RelayCommand(() => { _mgr.MovePanCW(InteractiveSpeed); }, _mgr.GetIsConnected);
            }
        }

        public ICommand PanCCW
        {
            get
            {
                return new RelayCommand(() => { _mgr.MovePanCCW(InteractiveSpeed); }, _mgr.GetIsConnected);
            }
        }

        public ICommand TiltUp
        {
            get
            {
                return new RelayCommand(() => { _mgr.TiltUp(InteractiveSpeed); }, _mgr.GetIsConnected);
            }
        }

        public ICommand TiltDown
        {
            get
            {
                return new RelayCommand(() => { _mgr.TiltDown(InteractiveSpeed); }, _mgr.GetIsConnected);
            }
        }

        public ICommand ClearError
        {
            get
            {
                return new RelayCommand(clearErrors);
            }
        }

        public ICommand DetectPanTilts
        {
            get
            {
                return new RelayCommand(FindFirstPanTilt, () => DetectPanTiltsCanExecute);
            }
        }


        public ICommand StartScanCommand
        {
            get
            {
                return new RelayCommand(StartContinuousScan, StartContinuousScanCanExecute);
            }
        }

        public ICommand GoHomeCommand
        {
            get
            {
                return new RelayCommand(GoHomeExecute, GoHomeCanExecute);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The user notification is queued on the UI thread, while Error is set at once on the
        /// calling thread.
        /// </summary>
        private void ErrorHandler(object sender, ExceptionEventArgs e)
        {
            Action act = () =>
                {
                    App.The.Interlocution.NotifyUserOfError(e.Error);
                };
            act.ScheduleOnUiThread();
            Error = true;
        }

        /// <summary>
        /// Refreshes every binding that reads through to the manager, used when the connection
        /// opens or closes.
        /// </summary>
        private void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(() => IsConnected);
            RaisePropertyChanged(() => IsConnectButtonAvailable);
            RaisePropertyChanged(() => SupportsScanning);
            RaisePropertyChanged(() => CommDelayMs);
            RaisePropertyChanged(() => InteractiveSpeed);
            RaisePropertyChanged(() => ClosedLoopSpeed);
            RaisePropertyChanged(() => PanAngle);
            RaisePropertyChanged(() => TiltAngle);
            RaisePropertyChanged(() => Error);
        }

        private void ConnectedHandler(object sender, PanTiltEventArgs e)
        {
            // The cache is refreshed before the notifications so the angle getters return the new
            // values.
            _cachedPanAngle = e.PanAngle;
            _cachedTiltAngle = e.TiltAngle;
            RaiseAllPropertiesChanged();
        }

        private void DisconnectHandler(object sender, PanTiltEventArgs e)
        {
            RaiseAllPropertiesChanged();
        }

        private void StoppedHandler(object sender, PanTiltEventArgs e)
        {
        }

        private void PanOrTiltAngleChangedHandler(object sender, PanTiltEventArgs e)
        {
            _cachedPanAngle = e.PanAngle;
            _cachedTiltAngle = e.TiltAngle;
            base.RaisePropertyChanged(() => PanAngle);
            base.RaisePropertyChanged(() => TiltAngle);

        }

        private void StallHandler(object sender, PanTiltEventArgs e)
        {
            // The motors are halted, and a scan ended, before the user is told of the stall.
            EmergencyStop.Execute(null);
            Error = true;
            App.The.Interlocution.NotifyUserOfError("Pan/Tilt stall detected");
        }

        private void EndScan()
        {
            IsScanning = false;
            RaisePropertyChanged(() => IsScanning);
            // Without this, the next DoneMoving would start another scan leg after a stop.
            _mgr.DoneMoving -= ScanPointReached;
        }

        /// <summary>
        /// During a scan, each completed move starts the next leg, so pan keeps alternating between
        /// start and stop.
        /// </summary>
        private void ScanPointReached(object sender, PanTiltEventArgs e)
        {
            MoveToNextScanPoint();
        }

        #endregion

    }
}
