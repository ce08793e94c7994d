/*
 * Presents one sonar head's ping image to a WPF view. It subscribes to the SonarModel's ping,
 * image, range, navigation, timing and connection events and to the SonarViewModel's property
 * changes, copies what they carry into bindable properties, and raises change notifications for
 * them. Settings that alter the picture (color map, intensity, threshold, gamma, ranges, display
 * size) are written to the model, the color mapper or the parent view model, and then schedule a
 * debounced redraw through a one-shot timer. Mouse events drive either a range/bearing cursor with
 * a click-to-click distance measurement, or pan and zoom through a shared scale matrix. The owner
 * calls InitInstance after construction so that settings, overlays, measurement content and zoom
 * state exist, ExitInstance to persist settings, and Dispose to drop the event subscriptions and
 * the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.ComponentModel;
using GalveTia.Wpf.Helpers;
using GalveTia.Wpf.Commands;
using GalveTia.Sonar.Interfaces;
using GalveTia.Sonar.Helpers;
using GalveTia.Sonar.Model;
using GalveTia.Sonar.Properties;
using GalveTia.Unit;
using GalveTia.Unit.Attributes;
namespace GalveTia.Sonar.ViewModel
{
    using Unit = GalveTia.Unit.Unit;

    /// <summary>
    /// From construction until Dispose, an instance holds event subscriptions on the model and on
    /// the parent view model. An instance dropped without Dispose therefore stays reachable through
    /// those events and keeps reacting to them.
    /// </summary>
    [UnitContainer]
    public class WedgeViewModel : ObservableObject, IPingImageViewModel, IDisposable
    {
        /// <summary>
        /// Parent view model. The range, sound speed, threshold and name properties here read and
        /// write through it, and its PropertyChanged events are forwarded by
        /// OnViewModelPropertyChanged.
        /// </summary>
        protected SonarViewModel _SonarViewModel;

        protected SonarModel _Model;
        /// <summary>
        /// Replaced whenever the model reports a sonar change. Intensity, Threshold and Gamma read
        /// their values straight from whichever mapper is current, so they follow the swap.
        /// </summary>
        protected IColorMapper _ColorMapper;
        /// <summary>
        /// Last navigation record. It stays null until the first NavDataReceived event, and until
        /// then the navigation properties return empty values.
        /// </summary>
        protected INavData _NavData;
        /// <summary>
        /// One-shot redraw timer. RefreshImageExecute rearms it, and OnRefreshImageChanged runs
        /// when it fires.
        /// </summary>
        private Timer _RefreshImageTimer;
        /// <summary>
        /// Debounce delay in milliseconds, passed to Timer.Change as the due time.
        /// </summary>
        private int _RefreshImageDelay = 100;
        /// <summary>
        /// Set when a pending redraw must ask the model for a new ping instead of redrawing the
        /// data it already has.
        /// </summary>
        private bool _ForceNewPing;

        /// <summary>
        /// Ping rate computed in OnTimingComputed from two successive PingSync times. It is 0 when
        /// the two times are equal.
        /// </summary>
        protected double _PingRate;
        protected TimeSpan _ElapsedConnectionTime;
        /// <summary>
        /// Guards the subscribe block in the constructor and the matching unsubscribe block in
        /// Dispose.
        /// </summary>
        private object _LockObject;

        public WedgeViewModel(SonarViewModel ViewModel, SonarModel Model, IColorMapper ColorMapper)
        {
            _LockObject = new object();
            lock (_LockObject)
            {
                _SonarViewModel = ViewModel;
                _ColorMapper = ColorMapper;
                _Model = Model;
                // Dispose removes every handler subscribed below. When an event is added here, add
                // its removal there as well.
                Model.SonarChanged += Model_SonarChanged;
                Model.SonarConnected += Model_SonarConnected;
                Model.SonarDisconnected += Model_SonarDisconnected;
                ViewModel.PropertyChanged += SonarViewModel_PropertyChanged;
                Model.PropertyChanged += Model_PropertyChanged;
                Model.PingSync += Model_TimingReceived;
                Model.NavDataReceived += Model_NavDataReceived;
                Model.ImageDataReceived += Model_ImageDataReceived;
                Model.RangeDataReceived += Model_RangeDataReceived;
                Model.PingReceived += Model_PingReceived;
            }
            // Created with only a callback, so it does not fire until RefreshImageExecute calls
            // Change. The timer object itself is passed as the unused state argument.
            _RefreshImageTimer = new Timer(OnRefreshImageChanged);
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread rather than the UI thread. The flag is
        /// cleared before the redraw, so one forced redraw uses up every force request made since
        /// the previous one, and a request made during the redraw waits for the next.
        /// </summary>
        private void OnRefreshImageChanged(object dummy)
        {
            bool forceNewPing = _ForceNewPing;
            _ForceNewPing = false;
            _Model.RedrawImage(forceNewPing);
        }
        
        /// <summary>
        /// The order of these calls matters. LoadSettings reads the slider bounds before the
        /// setters that use them. SettingsInit then copies the loaded intensity, threshold and
        /// gamma as the manual values. Setters run during LoadSettings call RefreshImageExecute,
        /// which relies on the timer built in the constructor.
        /// </summary>
        public virtual void InitInstance()
        {
            LoadSettings();
            SettingsInit();
            ContentInit();
            MeasureInit();
            ZoomInit();
            RefreshImage = new RelayCommand(() => RefreshImageExecute());
            ToggleRangeLabels = new RelayCommand(() => ShowRangeLabels = !ShowRangeLabels);
            ToggleRangeGrid = new RelayCommand(() => ShowRangeGrid = !ShowRangeGrid);
        }

        /// <summary>
        /// Persists the user-facing settings. It does not unsubscribe from events; Dispose does
        /// that.
        /// </summary>
        public virtual void ExitInstance()
        {
            SaveSettings();
        }

        #region Event Handlers
        /// <summary>
        /// The private handlers in this region only drop null event arguments. They unpack the rest
        /// into the protected virtual On... methods, which a derived class can override.
        /// </summary>
        private void Model_PingReceived(object sender, PingEventArgs e)
        {
            if (e == null)
                return;
            OnPingReceived(e.Ping);
        }

        private void Model_RangeDataReceived(object sender, RangeEventArgs e)
        {
            if (e == null)
                return;
            OnRangeDataComputed(e.RangeData, e.NavData, e.ExtraData);
        }

        private void Model_ImageDataReceived(object sender, ImageEventArgs e)
        {
            if (e == null)
                return;
            // Images not flagged for display are ignored, so Image and its rotation point change
            // only for displayable frames.
            if (e.UseForDisplay)
            {
                OnImageComputed(e.Image, e.External);
            }
        }
       
        private void Model_NavDataReceived(object sender, NavDataEventArgs e)
        {
            if (e == null)
                return;
            OnNavDataComputed(e.Data);
        }

        private void Model_TimingReceived(object sender, PingSyncEventArgs e)
        {
            if (e == null)
                return;
            OnTimingComputed(e.PreviousTime, e.CurrentTime, e.LocalElapsedTime);
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null)
                return;
            OnModelPropertyChanged(e.PropertyName);
        }

        private void SonarViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null)
                return;
            OnViewModelPropertyChanged(e.PropertyName);
        }

        void Model_SonarChanged(object sender, SonarEventArgs e)
        {
            if (e == null)
                return;
            OnSonarChanged(e.ColorMapper, e.Sonar);
        }
        void Model_SonarDisconnected(object sender, EventArgs e)
        {
            OnSonarDisconnected();
        }

        void Model_SonarConnected(object sender, EventArgs e)
        {
            OnSonarConnected();
        }
        #endregion

        #region framework event handlers

        /// <summary>
        /// Stores the latest range result for binding. The navigation and extra data are not used
        /// here and are left for overrides.
        /// </summary>
        protected virtual void OnRangeDataComputed(IRangeData RangeData, INavData NavData, Object ExtraData)
        {
            this.RangeData = RangeData;
            RaisePropertyChanged(() => this.RangeData);
        }

        protected virtual void OnImageComputed(IImage Image, bool NotFromSonarController)
        {
            this.Image = Image;
            // The image origin is given as fractions of the image size. For example, OriginCol 320
            // of width 640 and OriginRow 480 of height 480 give the point (0.5, 1.0).
            PingImageRotationPoint = new Point((double)Image.OriginCol / Image.Width, (double)Image.OriginRow / Image.Height);
            RaisePropertyChanged(() => PingImageRotationPoint);
            RaisePropertyChanged(() => this.Image);
        }

        /// <summary>
        /// All seven properties read the single _NavData record, so a new record refreshes them as
        /// a group.
        /// </summary>
        protected virtual void NavDataChanged()
        {
            RaisePropertyChanged(() => Altitude);
            RaisePropertyChanged(() => Depth);
            RaisePropertyChanged(() => Heading);
            RaisePropertyChanged(() => Latitude);
            RaisePropertyChanged(() => Longitude);
            RaisePropertyChanged(() => PitchAngle);
            RaisePropertyChanged(() => RollAngle);
        }

        protected virtual void OnNavDataComputed(INavData NavData)
        {
            _NavData = NavData;
            NavDataChanged();
        }

        /// <summary>
        /// The rate is the reciprocal of the gap between the two sync times. For example, previous
        /// 10.0 and current 10.25 give 1 / 0.25 = 4. The local elapsed time is kept for
        /// ElapsedConnectionTime.
        /// </summary>
        protected virtual void OnTimingComputed(double previous, double current, TimeSpan localElapsedTime)
        {
            _ElapsedConnectionTime = localElapsedTime;
            // Equal times would mean dividing by zero, so the rate falls back to 0 instead.
            if (current != previous)
            {
                _PingRate = 1 / (current - previous);
            }
            else
            {
                _PingRate = 0;
            }
            RaisePropertyChanged(() => PingRate);
            RaisePropertyChanged(() => ElapsedConnectionTime);
        }
        
        /// <summary>
        /// A null ping keeps the previous number and time stamp but still raises their
        /// notifications. BitmapScalingMode is re-raised on every ping because the
        /// IsImageSmoothFiltered setter raises nothing, so a changed filter shows at the next ping.
        /// </summary>
        protected virtual void OnPingReceived(IPing ping)
        {
            if (ping != null)
            {
                PingNumber = ping.PingNumber;
                _TimeStamp = ping.TimeStamp;
            }
            RaisePropertyChanged(() => PingNumber);
            RaisePropertyChanged(() => TimeStamp);
            RaisePropertyChanged(() => BitmapScalingMode);
        }
        
        /// <summary>
        /// Re-raises a model property name under the same name on this class, whose matching
        /// properties read through to the model. Names not listed are ignored.
        /// </summary>
        protected virtual void OnModelPropertyChanged(string PropertyName)
        {
            switch (PropertyName)
            {
                case "ShowDetectionLine":
                case "PingImageRotation":
                case "IsSonarConnected":
                case "AvailableHeads":
                case "IsPlaybackOneTime":
                    RaisePropertyChanged(PropertyName);
                    break;
                // Switching between XY and polar display changes what RangeWidth returns, so the
                // model's XY image size is recomputed as well.
                case "UseXyForDisplay":
                    RaisePropertyChanged(PropertyName);
                    _Model.SetXYImageSize((int)RangeWidth, (int)_RangeHeight);
                    break;
                default:
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Forwards parent view model changes under the same names. The setters here for
        /// StartRange, StopRange, SoundSpeed and RangeDataThreshold raise nothing themselves, so
        /// bindings learn of those changes only when the parent reports them and this method
        /// forwards them.
        /// </summary>
        protected virtual void OnViewModelPropertyChanged(string PropertyName)
        {
            switch (PropertyName)
            {
                case "MinimumRange":
                case "MaximumRange":
                case "SoundSpeed":
                case "RangeDataThreshold":
                case "StartRange":
                case "StopRange":
                case "HeadName":
                case "SonarName":
                case "SerialNumber":
                    RaisePropertyChanged(PropertyName);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The new mapper has not yet loaded the chosen color map. ReinitColormap loads it,
        /// reapplies the auto mode and schedules a redraw.
        /// </summary>
        protected virtual void OnSonarChanged(IColorMapper ColorMapper, ISonar Sonar)
        {
            _ColorMapper = ColorMapper;
            ReinitColormap();
        }
        /// <summary>
        /// UsePpsTimestamps reads the connected sonar's clock setting, so it is refreshed on each
        /// new connection.
        /// </summary>
        protected virtual void OnSonarConnected()
        {
            RaisePropertyChanged(() => UsePpsTimestamps);
        }
        protected virtual void OnSonarDisconnected()
        {
            
        }


        
        #region Image UI props
        /// <summary>
        /// Width reserved for grid labels on each side of the image. RangeWidth subtracts it in
        /// polar display.
        /// </summary>
        public double GridLabelWidth { get; set; }

        #region RangeWidth Property

        double _RangeWidth;
        /// <summary>
        /// In XY display the full width is used. In polar display a label margin on each side is
        /// subtracted, scaled by the square root of the scale matrix determinant. For example,
        /// width 800, label width 30 and a uniform 2x zoom (determinant 4) give 800 − 2·30·2 = 680.
        /// </summary>
        public double RangeWidth
        {
            get { return UseXyForDisplay
                    ? _RangeWidth
                    : _RangeWidth - 2*GridLabelWidth*Math.Sqrt(ScaleMatrix.Determinant); }
            set
            {
                _RangeWidth = value;
                // The getter, not the field, is passed, so the model receives the width after the
                // label margin is removed. Both sizes are truncated to whole pixels, so 680.9
                // becomes 680.
                _Model.SetXYImageSize((int)RangeWidth, (int)_RangeHeight);
                RaisePropertyChanged(() => RangeWidth);
                RaisePropertyChanged(() => WedgeFontSize);
                // When the view resizes continuously, the debounce timer merges these calls into
                // one redraw.
                RefreshImageExecute();
            }
        }
        
        #endregion

        #region RangeHeight Property

        double _RangeHeight;
        public double RangeHeight
        {
            get { return _RangeHeight; }
            set
            {
                _RangeHeight = value;
                // Follows the same path as RangeWidth: resize the model's XY image, refresh the
                // font size, then schedule a redraw.
                _Model.SetXYImageSize((int)RangeWidth, (int)_RangeHeight);
                RaisePropertyChanged(() => RangeHeight);
                RaisePropertyChanged(() => WedgeFontSize);
                RefreshImageExecute();
            }
        }
        
        #endregion

        #region MaximumRange
        /// <summary>
        /// Read-only pass-throughs to the parent. Their change notifications arrive through
        /// OnViewModelPropertyChanged.
        /// </summary>
        public virtual Unit MaximumRange { get { return _SonarViewModel.MaximumRange; } }
        #endregion

        #region MinimumRange
        
        public virtual Unit MinimumRange { get { return _SonarViewModel.MinimumRange; } }
        #endregion

        #region StartRange

        public Unit StartRange
        {
            get { return _SonarViewModel.StartRange; }
            set
            {
                // The parent is written first, so the resize and the new ping requested below use
                // the new range. No notification is raised here.
                _SonarViewModel.StartRange = value;
                _Model.SetXYImageSize((int)RangeWidth, (int)_RangeHeight);
                // Passing true makes the redraw ask for a new ping, because the data already on
                // screen was taken at the old range.
                RefreshImageExecute(true);
            }
        }
        
        #endregion

        #region StopRange

        public Unit StopRange
        {
            get { return _SonarViewModel.StopRange; }
            set
            {
                _SonarViewModel.StopRange = value;
                _Model.SetXYImageSize((int)RangeWidth, (int)_RangeHeight);
                RefreshImageExecute(true);
            }
        }
        #endregion

        #region PingNumber

        public int PingNumber
        {
            get;
            private set;
        }

        #endregion

        #region TimeStamp

        double _TimeStamp;
        [UnitFactory("Date/Time")]
        public Unit TimeStamp
        {
            get
            {
                return this.assignPropertyUnit((Checked<double>)_TimeStamp, () => TimeStamp);
            }
        }
        #endregion

        #region Image
        public IImage Image
        {
            get;
            protected set;
        }
        #endregion

        #region PingRate
        [UnitFactory("Frequency")]
        public Unit PingRate
        {
            get 
            {
                return this.assignPropertyUnit((Checked<double>)_PingRate, () => PingRate);
            }
        }
        #endregion

        #region ElapsedConnectionTime

        /// <summary>
        /// Formats with three decimals; for example, 1.5 seconds of connection shows as "1.500
        /// seconds". The decimal separator follows the current culture.
        /// </summary>
        public string ElapsedConnectionTime
        {
            get
            {
                double t = _ElapsedConnectionTime.TotalSeconds;
                return String.Format("{0:F3} seconds", t);
            }
        }
        #endregion

        #region Rotation

        /// <summary>
        /// Rotation applies only to the XY display. In polar display the getter reports 0, and the
        /// setter ignores the value without notifying. GetRotation and SetRotation are virtual, so
        /// a subclass can keep the angle elsewhere.
        /// </summary>
        public double Rotation
        {
            get { return UseXyForDisplay ? GetRotation() : 0; }
            set
            {
                if (UseXyForDisplay)
                {
                    SetRotation(value);
                    RaisePropertyChanged(() => Rotation);
                    // RangeSliderInverted is re-raised here even though its value is not changed.
                    RaisePropertyChanged(() => RangeSliderInverted);
                    RefreshImageExecute();
                }
            }
        }
        double _Rotation;
        protected virtual double GetRotation()
        {
            return _Rotation;
        }
        protected virtual void SetRotation(double rotation)
        {
            _Rotation = rotation;
        }
        #endregion

        #region RangeSliderInverted

        bool _RangeSliderInverted;
        public bool RangeSliderInverted
        {
            get { return _RangeSliderInverted; }
            set
            {
                _RangeSliderInverted = value;
                RaisePropertyChanged(() => RangeSliderInverted);
            }
        }
        
        #endregion

        #region MouseMove and click data
        /// <summary>
        /// Previous mouse event. Comparing button states with it turns a held button into a single
        /// press edge, which drives measurement toggling, zoom clicks and drag start.
        /// </summary>
        MouseEventInfo _oldPixelInfo;
        /// <summary>
        /// The view pushes each mouse event in through the setter. The getter returns null.
        /// </summary>
        public MouseEventInfo MouseInfo
        {
            get
            {
                return null;
            }
            set
            {
                MouseEventInfo mouseInfo = value;
                if (Image != null && mouseInfo != null)
                {
                    // Both image lookups take the row first and then the column, so Y is passed
                    // before X.
                    double range = Image.GetPixelRange((int)mouseInfo.ImageCursorPoint.Y, (int)mouseInfo.ImageCursorPoint.X);
                    double bearing = Image.GetPixelRelativeBearing((int)mouseInfo.ImageCursorPoint.Y, (int)mouseInfo.ImageCursorPoint.X);
                    // A point beyond the range limits or outside the field of view hides the
                    // cursor. The measurement or pan/zoom handling below still runs with those
                    // range and bearing values.
                    if (range > (double)MaximumRange || range < (double)MinimumRange || bearing > Image.FOVMaxAngle || bearing < Image.FOVMinAngle)
                    {
                        CursorVisible = false;
                        RaisePropertyChanged(() => CursorVisible);
                    }
                    // The two modes exclude each other. With measurement on, clicks toggle
                    // measuring instead of zooming or dragging.
                    if (MeasurementEnabled)
                    {
                        MouseMeasureAction(mouseInfo, _oldPixelInfo, range, bearing);
                    }
                    else
                    {
                        MouseTranslateOrZoomAction(mouseInfo, _oldPixelInfo, range, bearing);
                    }
                }
                // Stored even when there is no image, so the next event compares against the
                // latest input.
                _oldPixelInfo = mouseInfo;
            }
        }

        #endregion

        #region PingImageTooltip

        /// <summary>
        /// Virtual so a subclass can extend the hint. Outside zoom mode the tooltip text is empty.
        /// </summary>
        protected virtual string GetPingImageTooltip()
        {
            if (ZoomEnabled)
            {
                return "Left mouse to zoom in\nRight mouse to zoom out";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Called when ZoomEnabled changes, because the tooltip text depends on it.
        /// </summary>
        public void PingImageTooltipChanged()
        {
            RaisePropertyChanged(() => PingImageTooltip);
        }

        public string PingImageTooltip
        {
            get
            {
                return GetPingImageTooltip();
            }
        }

        #endregion

        #region PingImageRotation

        /// <summary>
        /// As with Rotation, the model's rotation applies only in XY display. Changes to it arrive
        /// through OnModelPropertyChanged.
        /// </summary>
        public double PingImageRotation
        {
            get 
            {
                return UseXyForDisplay ? _Model.PingImageRotation : 0;
            }
        }
        #endregion

        #region PingImageRotationPoint

        public Point PingImageRotationPoint { get; protected set; }

        #endregion

        #region BitmapScalingMode

        /// <summary>
        /// Smooth filtering selects the interpolating LowQuality mode; otherwise NearestNeighbor
        /// keeps pixel edges sharp.
        /// </summary>
        public BitmapScalingMode BitmapScalingMode
        {
            get
            {
                return _Model.IsImageSmoothFiltered
                    ? BitmapScalingMode.LowQuality
                    : BitmapScalingMode.NearestNeighbor;
            }
        }
        
        #endregion

        #region RangeData

        public IRangeData RangeData { get; protected set; }
        #endregion

        #region Altitude
        [UnitFactory("Distance")]
        public Unit Altitude
        {
            get
            {
                // Without navigation data an empty Checked value is wrapped, so bindings still
                // receive a Unit. Float fields go through assignFloatPropertyUnit, while the
                // double latitude and longitude below use assignPropertyUnit.
                return _NavData == null ? this.assignFloatPropertyUnit(new Checked<float>(), () => Altitude) :
                    this.assignFloatPropertyUnit(_NavData.Altitude, () => Altitude);
            }
        }
        #endregion

        #region Depth
        [UnitFactory("Distance")]
        public Unit Depth
        {
            get 
            {
                return _NavData == null ? this.assignFloatPropertyUnit(new Checked<float>(), () => Depth) :
                    this.assignFloatPropertyUnit(_NavData.Depth, () => Depth);
            }
        }
        #endregion

        #region Heading
        [UnitFactory("Angle")]
        public Unit Heading
        {
            get
            {
                return _NavData == null ? this.assignFloatPropertyUnit(new Checked<float>(), () => Heading) :
                    this.assignFloatPropertyUnit(_NavData.Heading, () => Heading);
            }
        }
        #endregion
        #region Latitude
        [UnitFactory("Latitude")]
        public Unit Latitude
        {
            get
            {
                return _NavData == null ? this.assignPropertyUnit(new Checked<double>(), () => Latitude) :
                    this.assignPropertyUnit(_NavData.Latitude, () => Latitude);
            }
        }
        #endregion
        #region Longitude
        [UnitFactory("Longitude")]
        public Unit Longitude
        {
            get 
            {
                return _NavData == null ? this.assignPropertyUnit(new Checked<double>(), () => Longitude) :
                    this.assignPropertyUnit(_NavData.Longitude, () => Longitude);
            }
        }
        #endregion

        #region Pitch Angle
        [UnitFactory("Angle")]
        public Unit PitchAngle
        {
            get
            {
                return _NavData == null ? this.assignFloatPropertyUnit(new Checked<float>(), () => PitchAngle) :
                    this.assignFloatPropertyUnit(_NavData.PitchAngle, () => PitchAngle);
            }
        }
        #endregion
        #region RollAngle
        [UnitFactory("Angle")]
        public Unit RollAngle
        {
            get 
            {
                return _NavData == null ? this.assignFloatPropertyUnit(new Checked<float>(), () => RollAngle) :
                    this.assignFloatPropertyUnit(_NavData.RollAngle, () => RollAngle);
            }
        }
        #endregion

        #region ContextMenuEnabled

        /// <summary>
        /// In zoom mode a right click zooms out, so the context menu is turned off while zoom is
        /// on.
        /// </summary>
        public bool ContextMenuEnabled { get { return !ZoomEnabled; } }
        #endregion

        #region Head

        public IHead Head { get { return _SonarViewModel.Head; } }
        #endregion

        #endregion

        #region Context resources

        /// <summary>
        /// Overlay content for the image corners and for the context menu, filled in by
        /// ContentInit.
        /// </summary>
        public object ContentTopRight
        {
            get;
            protected set;
        }
        
        public object ContentTopLeft
        {
            get;
            protected set;
        }

        public object ContentBottomRight
        {
            get;
            protected set;
        }

        public object ContentBottomLeft
        {
            get;
            protected set;
        }

        public object ContextMenuContent
        {
            get;
            protected set;
        }


        /// <summary>
        /// Lazy sequence: each resource and binding getter runs only when AddResourceInfo
        /// enumerates it. Each entry pairs a XAML resource with its bindings and with an expression
        /// naming the corner property it is for. Three corners return null here unless a subclass
        /// overrides their getters.
        /// </summary>
        IEnumerable<DynamicWpfResourceInfo> GetOverlays()
        {
            yield return new DynamicWpfResourceInfo
            {
                Resource = GetContentTopRightResource(),
                ContentBindings = GetContentTopRightBinding(),
                Property = () => ContentTopRight
            };
            yield return new DynamicWpfResourceInfo
            {
                Resource = GetContentTopLeftResource(),
                ContentBindings = GetContentTopLeftBinding(),
                Property = () => ContentTopLeft
            };
            yield return new DynamicWpfResourceInfo
            {
                Resource = GetContentBottomRightResource(),
                ContentBindings = GetContentBottomRightBinding(),
                Property = () => ContentBottomRight
            };
            yield return new DynamicWpfResourceInfo
            {
                Resource = GetContentBottomLeftResource(),
                ContentBindings = GetContentBottomLeftBinding(),
                Property = () => ContentBottomLeft
            };
        }

        /// <summary>
        /// Called once from InitInstance. The context menu stacks the image settings panel and the
        /// bottom layer settings panel vertically.
        /// </summary>
        protected virtual void ContentInit()
        {
            DynamicWpf.AddResourceInfo(GetOverlays(), this);
            ContextMenuContent = DynamicWpf.CreateStackPanelWithContent(GetContextMenuResourceInfoCollection(), Orientation.Vertical);
        }
        protected virtual string GetContentTopRightResource()
        {
            return "pack://application:,,,/GalveTia.Sonar;component/resources/PingInfo.xaml";
        }
        protected virtual IEnumerable<DynamicWpfResourceInfo> GetContextMenuResourceInfoCollection()
        {
            yield return new DynamicWpfResourceInfo
            {
                Resource = "pack://application:,,,/GalveTia.Sonar;component/resources/ImageSettings.xaml"
                , ResourceDictionary = "pack://application:,,,/GalveTia.Wpf;component/resources/ContextMenuDictionary.xaml"
            };
            yield return new DynamicWpfResourceInfo
            {
                Resource = "pack://application:,,,/GalveTia.Sonar;component/resources/BottomLayerSettings.xaml"
                , ResourceDictionary = "pack://application:,,,/GalveTia.Wpf;component/resources/ContextMenuDictionary.xaml"
            };
        }
        /// <summary>
        /// Each entry binds the Text of a named element inside the top-right resource to a property
        /// of this view model. PingRate binds to the Unit's DisplayValue rather than to the Unit
        /// itself.
        /// </summary>
        protected virtual IEnumerable<DynamicWpfBindingInfo> GetContentTopRightBinding()
        {
            return new DynamicWpfBindingInfo[]{
                    new DynamicWpfBindingInfo
                        {
                            element="SonarName",
                            property=TextBlock.TextProperty,
                            binding=new Binding ("SonarName")
                        },
                    new DynamicWpfBindingInfo
                        {
                            element="HeadName",
                            property=TextBlock.TextProperty,
                            binding=new Binding ("HeadName")
                        },
                     new DynamicWpfBindingInfo
                        {
                            element="SerialNumber",
                            property=TextBlock.TextProperty,
                            binding=new Binding ("SerialNumber")
                        },
                    new DynamicWpfBindingInfo
                        {
                            element="PingRate",
                            property=TextBlock.TextProperty,
                            binding=new Binding ("PingRate.DisplayValue")
                        },
                    new DynamicWpfBindingInfo
                        {
                            element="PingNumber",
                            property=TextBlock.TextProperty,
                            binding=new Binding ("PingNumber")
                        }
                };
        }
        protected virtual string GetContentTopLeftResource()
        {
            return null;
        }
        protected virtual IEnumerable<DynamicWpfBindingInfo> GetContentTopLeftBinding()
        {
            return null;
        }
        
        protected virtual string GetContentBottomRightResource()
        {
            return null;
        }
        protected virtual IEnumerable<DynamicWpfBindingInfo> GetContentBottomRightBinding()
        {
            return null;
        }

        protected virtual string GetContentBottomLeftResource()
        {
            return null;
        }
        protected virtual IEnumerable<DynamicWpfBindingInfo> GetContentBottomLeftBinding()
        {
            return null;
        }
        #endregion

        #region Commands

        public ICommand RefreshImage { get; protected set; }
        protected void RefreshImageExecute(bool getNewPing = false)
        {
            // The force flag is only ever raised here and cleared by the redraw that uses it. A plain refresh
            // arriving inside the delay window therefore does not cancel a pending request for a
            // new ping.
            if (getNewPing)
            {
                _ForceNewPing = getNewPing;
            }
            // Each call restarts the one-shot timer. A burst of changes, such as slider moves
            // every 20 ms, yields a single redraw 100 ms after the last one.
            _RefreshImageTimer.Change(_RefreshImageDelay, Timeout.Infinite);
        }


        public ICommand ToggleRangeLabels { get; protected set; }
        public ICommand ToggleRangeGrid { get; protected set; }

        bool _disposed;
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls do nothing. The subscriptions made in the constructor are removed and
            // the redraw timer is released. A timer callback already running can still finish
            // after Dispose returns.
            if (_disposed)
                return;
            _disposed = true;
            lock (_LockObject)
            {
                _Model.SonarChanged -= Model_SonarChanged;
                _Model.SonarConnected -= Model_SonarConnected;
                _Model.SonarDisconnected -= Model_SonarDisconnected;
                _SonarViewModel.PropertyChanged -= SonarViewModel_PropertyChanged;
                _Model.PropertyChanged -= Model_PropertyChanged;
                _Model.PingSync -= Model_TimingReceived;
                _Model.NavDataReceived -= Model_NavDataReceived;
                _Model.ImageDataReceived -= Model_ImageDataReceived;
                _Model.RangeDataReceived -= Model_RangeDataReceived;
                _Model.PingReceived -= Model_PingReceived;
            }
            _RefreshImageTimer.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Measurment

        /// <summary>
        /// Builds the measurement line geometry and the three cursor and measurement contents, each
        /// bound to this view model. It must run before mouse input, because CreateMeasureLine
        /// writes to _MeasurementLine.
        /// </summary>
        protected virtual void MeasureInit()
        {
            _MeasurementLine = new PathGeometry();
            CursorContent = DynamicWpf.CreateWpfFromResource(GetNonMeasuringCursorContentResource(), this, GetNonMeasuringCursorContentBinding());
            // The measuring cursor and the finished measurement use the same resource and bindings
            // but come from separate calls. One can follow the pointer while the other stays where
            // the measurement ended.
            MeasuringCursorContent = DynamicWpf.CreateWpfFromResource(GetMeasuringCursorContentResource(), this, GetMeasuringCursorContentBinding());
            MeasurementContent = DynamicWpf.CreateWpfFromResource(GetMeasurementContentResource(), this, GetMeasurementContentBinding());
        }

        #region Content
        protected virtual string GetNonMeasuringCursorContentResource()
        {
            return "pack://application:,,,/GalveTia.Sonar;component/resources/MeasurementCursor.xaml";
        }
        /// <summary>
        /// Shows the cursor's range and bearing. Their font size follows MeasureFontSize.
        /// </summary>
        protected virtual IEnumerable<DynamicWpfBindingInfo> GetNonMeasuringCursorContentBinding()
        {
            return new DynamicWpfBindingInfo[]{
                    new DynamicWpfBindingInfo
                        {
                            element="CursorRange",
                            property=ContentControl.ContentProperty,
                            binding=new Binding ("CursorRange.DisplayValue")
                        },
                    new DynamicWpfBindingInfo
                        {
                            element="CursorRange",
                            property=Control.FontSizeProperty,
                            binding=new Binding ("MeasureFontSize")
                        },
                    new DynamicWpfBindingInfo
                        {
                            element="CursorBearing",
                            property=ContentControl.ContentProperty,
                            binding=new Binding ("CursorBearing.DisplayValue")
                        },
                    new DynamicWpfBindingInfo
                        {
                            element="CursorBearing",
                            property=Control.FontSizeProperty,
                            binding=new Binding ("MeasureFontSize")
                        }
                };
        }
        protected virtual string GetMeasuringCursorContentResource()
        {
            return "pack://application:,,,/GalveTia.Sonar;component/resources/MeasurementInfo.xaml";
        }
        protected virtual IEnumerable<DynamicWpfBindingInfo> GetMeasuringCursorContentBinding()
        {
            return new DynamicWpfBindingInfo[]{
                    new DynamicWpfBindingInfo
                        {
                            element="Distance",
                            property=ContentControl.ContentProperty,
                            binding=new Binding ("Distance.DisplayValue")
                        },
                    new DynamicWpfBindingInfo
                        {
                            element="Distance",
                            property=Control.FontSizeProperty,
                            binding=new Binding ("MeasureFontSize")
                        }
                };
        }
        protected virtual string GetMeasurementContentResource()
        {
            return "pack://application:,,,/GalveTia.Sonar;component/resources/MeasurementInfo.xaml";
        }
        protected virtual IEnumerable<DynamicWpfBindingInfo> GetMeasurementContentBinding()
        {
            return new DynamicWpfBindingInfo[]{
                    new DynamicWpfBindingInfo
                        {
                            element="Distance",
                            property=ContentControl.ContentProperty,
                            binding=new Binding ("Distance.DisplayValue")
                        },
                    new DynamicWpfBindingInfo
                        {
                            element="Distance",
                            property=Control.FontSizeProperty,
                            binding=new Binding ("MeasureFontSize")
                        }
                };
        }
        #endregion

        #region Cursor
        /// <summary>
        /// Offsets the cursor content by its own rendered size, so its bottom-right corner sits at
        /// the pointer. Before the first layout pass ActualWidth and ActualHeight are 0, so the
        /// content then starts at the pointer.
        /// </summary>
        protected virtual void UpdateNonMeasureCursor(MouseEventInfo pi, double range, double bearing)
        {
            double w = 0;
            double h = 0;
            var cursor = CursorContent as FrameworkElement;
            if (cursor != null)
            {
                w = cursor.ActualWidth;
                h = cursor.ActualHeight;

            }
            CursorTransform = new TranslateTransform(pi.BackgroundCursorPoint.X - w, pi.BackgroundCursorPoint.Y - h);
            RaisePropertyChanged(() => CursorTransform);
        }
        /// <summary>
        /// Uses the same placement as the non-measuring cursor, but with the measuring content's
        /// size.
        /// </summary>
        protected virtual void UpdateMeasureCursor(MouseEventInfo pi, double range, double bearing)
        {
            double w = 0;
            double h = 0;
            var cursor = MeasuringCursorContent as FrameworkElement;
            if (cursor != null)
            {
                w = cursor.ActualWidth;
                h = cursor.ActualHeight;

            }
            CursorTransform = new TranslateTransform(pi.BackgroundCursorPoint.X - w, pi.BackgroundCursorPoint.Y - h);
            RaisePropertyChanged(() => CursorTransform);
        }
        /// <summary>
        /// Makes the cursor visible and stores range and bearing for CursorRange and CursorBearing.
        /// It then positions whichever content matches the current measuring state.
        /// </summary>
        private void UpdateCursor(MouseEventInfo pi, double range, double bearing)
        {
            CursorVisible = true;
            _CursorRange = range;
            _CursorBearing = bearing;
            RaisePropertyChanged(() => CursorBearing);
            RaisePropertyChanged(() => CursorRange);
            RaisePropertyChanged(() => CursorVisible);
            if (Measuring)
            { UpdateMeasureCursor(pi, range, bearing); }
            else
            { UpdateNonMeasureCursor(pi, range, bearing); }
        }
        #endregion

        #region Measure Line
        /// <summary>
        /// Runs only while measuring. The start and the current point are turned into x =
        /// range·sin(bearing) and y = range·cos(bearing), and their straight-line distance is
        /// taken, so the result is in range units, not pixels. For example, a start at range 10,
        /// bearing 0 gives (0, 10); a cursor at range 10 whose bearing is π/2 radians after ToRad
        /// gives (10, 0); the difference (−10, 10) yields about 14.14. The drawn line, by contrast,
        /// joins the two image pixel points.
        /// </summary>
        private void CreateMeasureLine(MouseEventInfo pi, double range, double bearing)
        {
            if (Measuring)
            {
                double b = bearing.ToRad();
                double xc = _MeasurementXStart - range * Math.Sin(b);
                double yc = _MeasurementYStart - range * Math.Cos(b);
                _Distance = Math.Sqrt(xc * xc + yc * yc);
                PathFigure pf = new PathFigure();
                pf.StartPoint = _MeasurementStart;
                LineSegment seg = new LineSegment(pi.ImageCursorPoint, true);
                PathSegmentCollection pathCollection = new PathSegmentCollection();
                pathCollection.Add(seg);
                pf.Segments = pathCollection;
                PathFigureCollection pfc = new PathFigureCollection();
                pfc.Add(pf);
                // A fresh figure collection replaces the old one, so only one segment, from the
                // start to the pointer, is drawn.
                _MeasurementLine.Figures = pfc;
                RaisePropertyChanged(() => MeasurementLine);
                RaisePropertyChanged(() => Distance);
            }
        }
        #endregion

        #region Measurement Action
        /// <summary>
        /// Second click: pins the measurement content at the pointer and stops measuring. The line
        /// keeps its last figure until measurement mode is turned off.
        /// </summary>
        private void EndMeasurement(MouseEventInfo pi, double range, double bearing)
        {
            MeasurementVisible = true;
            MeasurementTransform = new TranslateTransform(pi.BackgroundCursorPoint.X, pi.BackgroundCursorPoint.Y);
            Measuring = false;
            RaisePropertyChanged(() => MeasurementTransform);
            RaisePropertyChanged(() => MeasurementVisible);
            RaisePropertyChanged(() => Measuring);
        }
        /// <summary>
        /// First click: hides any previous result. It records the start twice, in range/bearing
        /// space for the distance and as an image point for the drawn line.
        /// </summary>
        private void StartMeasurement(MouseEventInfo pi, double range, double bearing)
        {
            MeasurementVisible = false;
            double b = bearing.ToRad();
            _MeasurementXStart = range * Math.Sin(b);
            _MeasurementYStart = range * Math.Cos(b);
            _MeasurementStart = pi.ImageCursorPoint;
            Measuring = true;
            RaisePropertyChanged(() => Measuring);
            RaisePropertyChanged(() => MeasurementVisible);
        }
        private void ToggleMeasurement(MouseEventInfo pi, double range, double bearing)
        {
            if (Measuring)
            {
                EndMeasurement(pi, range, bearing);
            }
            else
            {
                StartMeasurement(pi, range, bearing);
            }
        }

        #endregion

        #region Mouse Action
        /// <summary>
        /// The cursor and line follow every move. A toggle needs a press edge, meaning the left
        /// button was up in the previous event and is down now. Holding the button does not flip
        /// the state repeatedly, and the first event, which has no predecessor, never toggles.
        /// </summary>
        private void MouseMeasureAction(MouseEventInfo mouseInfo, MouseEventInfo oldMouseInfo, double range, double bearing)
        {
            UpdateCursor(mouseInfo, range, bearing);
            CreateMeasureLine(mouseInfo, range, bearing);
            if (oldMouseInfo != null && 
                   mouseInfo.LeftButtonState != oldMouseInfo.LeftButtonState && 
                   mouseInfo.LeftButtonState == MouseButtonState.Pressed)
            {
                ToggleMeasurement(mouseInfo, range, bearing);
            }
        }
        #endregion

        #region Cursor Range
        double _CursorRange;
        [UnitFactory("Distance")]
        public Unit CursorRange
        {
            get
            {
                return this.assignPropertyUnit((Checked<double>)_CursorRange, () => CursorRange);
            }
        }
        #endregion

        #region CursorBearing
        double _CursorBearing;
        [UnitFactory("Angle")]
        public Unit CursorBearing
        {
            get
            {
                return this.assignPropertyUnit((Checked<double>)_CursorBearing, () => CursorBearing);
            }
        }
        #endregion

        #region Distance
        /// <summary>
        /// Straight-line distance computed by CreateMeasureLine, in the same units as the range
        /// values.
        /// </summary>
        double _Distance;
        [UnitFactory("Distance")]
        public Unit Distance
        {
            get
            {
                return this.assignPropertyUnit((Checked<double>)_Distance, () => Distance);
            }
        }
        #endregion

        #region CursorVisible

        public bool CursorVisible { get; protected set; }
        #endregion

        #region CursorContent

        public object CursorContent { get; protected set; }
        #endregion

        #region CursorTransform

        public Transform CursorTransform { get; protected set; }
        #endregion

        #region MeasurementVisible

        public bool MeasurementVisible { get; protected set; }
        #endregion

        #region MeasurementContent

        public object MeasurementContent { get; protected set; }
        #endregion

        #region MeasuringCursorContent

        public object MeasuringCursorContent { get; protected set; }
        #endregion

        #region MeasurementTransform

        public Transform MeasurementTransform { get; protected set; }
        #endregion

        #region Measuring
        public bool Measuring { get; protected set; }
        #endregion

        #region MeasurementEnabled

        /// <summary>
        /// Turning measurement off clears the line and hides both the cursor and the result. The
        /// Measuring flag itself is left as it was.
        /// </summary>
        bool _MeasurementEnabled;
        public bool MeasurementEnabled
        {
            get { return _MeasurementEnabled; }
            set
            {
                _MeasurementEnabled = value;
                if (!_MeasurementEnabled)
                {
                    if (_MeasurementLine != null)
                    {
                        _MeasurementLine.Figures = null;
                    }
                    MeasurementVisible = false;
                    CursorVisible = false;
                    RaisePropertyChanged(() => CursorVisible);
                    RaisePropertyChanged(() => MeasurementLine);
                    RaisePropertyChanged(() => MeasurementVisible);
                }
                RaisePropertyChanged(() => MeasurementEnabled);
            }
        }
        #endregion

        #region MeasureFontSize
        /// <summary>
        /// Scales text by the measurement transform's area factor. The only transforms assigned in
        /// this class are translations, whose determinant is 1, so the value here equals
        /// BaseFontSize. A zero determinant also falls back to BaseFontSize instead of dividing by
        /// zero.
        /// </summary>
        public double MeasureFontSize
        {
            get
            {
                if (MeasurementTransform == null || MeasurementTransform.Value.Determinant == 0)
                    return BaseFontSize;

                return BaseFontSize / Math.Sqrt(MeasurementTransform.Value.Determinant);
            }
        }
        #endregion

        PathGeometry _MeasurementLine;
        #region MeasurementLine
        public Geometry MeasurementLine
        {
            get
            {
                return _MeasurementLine;
            }
        }
        #endregion

        /// <summary>
        /// Start of the measurement as x = range·sin and y = range·cos. StartMeasurement sets it
        /// and CreateMeasureLine reads it.
        /// </summary>
        double _MeasurementXStart;
        double _MeasurementYStart;
        Point _MeasurementStart;
        #endregion

        #region Settings

        /// <summary>
        /// Writes back only part of what LoadSettings reads. Bounds such as IntensityMin,
        /// ZoomMaxScale and BaseFontSize are read but never saved. Settings.Default.Save persists
        /// the written values.
        /// </summary>
        public virtual void SaveSettings()
        {
            Settings.Default.AutoIntensity = AutoIntensity;
            Settings.Default.IsShowingDecibelUnits = IsShowingDecibelUnits;
            Settings.Default.Intensity = Intensity;
            Settings.Default.Threshold = Threshold;
            Settings.Default.ColorMap = ColorMapName;
            Settings.Default.ShowHelpToolTips = CanShowHelpToolTips;
            Settings.Default.ShowRangeLabels = ShowRangeLabels;
            Settings.Default.ShowRangeGrid = ShowRangeGrid;
            Settings.Default.PlaybackOneTime = IsPlaybackOneTime;
            Settings.Default.IsRealTime = IsRealTime;
            Settings.Default.ShowRealtime = ShowRealtime;
            Settings.Default.IsElapsedConnectionTimeVisible = IsElapsedConnectionTimeVisible;
            Settings.Default.Save();
        }
        /// <summary>
        /// Bounds are loaded first because setters later in this method use them. AutoIntensity
        /// passes IntensityMin to the mapper, and Intensity computes its top threshold from
        /// IntensityMin and IntensityMax. Setting ColorMapName goes through ColorMaps, which throws
        /// when no color maps are found.
        /// </summary>
        public virtual void LoadSettings()
        {
            ThresholdMax = Settings.Default.ThresholdMax;
            ThresholdMin = Settings.Default.ThresholdMin;
            IntensityMax = Settings.Default.IntensityMax;
            IntensityMin = Settings.Default.IntensityMin;
            RangeDataThresholdMax = Settings.Default.RangeDataThresholdMax;
            RangeDataThresholdMin = Settings.Default.RangeDataThresholdMin;

            //zoom 
            ZoomMaxScale = Settings.Default.ZoomMaxScale;
            ZoomMinScale = Settings.Default.ZoomMinScale;

            //PingImage
            Gamma = Settings.Default.Gamma;

            // AutoIntensity is applied before Intensity, Threshold and Gamma. Those later setters
            // still write to the mapper, and SettingsInit then records the loaded values as the
            // manual ones.
            AutoIntensity = Settings.Default.AutoIntensity;
            IsShowingDecibelUnits = Settings.Default.IsShowingDecibelUnits;
            Intensity = Settings.Default.Intensity;
            Threshold = Settings.Default.Threshold;
            ColorMapName = Settings.Default.ColorMap;

            CanShowHelpToolTips = Settings.Default.ShowHelpToolTips;
            ShowRangeLabels = Settings.Default.ShowRangeLabels;
            ShowRangeGrid = Settings.Default.ShowRangeGrid;
            UseXyForDisplay = Settings.Default.IsImageCartesian;
            IsImageSmoothFiltered = Settings.Default.IsImageSmoothFiltered;
            IsPlaybackOneTime = Settings.Default.PlaybackOneTime;
            IsRealTime = Settings.Default.IsRealTime;
            ShowDetectionLine = Settings.Default.ShowProfileData;
            IsShowingMinRange = Settings.Default.AllowChangesMinimumRange;
            ShowRealtime = Settings.Default.ShowRealtime;
            IsElapsedConnectionTimeVisible = Settings.Default.IsElapsedConnectionTimeVisible;
            BaseFontSize = Settings.Default.BaseFontSize;


            RangeSliderInverted = Settings.Default.RangeSliderInverted;
            IsBackside = Settings.Default.IsBackside;
        }
        /// <summary>
        /// Records the loaded values as the ones to restore when auto intensity is turned off.
        /// </summary>
        protected virtual void SettingsInit()
        {
            _ManualIntensity = Intensity;
            _ManualThreshold = Threshold;
            _ManualGamma = Gamma;
        }

        #region AutoIntensity

        bool _AutoIntensity;
        int _ManualIntensity;
        int _ManualThreshold;
        float _ManualGamma;
        /// <summary>
        /// Turning auto mode on saves the current intensity, threshold and gamma as the manual
        /// values and resets gamma to the saved default. Turning it off writes the saved manual
        /// values back into the mapper and notifies their properties. Each change also sets the
        /// mapper's auto-mode top threshold floor to IntensityMin.
        /// </summary>
        public bool AutoIntensity
        {
            get { return _AutoIntensity; }
            set 
            {
                _AutoIntensity = value;
                _ColorMapper.AutoModeTopThresholdMinimum = IntensityMin;
                _ColorMapper.AutoMode = value;
                if (!value)
                {
                    Intensity = _ManualIntensity;
                    Threshold = _ManualThreshold;
                    Gamma = _ManualGamma;
                    RaisePropertyChanged(() => Intensity);
                    RaisePropertyChanged(() => IntensityFactor);
                    RaisePropertyChanged(() => Threshold);
                    RaisePropertyChanged(() => ThresholdFactor);
                    RaisePropertyChanged(() => Gamma);
                }
                else
                {
                    _ManualIntensity = Intensity;
                    _ManualThreshold = Threshold;
                    _ManualGamma = Gamma;
                    Gamma = Settings.Default.Gamma;
                }
                RaisePropertyChanged(() => AutoIntensity);
            }
        }
        
        #endregion

        #region IsShowingDecibelUnits

        bool _IsShowingDecibelUnits;
        public bool IsShowingDecibelUnits
        {
            get { return _IsShowingDecibelUnits; }
            set 
            {
                
                _IsShowingDecibelUnits = value;
                RaisePropertyChanged(() => IsShowingDecibelUnits);
            }
        }
        #endregion

        #region ShowDetectionLine

        public bool ShowDetectionLine
        {
            get { return _Model.ShowDetectionLine; }
            set
            {
                _Model.ShowDetectionLine = value;
                RefreshImageExecute();
            }
        }
        #endregion

        #region SoundSpeed

        /// <summary>
        /// A new sound speed changes the computed ranges, so the redraw asks for a new ping.
        /// </summary>
        public Unit SoundSpeed
        {
            get { return _SonarViewModel.SoundSpeed; }
            set
            {
                _SonarViewModel.SoundSpeed = value;
                RefreshImageExecute(true);
            }
        }
        #endregion

        #region RangeDataThreshold

        public double RangeDataThreshold
        {
            get { return _SonarViewModel.RangeDataThreshold; }
            set 
            {
                // The fraction is dropped when the value is stored; 12.9 becomes 12.
                _SonarViewModel.RangeDataThreshold = (ushort)value;
                RefreshImageExecute();
            }
        }
        #endregion

        #region ThresholdMin

        public int ThresholdMin { get; protected set; }
        #endregion

        #region ThresholdMax

        public int ThresholdMax { get; protected set; }
        #endregion

        #region IntensityMin

        public int IntensityMin { get; protected set; }
        #endregion

        #region IntensityMax

        public int IntensityMax { get; protected set; }
        #endregion

        #region RangeDataThresholdMin

        public double RangeDataThresholdMin { get; protected set; }
        #endregion

        #region RangeDataThresholdMax

        public double RangeDataThresholdMax { get; protected set; }
        #endregion

        #region Intensity

        /// <summary>
        /// Stored inverted, as the mapper's top threshold. With bounds 0 and 255, intensity 55 sets
        /// a top threshold of 200, and a top threshold of 200 reads back as 55. Raising the
        /// intensity therefore lowers the top threshold.
        /// </summary>
        public int Intensity
        {
            get
            {
                return IntensityMin + IntensityMax - _ColorMapper.TopThreshold;
            }
            set
            {
                int top = IntensityMin + IntensityMax - value;
                // The bottom threshold is passed back unchanged, so only the top threshold moves.
                _ColorMapper.SetThresholds(top, _ColorMapper.BottomThreshold);
                RaisePropertyChanged(() => IntensityFactor);
                RaisePropertyChanged(() => Intensity);
                RefreshImageExecute();
            }
        }
        #endregion

        #region Threshold

        /// <summary>
        /// Threshold maps directly to the mapper's bottom threshold, with no inversion.
        /// </summary>
        public int Threshold
        {
            get
            {
                return _ColorMapper.BottomThreshold;
            }
            set
            {
                _ColorMapper.SetThresholds(_ColorMapper.TopThreshold, value);
                RaisePropertyChanged(() => Threshold);
                RaisePropertyChanged(() => ThresholdFactor);
                RefreshImageExecute();
            }
        }
        #endregion

        #region Gamma

        public float Gamma
        {
            get
            {
                return _ColorMapper.Gamma;
            }
            set
            {
                _ColorMapper.Gamma = value;
                RaisePropertyChanged(() => Gamma);
                RefreshImageExecute();
            }
        }
        #endregion

        #region IntensityFactor

        /// <summary>
        /// Slider position between 0 and 1. With bounds 0 and 255, intensity 55 gives 55/255 ≈
        /// 0.216. The setter maps back and truncates, so 0.5 gives (int)127.5 = 127.
        /// </summary>
        public double IntensityFactor
        {
            get
            {
                return (Intensity - IntensityMin) / (double)(IntensityMax - IntensityMin);
            }
            set
            {
                Intensity = (int)(value * (IntensityMax - IntensityMin) + IntensityMin);
                RaisePropertyChanged(() => IntensityFactor);
            }
        }
        #endregion

        #region ThresholdFactor

        /// <summary>
        /// Same mapping for the bottom threshold. For example, bounds 0 and 100 with a threshold of
        /// 25 give 0.25.
        /// </summary>
        public double ThresholdFactor
        {
            get
            {
                return (Threshold - ThresholdMin) / (double)(ThresholdMax - ThresholdMin);
            }
            set
            {
                Threshold = (int)(value * (ThresholdMax - ThresholdMin) + ThresholdMin);
                RaisePropertyChanged(() => ThresholdFactor);
            }
        }
        #endregion

        #region MapperBottomColor

        /// <summary>
        /// Casting each channel to byte keeps its low eight bits, and alpha is forced to opaque.
        /// With no mapper, the default Color is returned, with every channel 0.
        /// </summary>
        public Color MapperBottomColor
        {
            get 
            {
                var c = new Color();
                if (_ColorMapper != null)
                {
                    uint r, g, b;
                    _ColorMapper.GetBottomColor(out r, out g, out b);

                    c.R = (byte)r;
                    c.G = (byte)g;
                    c.B = (byte)b;
                    c.A = 255;
                }
                return c;
            }
        }
        #endregion

        #region MapperTopColor

        public Color MapperTopColor
        {
            get 
            {
                var c = new Color();
                if (_ColorMapper != null)
                {
                    uint r, g, b;
                    _ColorMapper.GetTopColor(out r, out g, out b);

                    c.R = (byte)r;
                    c.G = (byte)g;
                    c.B = (byte)b;
                    c.A = 255;
                }
                return c;
            }
        }
        #endregion

        #region ColorMaps

        List<ColormapProperties> _CachedColormapProperties;
        /// <summary>
        /// Color maps are looked up on first use and the list is reused afterwards without being
        /// refreshed.
        /// </summary>
        List<ColormapProperties> FindOrGetCachedColorMaps()
        {
            if (_CachedColormapProperties == null)
                _CachedColormapProperties = LocateColormaps.GetColormaps().ToList();
            return _CachedColormapProperties;
        }

        /// <summary>
        /// An empty list throws instead of being returned, so callers of this property always get
        /// at least one entry.
        /// </summary>
        public IList<ColormapProperties> ColorMaps
        {
            get
            {
                var cmps = FindOrGetCachedColorMaps();
                if (cmps.Count == 0)
                    throw new InvalidOperationException("No colormaps found");
                return cmps;
            }
        }
        #endregion

        #region ColorMap

        ColormapProperties _ColorMap;
        public ColormapProperties ColorMap
        {
            get { return _ColorMap; }
            set
            {
                _ColorMap = value;
                ReinitColormap();
            }
        }
        /// <summary>
        /// Loads the chosen map file into the current mapper and reapplies AutoIntensity, since a
        /// new map and a new mapper both need it. Colors and the image are then refreshed.
        /// </summary>
        private void ReinitColormap()
        {
            _ColorMapper.Load(_ColorMap.FileName);
            _ColorMapper.AutoMode = AutoIntensity;
            RaisePropertyChanged(() => ColorMap);
            RaisePropertyChanged(() => MapperTopColor);
            RaisePropertyChanged(() => MapperBottomColor);
            RefreshImageExecute();
        }
        #endregion

        #region SelectedColorMapIndex

        /// <summary>
        /// Index into the cached color map list. A changed index selects the map at that position
        /// and throws if the index is past the end. The notification is raised even when the index
        /// is unchanged.
        /// </summary>
        int _SelectedColorMapIndex;
        public int SelectedColorMapIndex
        {
            get { return _SelectedColorMapIndex; }
            set
            {
                if (_SelectedColorMapIndex != value)
                {
                    _SelectedColorMapIndex = value;
                    ColorMap = FindOrGetCachedColorMaps().Skip(value).First();
                }
                RaisePropertyChanged(() => SelectedColorMapIndex);
            }
        }
        #endregion

        #region ColorMapName

        /// <summary>
        /// The setter matches ShowName ignoring case and selects the first match; an unknown name
        /// changes nothing. It sets ColorMap and then the index. When the index differs, the index
        /// setter loads the same map a second time.
        /// </summary>
        public string ColorMapName
        {
            get
            {
                return ColorMap.ShowName;
            }
            set
            {
                int i = 0;
                foreach (ColormapProperties clrmp in ColorMaps)
                {
                    if (String.Compare(value, clrmp.ShowName, true) == 0)
                    {
                        ColorMap = clrmp;
                        SelectedColorMapIndex = i;
                        return;
                    }
                    i++;
                }

            }
        }
        #endregion

        #region AdvanceColorMap
        /// <summary>
        /// A new command is created on every read. Advancing past the last map wraps back to index
        /// 0.
        /// </summary>
        public ICommand AdvanceColorMap
        {
            get
            {
                return new RelayCommand(() =>
                {
                    int next = SelectedColorMapIndex;
                    next++;
                    if (next >= ColorMaps.Count)
                    {
                        next = 0;
                    }
                    SelectedColorMapIndex = next;
                }, () => ColorMaps.Count > 0);
            }
        }
        #endregion

        #region RetreatColorMap
        public ICommand RetreatColorMap
        {
            get
            {
                return new RelayCommand(RetreatColormapExecute, RetreatColormapCanExecute);
            }
        }
        /// <summary>
        /// Going back from index 0 wraps to the last map.
        /// </summary>
        private void RetreatColormapExecute()
        {
            int next = SelectedColorMapIndex;
            --next;
            if (next < 0)
            {
                next = ColorMaps.Count - 1;
            }
            SelectedColorMapIndex = next;
        }
        private bool RetreatColormapCanExecute()
        {
            return ColorMaps.Count > 0;
        } 
        #endregion

        #region HeadName

        public string HeadName { get { return _SonarViewModel.HeadName; } }
        #endregion

        #region SonarName
        public string SonarName { get { return _SonarViewModel.SonarName; } }
        #endregion

        #region SerialNumber
        public string SerialNumber { get { return _SonarViewModel.SerialNumber; } }
        #endregion

        #region RotationOffset
        [UnitFactory("Angle")]
        public Unit RotationOffset
        {
            get { return this.assignPropertyUnit((Checked<double>)_Model.GetRotationOffset(), () => RotationOffset); }
            set
            {

                // The Unit is converted to double for the model. A redraw is then scheduled so the
                // new offset appears.
                _Model.SetRotationOffset((double)value);
                RaisePropertyChanged(() => RotationOffset);
                RefreshImageExecute();
            }
        }
        #endregion

        #region CenterFreq

        public Unit CenterFreq { get { return _SonarViewModel.CenterFreq; } }
        #endregion

        #region RotationOffsetText
        public string RotationOffsetText { get { return _Model.GetRotationOffsetText(); } }
        #endregion

        #region UseRotationOffset
        public bool UseRotationOffset { get { return _Model.UseRotationOffset(); } }
        #endregion

        #region UseXyForDisplay

        /// <summary>
        /// The view is notified through the model's UseXyForDisplay change, forwarded in
        /// OnModelPropertyChanged, which also resizes the XY image.
        /// </summary>
        public bool UseXyForDisplay
        {
            get { return _Model.UseXyForDisplay; }
            set
            {
                _Model.UseXyForDisplay = value;
                RefreshImageExecute();
            }
        }
        #endregion

        #region ShowRangeLabels

        bool _ShowRangeLabels;
        public bool ShowRangeLabels
        {
            get { return _ShowRangeLabels; }
            set
            {
                _ShowRangeLabels = value;
                RaisePropertyChanged(() => ShowRangeLabels);
            }
        }
        #endregion

        #region ShowRangeGridLabel

        bool _ShowRangeGrid;
        public bool ShowRangeGrid
        {
            get { return _ShowRangeGrid; }
            set
            {
                _ShowRangeGrid = value;
                RaisePropertyChanged(() => ShowRangeGrid);
            }
        }
        #endregion

        #region CanShowHelpToolTips

        bool _CanShowHelpToolTips;
        public bool CanShowHelpToolTips
        {
            get { return _CanShowHelpToolTips; }
            set
            {
                _CanShowHelpToolTips = value;
                RaisePropertyChanged(() => CanShowHelpToolTips);
            }
        }
        #endregion

        #region AvailableHeads

        public IDictionary<int, string> AvailableHeads
        {
            get { return _Model.AvailableHeads; }
        }
        #endregion

        #region SelectedHead

        KeyValuePair<int, string> _SelectedHead;
        /// <summary>
        /// Switching heads runs on a thread-pool task, so the caller is not blocked. The field is
        /// updated at once, and the notification is posted to the UI thread after SetHead returns.
        /// Quick successive selections start separate tasks, and each task reads the field when it
        /// runs.
        /// </summary>
        public KeyValuePair<int, string> SelectedHead
        {
            get { return _SelectedHead; }
            set
            {
                _SelectedHead = value;
                var task = new Task(() =>
                {

                    _Model.SetHead(_SelectedHead.Key);
                    UiExtensions.ScheduleOnUiThread(() =>
                    {
                        RaisePropertyChanged(() => SelectedHead);
                    });
                });
                task.Start();
            }
        }
        #endregion

        #region IsImageSmoothFiltered

        public bool IsImageSmoothFiltered
        {
            get { return _Model.IsImageSmoothFiltered; }
            set
            {
                _Model.IsImageSmoothFiltered = value;
            }
        }
        #endregion

        #region Software Real time

        public bool IsRealTime
        {
            get { return _Model.IsRealTime; }
            set
            {
                _Model.IsRealTime = value;
            }
        }
        #endregion

        #region IsPlaybackOneTime

        public bool IsPlaybackOneTime
        {
            get { return _Model.IsPlaybackOneTime; }
            set
            {
                _Model.IsPlaybackOneTime = value;
            }
        }
        #endregion

        #region UsePpsTimestamps

        /// <summary>
        /// Inverse of the sonar's local-clock flag. It needs _Model.Sonar to be set, and
        /// OnSonarConnected refreshes it on each connection.
        /// </summary>
        public bool UsePpsTimestamps
        {
            get
            {
                return !_Model.Sonar.TimestampsUseLocalClock;
            }
            set
            {
                _Model.Sonar.TimestampsUseLocalClock = !value;
                RaisePropertyChanged(() => UsePpsTimestamps);
            }
        }
        #endregion

        #region IsShowingMinRange

        bool _IsShowingMinRange;
        public bool IsShowingMinRange
        {
            get { return _IsShowingMinRange; }
            set 
            { 
                _IsShowingMinRange = value;
                RaisePropertyChanged(() => IsShowingMinRange);
            }
        }
        #endregion

        #region ShowRealtime

        bool _ShowRealtime;
        public bool ShowRealtime 
        {
            get { return _ShowRealtime; }
            set
            {
                _ShowRealtime = value;
                RaisePropertyChanged(() => ShowRealtime);
            }
        }
        #endregion

        #region IsElapsedConnectionTimeVisible

        bool _IsElapsedConnectionTimeVisible;
        public bool IsElapsedConnectionTimeVisible
        {
            get { return _IsElapsedConnectionTimeVisible; }
            set
            {
                _IsElapsedConnectionTimeVisible = value;
                RaisePropertyChanged(() => IsElapsedConnectionTimeVisible);
            }
        }
        #endregion

        #region IsBackside

        bool _IsBackside;
        public bool IsBackside
        {
            get { return _IsBackside; }
            set 
            {
                _IsBackside = value;
                RaisePropertyChanged(() => IsBackside);
            }
        }
        #endregion

        #endregion

        #region Zoom

        /// <summary>
        /// Starts unzoomed with zoom-click mode off. _ScaleMatrix is set directly, so no
        /// notification is raised for it here.
        /// </summary>
        protected virtual void ZoomInit()
        {
            ZoomEnabled = false;
            Scale = 1;
            _ScaleMatrix = Matrix.Identity;
        }


        #region Scale Property

        double _Scale;
        /// <summary>
        /// Cumulative zoom factor, kept alongside ScaleMatrix for clamping. Panning changes the
        /// matrix but not this value.
        /// </summary>
        public double Scale
        {
            get { return _Scale; }
            set
            {
                _Scale = value;
                RaisePropertyChanged(() => Scale);
            }
        }
        
        #endregion

        #region ZoomEnabled

        bool _ZoomEnabled;
        public bool ZoomEnabled
        {
            get
            {
                return _ZoomEnabled;
            }
            set
            {
                _ZoomEnabled = value;
                RaisePropertyChanged(() => ZoomEnabled);
                RaisePropertyChanged(() => ContextMenuEnabled);
                PingImageTooltipChanged();
            }
        }
        
        #endregion

        #region ZoomMinScale

        public double ZoomMinScale { get; private set; }
        #endregion

        #region ZoomMaxScale

        public double ZoomMaxScale { get; private set; }
        #endregion

        #region MouseTranslateOrZoomAction
        /// <summary>
        /// The wheel zooms at the pointer in both modes. In zoom mode a left press zooms in by 1.2
        /// and a right press zooms out by 0.8. Otherwise a left press starts a drag, and later
        /// events with the left button held pan the image. Button handling needs a previous event
        /// to detect presses.
        /// </summary>
        private void MouseTranslateOrZoomAction(MouseEventInfo mouseInfo, MouseEventInfo oldMouseInfo, double range, double bearing)
        {
            if (mouseInfo.MouseWheelEvent)
            {
                if (mouseInfo.MouseWheelDelta != 0)
                {
                    Zoom(mouseInfo.ImageCursorPoint, mouseInfo.MouseWheelDelta);
                }
            }
            else if (oldMouseInfo != null)
            {
                if (ZoomEnabled)
                {
                    if (mouseInfo.LeftButtonState != oldMouseInfo.LeftButtonState && mouseInfo.LeftButtonState == MouseButtonState.Pressed)
                    {
                        Zoom(mouseInfo.ImageCursorPoint, 200);
                    }
                    else if (mouseInfo.RightButtonState != oldMouseInfo.RightButtonState && mouseInfo.RightButtonState == MouseButtonState.Pressed)
                    {
                        Zoom(mouseInfo.ImageCursorPoint, -200);
                    }
                }
                else
                {
                    if (mouseInfo.LeftButtonState != oldMouseInfo.LeftButtonState && mouseInfo.LeftButtonState == MouseButtonState.Pressed)
                    {
                        // The drag start is kept after applying ScaleMatrix, so drag offsets are
                        // in the same space as the matrix translation.
                        _DragStart = _ScaleMatrix.Transform(mouseInfo.ImageCursorPoint);
                    }
                    else if (mouseInfo.LeftButtonState == MouseButtonState.Pressed)
                    {
                        DragTo(_ScaleMatrix.Transform(mouseInfo.ImageCursorPoint));
                    }
                }
            }
        }

        Point _DragStart;

        /// <summary>
        /// Translates by the step since the last event, then moves the start to the current point,
        /// so each move adds only its increment. For example, moving from (100, 100) to (110, 95)
        /// shifts the matrix by (10, −5).
        /// </summary>
        private void DragTo(Point imagePoint)
        {
            Matrix scaleMat = ScaleMatrix;
            scaleMat.Translate(imagePoint.X - _DragStart.X, imagePoint.Y - _DragStart.Y);
            _DragStart = imagePoint;
            ScaleMatrix = scaleMat;
        }

        /// <summary>
        /// The delta is read per mille: 200 gives a factor of 1.2, −200 gives 0.8, and a wheel step
        /// of 120 gives 1.12. The pointer is mapped through the current matrix so scaling happens
        /// about the point under it.
        /// </summary>
        private void Zoom(Point imagePoint, int delta)
        {
            Point scalePoint = _ScaleMatrix.Transform(imagePoint);
            ApplyScaleTransform(scalePoint, 1.0 + delta / 1000.0);
        }

        #endregion

        #region ScaleMatrix

        Matrix _ScaleMatrix;
        public Matrix ScaleMatrix
        {
            get { return _ScaleMatrix; }
            set
            {
                _ScaleMatrix = value;
                RaisePropertyChanged(() => WedgeFontSize);
                RaisePropertyChanged(() => ScaleMatrix);
            }
        }
        
        
        /// <summary>
        /// Clamps the cumulative scale to the range from max(ZoomMinScale, 0.000001) to
        /// ZoomMaxScale, then scales the matrix only by the ratio actually allowed. For example, at
        /// Scale 9 with a maximum of 10, a 1.2 step wants 10.8; Scale becomes 10 and factor =
        /// 1.2·10/10.8 ≈ 1.111, which is exactly 10/9. This keeps the matrix and Scale in step.
        /// </summary>
        private void ApplyScaleTransform(Point scalePoint, double deltaScale)
        {
            double zoom = Scale * deltaScale;
            Scale = Math.Min(Math.Max(Math.Max(.000001, this.ZoomMinScale), zoom), ZoomMaxScale);
            double factor = deltaScale * Scale / zoom;
            Matrix scaleMat = _ScaleMatrix;
            scaleMat.ScaleAt(factor, factor, scalePoint.X, scalePoint.Y);
            ScaleMatrix = scaleMat;
            // Within 0.1 of 1 the view snaps back to identity, which also discards any pan. For
            // example, zooming out from 1.2 by 0.8 gives 0.96, which triggers the reset.
            if (Math.Abs(Scale - 1) < .1)
                ResetZoom();
        }

        /// <summary>
        /// Returns to the unzoomed, unpanned state and notifies both Scale and ScaleMatrix.
        /// </summary>
        public void ResetZoom()
        {
            Scale = 1;
            ScaleMatrix = Matrix.Identity;
        }
        #endregion

        #region WedgeFontSize

        /// <summary>
        /// Text shrinks in proportion to the linear zoom factor. For example, BaseFontSize 12 at a
        /// uniform 2x zoom (determinant 4) gives 6. Abs allows a negative determinant from a
        /// mirrored matrix, and a zero determinant returns BaseFontSize.
        /// </summary>
        public double WedgeFontSize
        {
            get
            {
                Matrix m = ScaleMatrix;
                if (m.Determinant == 0)
                    return BaseFontSize;
                return BaseFontSize / Math.Sqrt(Math.Abs(ScaleMatrix.Determinant));
            }
        }
        public double BaseFontSize { get; private set; }
        #endregion


        #endregion

    }
}
