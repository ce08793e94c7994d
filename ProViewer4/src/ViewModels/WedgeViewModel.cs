/*
 * Extends the library wedge view model for this application. It listens to the main model for
 * navigation data and SonarRun changes, and to the application view model for play state and
 * recording. It re-raises those as property-change notifications for bindings. Each ping supplies
 * positioner rotations, and the orientation flags IsFixedAngle, IsHeadsUp and ImageAngle feed
 * GetRotation. While recording, the reported ranges are frozen at the values captured when
 * recording toggled. Orientation flags and file pan/tilt visibility round-trip through application
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using GalveTia.Sonar.Interfaces;
using GalveTia.Sonar.Model;
using GalveTia.Sonar.ViewModel;
using GalveTia.Sonar.Wpf;
using GalveTia.Unit;
using GalveTia.Unit.Attributes;
using GalveTia.Wpf.Helpers;
using ProViewer4.Models;
using FENBETO;

namespace ProViewer4.ViewModels
{
    [UnitContainer]
    public class WedgeViewModel : GalveTia.Sonar.ViewModel.WedgeViewModel
    {
        #region Data

        MainModel _mainModel;
        ProViewerViewModel _baseView;
        /// <summary>
        /// Starts true; the property only stores it and raises no notification.
        /// </summary>
        bool _isImageFiltered = true;
        bool _isImageMapPrecise = false;
        /// <summary>
        /// Filled by OnPingReceived through out parameters; _XRotation also drives GetRotation in
        /// heads-up mode.
        /// </summary>
        double _XRotation;
        double _YRotation;
        double _ZRotation;
        /// <summary>
        /// The user's choice alone; RealFilePanTiltVisible additionally requires a file sonar.
        /// </summary>
        bool _FilePanTiltVisible;
        /// <summary>
        /// Captured from StopRange and StartRange each time Recording changes, and reported in
        /// place of the live range while recording.
        /// </summary>
        double _RecordingMaximumRange;
        double _RecordingMinimumRange;
        bool _IsSonarUp;
        bool _IsHeadsUp;
        bool _IsFixedAngle;
        double _ImageAngle;

        #endregion

        #region Init

        /// <summary>
        /// Assigning IsSonarUp runs its setter, including RefreshImageExecute(false), before
        /// _mainModel and _baseView are assigned and before any handler is attached.
        /// </summary>
        public WedgeViewModel(MainModel mainModel, SonarViewModel ViewModel, ProViewer4.Models.SonarModel Model, IColorMapper ColorMapper, ProViewerViewModel baseView)
            : base(ViewModel, Model, ColorMapper)
        {
            IsSonarUp = true;
            _mainModel = mainModel;
            _baseView = baseView;
            _mainModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(mainModel_PropertyChanged);
            _mainModel.NewNavDataReceived += new EventHandler<NavDataEventArgs>(_mainModel_NewNavDataReceived);
            _baseView.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(baseView_PropertyChanged);
        }

        #endregion

        #region Events

        /// <summary>
        /// Maps application-level changes onto the properties of this view model that depend on
        /// them.
        /// </summary>
        public void baseView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // ShowPingRate reads the play state, so bindings to it must be told to
                // re-evaluate.
                case "PlayState":
                    RaisePropertyChanged(() => ShowPingRate);
                    break;

                // Snapshots the live range each time recording toggles. While recording,
                // MaximumRange and MinimumRange report these values, so range changes made
                // mid-recording do not change what is reported. Both are announced here.
                case "Recording":
                    _RecordingMaximumRange = StopRange.Internal;
                    _RecordingMinimumRange = StartRange.Internal;
                    RaisePropertyChanged(() => MaximumRange);
                    RaisePropertyChanged(() => MinimumRange);
                    break;
            }
        }

        /// <summary>
        /// Stores the latest navigation data and lets the base react through NavDataChanged.
        /// </summary>
        void _mainModel_NewNavDataReceived(object sender, NavDataEventArgs e)
        {
            _NavData = e.Data;
            NavDataChanged();
        }

        /// <summary>
        /// Only SonarRun is forwarded, under the same name, because this class exposes it as a
        /// pass-through property.
        /// </summary>
        void mainModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SonarRun":
                    RaisePropertyChanged(e.PropertyName);
                    break;
            }
        }

        /// <summary>
        /// These display defaults are assigned before base.SettingsInit runs.
        /// </summary>
        protected override void SettingsInit()
        {
            ShowRangeLabels = true;
            ShowRangeGrid = true;
            IsShowingMinRange = false;
            ShowDetectionLine = false;
            MeasurementEnabled = false;
            base.SettingsInit();
        }

        /// <summary>
        /// Pack URI of a XAML resource compiled into the ProViewer4 assembly.
        /// </summary>
        protected override string GetContentTopRightResource()
        {
            return "pack://application:,,,/ProViewer4;component/resources/SonarInfo.xaml";
        }

        protected override IEnumerable<DynamicWpfBindingInfo> GetContentTopRightBinding()
        {
            return null;
        }

        protected override string GetContentBottomRightResource()
        {
            return "pack://application:,,,/ProViewer4;component/resources/Info.xaml";
        }

        /// <summary>
        /// False when no pan/tilt unit object exists; otherwise it follows the unit's connection
        /// state.
        /// </summary>
        public bool PanTiltVisible
        {
            get
            {
                if (App.ApplicationViewModel.PT == null)
                    return false;

                return App.ApplicationViewModel.PT.IsConnected;
            }
        }

        protected override IEnumerable<DynamicWpfBindingInfo> GetContentBottomRightBinding()
        {
            return null;
        }

        protected override void OnImageComputed(IImage Image, bool NotFromSonarController)
        {
            // A frozen display still accepts images that did not come from the sonar controller.
            if (!App.ApplicationViewModel.FreezeImage || NotFromSonarController)
                base.OnImageComputed(Image, NotFromSonarController);


            Action a = () =>
            {
            };

            a.InvokeOnUiThread();
        }

        /// <summary>
        /// A new sonar clears stale navigation data and releases any image freeze, so the new
        /// sonar's images show.
        /// </summary>
        protected override void OnSonarChanged(IColorMapper ColorMapper, ISonar Sonar)
        {
            base.OnSonarChanged(ColorMapper, Sonar);
            _NavData = null;
            NavDataChanged();
            App.ApplicationViewModel.FreezeImage = false;
        }

        /// <summary>
        /// Connection-dependent and head-dependent properties are announced before the base
        /// handling runs.
        /// </summary>
        protected override void OnSonarConnected()
        {
            RaisePropertyChanged(() => IsFileSonarConnected);
            RaisePropertyChanged(() => IsNetworkSonarConnected);
            RaisePropertyChanged(() => IsSonarConnected);
            RaisePropertyChanged(() => ShowHeadName);
            RaisePropertyChanged(() => ShowHeadCenterFreq);
            RaisePropertyChanged(() => SonarModelName);
            RaisePropertyChanged(() => FirmwareVersion);
            RaisePropertyChanged(() => RealFilePanTiltVisible);
            base.OnSonarConnected();
        }

        protected override void OnSonarDisconnected()
        {
            RaisePropertyChanged(() => IsFileSonarConnected);
            RaisePropertyChanged(() => IsNetworkSonarConnected);
            RaisePropertyChanged(() => IsSonarConnected);
            RaisePropertyChanged(() => RealFilePanTiltVisible);
            base.OnSonarDisconnected();
        }

        #endregion

        #region Properties

        public ISonarController SonarRun { get { return _mainModel.SonarRun; } }

        public List<SonarInfo> SonarInfo { get; private set; }

        public ImageType ImageTypeToDisplay { get; set; }

        public bool IsImageFiltered
        {
            get { return _isImageFiltered; }
            set
            {
                    _isImageFiltered = value;
            }
        }

        public bool IsImageMapPrecise
        {
            get { return _isImageMapPrecise; }
            set
            {
                    _isImageMapPrecise = value;
            }
        }

        /// <summary>
        /// True when either a file or a network source is connected.
        /// </summary>
        public bool IsSonarConnected { get { return IsFileSonarConnected || IsNetworkSonarConnected; } }

        public bool IsFileSonarConnected { get { return _mainModel.IsConnectedFile; } }

        public bool IsNetworkSonarConnected { get { return _mainModel.IsConnectedNetwork; } }

        public void StopNonBlocking()
        {
            _mainModel.SonarRun.StopNonBlocking();
        }

        public bool ShowPingRate
        {
            get
            {
                // Shown for a network sonar, or for a file sonar only while playing frame by
                // frame. For example, a file in normal playback gives false.
                return !IsFileSonarConnected || App.ApplicationViewModel.PlayState == SonarPlayState.PlayingFrameByFrame;
            }
        }

        public bool ShowHeadName
        {
            get
            {
                // True only when the head's name differs from the sonar model name.
                if (Head == null || _Model == null)
                    return false;

                // none straight head connected?
                return !Head.HeadName.Equals(_SonarViewModel.SonarModelName);
            }
        }

        public bool ShowHeadCenterFreq
        {
            get
            {
                // Like ShowHeadName, but also requires the head name to be exactly "head".
                return Head != null
                    && !Head.HeadName.Equals(_SonarViewModel.SonarModelName)
                    && Head.HeadName.Equals("head");
            }
        }

        public string SonarModelName { get { return _SonarViewModel.SonarModelName; } }

        public string FirmwareVersion { get { return _SonarViewModel.FirmwareRevision; } }

        [UnitFactory("Temperature")]
        public Unit Temperature { get { return _SonarViewModel.Temperature; } }

        public bool HeadHasPreciseTransducerAngleSpecification { get; private set; }

        #endregion

        /// <summary>
        /// Runs the base handling first, then reads the positioner rotations. Rotation is raised
        /// too, because GetRotation reads _XRotation in heads-up mode.
        /// </summary>
        protected override void OnPingReceived(IPing ping)
        {
            base.OnPingReceived(ping);

            // physical rotation of sonar unit about its axises (not to be confused with obj translations)
            ping.GetPositionerRotations(out _XRotation, out _YRotation, out _ZRotation);

            RaisePropertyChanged(() => Rotation);
            RaisePropertyChanged(() => XRotation);
            RaisePropertyChanged(() => YRotation);
            RaisePropertyChanged(() => ZRotation);

            RaisePropertyChanged(() => Temperature);
        }

        /// <summary>
        /// Requires both the user flag and a connected file sonar, so it turns false on disconnect
        /// even while the flag stays set.
        /// </summary>
        public bool RealFilePanTiltVisible
        {
            get
            {
                return _FilePanTiltVisible && IsFileSonarConnected;
            }
        }

        public bool FilePanTiltVisible
        {
            get
            {
                return _FilePanTiltVisible;
            }
            set
            {
                // Both properties are raised because RealFilePanTiltVisible is derived from this
                // field.
                _FilePanTiltVisible = value;
                RaisePropertyChanged(() => FilePanTiltVisible);
                RaisePropertyChanged(() => RealFilePanTiltVisible);
            }
        }

        [UnitFactory("Distance")]
        public override GalveTia.Unit.Unit MaximumRange
        {
            get
            {   // sonar calls maxium range during recording handling

                // While recording, the snapshot taken when Recording last changed is returned,
                // wrapped as a distance unit.
                if (_baseView.Recording)
                    return this.assignPropertyUnit(_RecordingMaximumRange, () => MaximumRange);

                return base.MaximumRange;
            }
        }

        [UnitFactory("Distance")]
        public override GalveTia.Unit.Unit MinimumRange
        {
            get
            {
                // Same snapshot rule as MaximumRange, using the start range captured at the
                // toggle.
                if (_baseView.Recording)
                    return this.assignPropertyUnit(_RecordingMinimumRange, () => MinimumRange);

                return base.MinimumRange;
            }
        }

        /// <summary>
        /// Rotation values from the last ping, exposed as angle units.
        /// </summary>
        [UnitFactory("Angle")]
        public Unit XRotation { get { return this.assignPropertyUnit(_XRotation, () => XRotation); } }

        [UnitFactory("Angle")]
        public Unit YRotation { get { return this.assignPropertyUnit(_YRotation, () => YRotation); } }

        [UnitFactory("Angle")]
        public Unit ZRotation { get { return this.assignPropertyUnit(_ZRotation, () => ZRotation); } }

        public bool IsSonarUp 
        {
            get {
                return _IsSonarUp;
            }
            set {
                _IsSonarUp = value;
                RaisePropertyChanged(() => IsSonarUp);
                // Redraws the image so the new orientation takes effect immediately.
                RefreshImageExecute(false);
            }
        }

        public bool IsHeadsUp
        {
            get {
                return _IsHeadsUp;
            }
            set {
                _IsHeadsUp = value;
                RaisePropertyChanged(() => IsHeadsUp);
                RefreshImageExecute(false);
            }
        }

        public bool IsFixedAngle
        {
            get {
                return _IsFixedAngle;
            }
            set {
                _IsFixedAngle = value;
                RaisePropertyChanged(() => IsFixedAngle);
                RefreshImageExecute(false);
            }
        }

        public double ImageAngle
        {
            get {
                return _ImageAngle;
            }
            set {
                _ImageAngle = value;
                // Rotation is raised because GetRotation returns this angle when IsFixedAngle is
                // set.
                RaisePropertyChanged(() => Rotation);
                RaisePropertyChanged(() => ImageAngle);
            }
        }

        /// <summary>
        /// Precedence is fixed angle, then heads-up, then zero; IsSonarUp is not consulted. For
        /// example, a fixed angle with ImageAngle 30 gives 30 even in heads-up mode, and heads-up
        /// alone with an X rotation of 12 gives 12.
        /// </summary>
        protected override double GetRotation()
        {
            if (IsFixedAngle)
                return ImageAngle;

            if (IsHeadsUp)
                return _XRotation;

            // sonar is up or down with no rotation.
            return 0;
        }

        protected override string GetPingImageTooltip()
        {
            return base.GetPingImageTooltip();
        }

        #region Settings
        /// <summary>
        /// Copies the orientation and visibility choices into the default settings object before
        /// the base saves its own.
        /// </summary>
        public override void SaveSettings()
        {
            Properties.Settings.Default.ImageAngle = ImageAngle;
            Properties.Settings.Default.IsHeadsUp = IsHeadsUp;
            Properties.Settings.Default.IsSonarUp = IsSonarUp;
            Properties.Settings.Default.IsFixedAngle = IsFixedAngle;
            Properties.Settings.Default.FilePanTiltVisible = FilePanTiltVisible;
            base.SaveSettings();
        }

        /// <summary>
        /// Each assignment goes through its property setter. ImageAngle is restored first, and each
        /// of the three flag setters calls RefreshImageExecute(false), so the image is refreshed
        /// three times.
        /// </summary>
        public override void LoadSettings()
        {
            ImageAngle = Properties.Settings.Default.ImageAngle;
            IsHeadsUp = Properties.Settings.Default.IsHeadsUp;
            IsSonarUp = Properties.Settings.Default.IsSonarUp;
            IsFixedAngle = Properties.Settings.Default.IsFixedAngle;
            FilePanTiltVisible = Properties.Settings.Default.FilePanTiltVisible;
            base.LoadSettings();
        }
        #endregion

        private enum SonarLocationType { File, Net }
    }
}
