using System;
using System.Collections.Generic;
using GalveTia.Sonar.Interfaces;
using GalveTia.Wpf.Helpers;
using System.Windows;
using GalveTia.Sonar.FENBETO;
using System.Collections.Concurrent;
using System.Threading;
using Px = GalveTia.Sonar.FENBETO.ImageGeneratorThreadProxy;
using System.Diagnostics;

namespace GalveTia.Sonar.Model
{
    public class SonarModel : ObservableObject, IDisposable
    {
        #region Event Args Classes
        public class RangeThreadProperties
        {
            #region Public Methods

            public RangeThreadProperties()
            {
                this.RangeData = null;
                this.NavData = null;
                ExtraData = null;
            }
            
            /// <summary>
            /// RangeData and NavData are cloned, so later changes to the source do not reach this
            /// copy. ExtraData is not carried over.
            /// </summary>
            internal RangeThreadProperties(RangeThreadProperties src)
            {
                this.RangeData = src.RangeData == null ? null : src.RangeData.Clone();
                this.NavData = src.NavData == null ? null : src.NavData.Clone();
                ExtraData = null;
            }
            #endregion
        
            #region Public Properties
            public IRangeData RangeData
            {
                get;
                internal set;
            }
            public INavData NavData
            {
                get;
                internal set;
            }
            public Object ExtraData
            {
                get;
                set;
            }
            #endregion
        }

        public class TimingThreadProperties
        {
            #region Variables
            Queue<TimeSpan> _History;
            TimeSpan _Previous;
            TimeSpan _Last;
            #endregion
        
            #region Constructor
            internal TimingThreadProperties(TimeSpan initial)
            {
                _History = new Queue<TimeSpan>();
                AddToHistory(initial);
            }
            #endregion
        
            #region Internal Methods
            /// <summary>
            /// Only the last 10 timestamps are kept. Last is the gap to the previous timestamp; on
            /// the first call _Previous is still zero, so Last equals the initial value.
            /// </summary>
            internal void AddToHistory(TimeSpan item)
            {
                _Last = item - _Previous;
                _Previous = item;
                _History.Enqueue(_Previous);
                if (_History.Count > 10)
                {
                    _History.Dequeue();
                }
            }
            #endregion
        
            #region Public Properties
            public TimeSpan Last
            {
                get
                {
                    return _Last;
                }
            }
            #endregion
        
            #region Public Methods
            /// <summary>
            /// Mean gap between the kept timestamps, e.g. 0, 100 and 200 ms give (200 - 0) / 2 =
            /// 100 ms. Throws DivideByZeroException until a second timestamp has been added after
            /// the initial one.
            /// </summary>
            public TimeSpan Average()
            {
                if (_History.Count < 2)
                {
                    throw new DivideByZeroException();
                }
                return new TimeSpan((_Previous - _History.Peek()).Ticks / (_History.Count - 1));
            }

            #endregion
        }

        public class ImageThreadProperties
        {
            #region Public Methods
            public ImageThreadProperties()
            {
                Image = null;
                UseForDisplay = false;
            }
            /// <summary>
            /// Unlike the RangeThreadProperties copy, Image is the same object as in the source,
            /// not a clone. ExtraData starts as a boxed 0 here but as null in the default
            /// constructor.
            /// </summary>
            internal ImageThreadProperties(ImageThreadProperties src)
            {
                Image = src.Image;
                UseForDisplay = src.UseForDisplay;
                ExtraData = 0;
            }
            #endregion
        
            #region Public Properties
            public IImage Image
            {
                get;
                set;
            }
            public bool UseForDisplay
            {
                get;
                internal set;
            }
            public Object ExtraData
            {
                get;
                set;
            }
            #endregion
        }

        protected class AllProperties
        {
            #region Public Methods
            public AllProperties()
            {
            }
            #endregion
            
            #region Internal Methods
            /// <summary>
            /// All four fields go to null together.
            /// </summary>
            internal void Clear()
            {
                Range = null;
                ImageXy = null;
                ImageRTheta = null;
                this.ExtraData = null;
            }
            #endregion
        
            #region Public Fields
            public RangeThreadProperties Range;
            public ImageThreadProperties ImageXy;
            public ImageThreadProperties ImageRTheta;
            public Object ExtraData;
            #endregion
        }
        #endregion
        #region Variables
        /// <summary>
        /// Passed to the generator in place of a size to request an automatic one.
        /// </summary>
        protected const int kAutoImageWidth = -1;
        private readonly ImageGeneratorThreadProxy _Generator = new ImageGeneratorThreadProxy();
        private IHead _CurrentHead;
        private Dictionary<int, String> _AvailableHeads = new Dictionary<int, String>();
        private IPing _LastPing;
        private ISonar _Sonar;
        private object _LockObject;
        protected SonarController _SonarRun;
        private ushort _RangeDataThreshold = 100;
        private int _SonarImageHeight;
        private AllProperties _allProperties;
        /// <summary>
        ///   The radius in pixels of the output image.  This is proportional to the image resolution property.
        /// </summary>
        private int _SonarImageWidth;
        /// <summary>
        ///   The timer used to track sonar data arrival rate.
        /// </summary>
        Stopwatch _RunningTimer = Stopwatch.StartNew();
        /// <summary>
        ///   Current image resolution.
        /// </summary>
        private float _SonarImageRangeResolution;
        #endregion

        public SonarModel(SonarController SonarRun, IColorMapper ColorMapper)
        {
            _LockObject = new Object();
            _ColorMapper = ColorMapper;
            _SonarRun = SonarRun;
            _Sonar = SonarRun.Sonar;
         
            EnumHeads();
                        
            // This sets up _allProperties, which the calculation workers store their snapshots
            // into.
            RegisterSonarThreads(SonarRun);

            _CurrentHead = SonarRun.CurrentHead;

            // A controller without a current head is rejected, since the range resolution maths in
            // SetXYImageSize dereference the head.
            if (_CurrentHead == null)
            {
                throw new ArgumentException();
            }

            StartSonarRunListeners();
        }
        #region Event Handlers
        #region Sonar Event Handlers
        void SonarRun_PingReceived(object sender, PingEventArgs e)
        {
            // if anyone cares, let them know
            if (PingReceived != null)
            {
                // The sender passed on is the controller's, not this model.
                PingReceived(sender, e);
            }
        }

        void SonarRun_NavDataReceived(object sender, NavDataEventArgs e)
        {
            if (NavDataReceived != null)
            {
                NavDataReceived(sender, e);
            }
            OnNavDataReceived(e.ID, e.Data);
        }

        void SonarRun_Disconnected(object sender, StopEventArgs e)
        {
            // A null argument skips both the override and the public event.
            if (e == null)
            {
                return;
            }
            
            // The override runs before subscribers are told, so they already see the updated
            // IsSonarConnected.
            OnSonarDisconnected();

            if (SonarDisconnected != null)
            {
                SonarDisconnected(sender, e);
            }
        }

        void SonarRun_Connected(object sender, EventArgs e)
        {
            if (e == null)
            {
                return;
            }
            
            // OnSonarConnected refreshes Head before SonarConnected subscribers run.
            OnSonarConnected();

            if (SonarConnected != null)
            {
                SonarConnected(sender, e);
            }
        }
        void SonarRun_PingSync(object sender, PingSyncEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            
            OnPingSync(e.PreviousTime, e.CurrentTime);

            if (PingSync != null)
            {
                PingSync(sender, e);
            }
        }
        #endregion
        #endregion

        #region public API

        public virtual void RedrawImage(bool forceNewPing)
        {
            // Only a paused controller is redrawn here, and only after a ping has been exposed.
            if (_LastPing != null && _SonarRun != null && _SonarRun.IsPaused)
            {
                // force the last ping to be re-processed
                InternalRedrawImage(_LastPing, forceNewPing);
            }
        }

        protected void InternalRedrawImage(IPing ping, bool forceNewPing)
        {
            // With forceNewPing the ping is fetched again from the controller by number instead of
            // reprocessing the held object.
            if (forceNewPing)
            {
                _SonarRun.GetPing(ping.PingNumber, null);
            }
            else
            {
                _SonarRun.ProcessPing(ping, true, null);
            }
        }

        public bool IsRealTime
        {
            get
            {
                return _SonarRun.IsRealTime;
            }
            set
            {
                _SonarRun.IsRealTime = value;
                RaisePropertyChanged(() => IsRealTime);
            }
        }

        public double RefreshRate
        {
            get
            {
                return _RefreshRate;
            }
            set
            {
                _RefreshRate = value;
                // convert seconds to milli-seconds
                _SonarRun.RefreshRateMS = (int) (_RefreshRate*1000);
                RaisePropertyChanged(() => RefreshRate);
            }
        }

        public bool IsDelayingLivePings
        {
            get
            {
                return _IsDelayingLivePings;
            }
            set
            {
                _IsDelayingLivePings = value;
                _SonarRun.IsDelayingLivePings = _IsDelayingLivePings;
                RaisePropertyChanged(() => IsDelayingLivePings);
            }
        }

        public virtual void UpdateSonar(IColorMapper ColorMapper, SonarController SonarRun)
        {
            _ColorMapper = ColorMapper;
            OnUpdateSonar(ColorMapper, SonarRun);
        }

        protected virtual void RegisterSonarThreads(SonarController SonarRun)
        {
            // create a structure for holding persistent state of the calculated data
            _allProperties = new AllProperties();
            
            // SonarController.SonarThreadDelegate<T> is a delegate to the intialization or calculation worker threads

            // passed as second paramater to RegisterSonarCalculationThread, with the property it is intending to
            // modify passed by reference. 
        
            // multiple individual workers all complete before moving to the next task
            //
            // all workers completion it is safe to copy the temporary values to the persistant storage, then releases
            // the temporary and allows reading.  No more modifications are made to persistant storage until the next
            // iteration after the ping data has been exposed to subscribers.  The dissemination workers are the only 
            // risk of race conditions.  Actions or events triggered as a result of the dissemination thread could and
            // do call to destroy, regenerate, and reinitialize elements.  This results in availability errors of the 
            // expected output.  Therefore, the persistent output of the calculation task is required if the actions
            // performed during dissemination intent to modify block availabilty


            // Worker threads for modifing calculated data.
            SonarRun.RegisterSonarCalculationThread<RangeThreadProperties>("SonarModel.RangeCalculation", RangeDataCalculation, RangeDataExpose);


            SonarRun.RegisterSonarCalculationThread<ImageThreadProperties>("SonarModel.ImageXyCalculation", ImageXyCalculation, ImageXyExpose);
            SonarRun.RegisterSonarCalculationThread<ImageThreadProperties>("SonarModel.ImageRThetaCalculation", ImageRThetaCalculation, ImageRThetaExpose);


            // Worker threads for listeners and exposures
            // these get passed the persistant data after all of the other calculation threads have completed
            SonarRun.RegisterSonarCalculationThread<AllProperties>("SonarModel.ExposeAll", _allProperties, null, ExposeAllCalculatedData);
        }

        private void StartSonarRunListeners()
        {
            _SonarRun.Connected += SonarRun_Connected;
            _SonarRun.Disconnected += SonarRun_Disconnected;
            _SonarRun.PingReceived += SonarRun_PingReceived;
            _SonarRun.NavDataReceived += SonarRun_NavDataReceived;
            _SonarRun.PingSync += SonarRun_PingSync;
        }
        private void StopSonarRunListeners()
        {
            _SonarRun.Connected -= SonarRun_Connected;
            _SonarRun.Disconnected -= SonarRun_Disconnected;
            _SonarRun.PingReceived -= SonarRun_PingReceived;
            _SonarRun.NavDataReceived -= SonarRun_NavDataReceived;
            _SonarRun.PingSync -= SonarRun_PingSync;
        }

        protected virtual void OnUpdateSonar(IColorMapper ColorMapper, SonarController SonarRun)
        {
        
            // SonarController.SonarThreadDelegate<T> is a delegate to the intialization or calculation worker threads

            // passed as second paramater to RegisterSonarCalculationThread, with the property it is intending to
            // modify passed by reference.

            lock (_LockObject)
            {
                // Listeners come off the old controller before it is replaced, so its events no
                // longer reach this model.
                StopSonarRunListeners();

                _SonarRun = SonarRun;

                _Sonar = SonarRun.Sonar;
                _CurrentHead = SonarRun.CurrentHead;
                EnumHeads();

                RegisterSonarThreads(SonarRun);

                // keep aspect ratio for rtheta
                
                if(_SonarImageHeight != 0 && _SonarImageWidth != 0 && _CurrentHead != null)
                {
                    _SonarImageRangeResolution = (_CurrentHead.StopRange - _CurrentHead.StartRange)/_SonarImageHeight;
                }
                                
                StartSonarRunListeners();
                
                // The value is read from the controller, so it has to be raised again after the
                // controller changes.
                RaisePropertyChanged(() => IsPlaybackOneTime);
                
                // if anyone cares, let them know
                if (SonarChanged != null)
                {
                    SonarChanged(this, new SonarEventArgs(_Sonar, ColorMapper));
                }
            }
        }

        protected virtual void OnSonarConnected()
        {
            IsSonarConnected = true;
            _CurrentHead = _SonarRun.CurrentHead;
            RaisePropertyChanged(() => Head);
        }

        protected virtual void OnSonarDisconnected()
        {
            IsSonarConnected = false;
        }

        protected virtual void OnPingSync( double oldTime, double newTime)
        {
        }

        void EnumHeads()
        {
            // A new dictionary is built rather than the old one being cleared, so a dictionary
            // obtained earlier from AvailableHeads keeps the old heads. Keys run from 0 to
            // HeadCount - 1.
            _AvailableHeads = new Dictionary<int, string>();
            if (_Sonar != null)
            {
                for (var i = 0; i < _Sonar.HeadCount; i++)
                {
                    var head = _Sonar.GetHead(i);
                    _AvailableHeads.Add(i, head.HeadName);
                }
            }
            RaisePropertyChanged(() => AvailableHeads);
        }

        public IDictionary<int, string> AvailableHeads
        {
            get { return _AvailableHeads; }
        }

        protected virtual void OnNavDataReceived(String ID, INavData Data)
        {

        }


        public ISonar Sonar
        {
            get
            {
                return _Sonar;
            }
        }
        public IHead Head
        {
            get
            {
                return _CurrentHead;
            }
        }

        /// <summary>
        /// Rotation of the most recent ping.
        ///
        /// This is a value from 0 to 360 that indicates the aperture of the sonar head, and used by the view to correctly
        /// orient the display.  When the head is tilted 90 degrees left, 0 is the top, and 90 the right side of the image.
        /// </summary>
        public double PingImageRotation
        {
            get
            {
                return GetPingImageRotation();
            }
        }


        public Point PingRotationPoint { get; protected set; }


        /// <summary>
        /// Whether or not to show the detection line.
        /// </summary>
        public bool ShowDetectionLine
        {
            get
            {
                return _ShowDetectionLine;
            }
            set
            {
                _ShowDetectionLine = value;
                RaisePropertyChanged(() => ShowDetectionLine);
            }
        }

        /// <summary>
        /// Whether or not to show the smoothed image.  This will cause jaggies to be smoothed out of the output image.
        /// </summary>
        public bool IsImageSmoothFiltered
        {
            get
            {
                return _IsImageSmoothFiltered;
            }
            set
            {
                _IsImageSmoothFiltered = value;
                RaisePropertyChanged(() => IsImageSmoothFiltered);
            }
        }



        public ushort RangeDataThreshold
        {
            get
            {
                return _RangeDataThreshold;
            }
            set
            {
                _RangeDataThreshold = value;
                RaisePropertyChanged(() => RangeDataThreshold);
            }
        }

        public bool IsSonarConnected
        {
            get { return _IsSonarConnected; }
            protected set
            {
                _IsSonarConnected = value;
                RaisePropertyChanged(()=> IsSonarConnected);
            }
        }

        public bool IsPlaybackOneTime
        {
            get
            {
                return _SonarRun.IsPlaybackOneTime;
            }
            set
            {
                _SonarRun.IsPlaybackOneTime = value;
                RaisePropertyChanged(() => IsPlaybackOneTime);
            }
        }

         private void ChangeNetworkListenMode()
        {
            // All three flags are re-read after any one changes, so bindings pick up whatever the
            // controller did to the other two.
            RaisePropertyChanged(() => IsUsingTcp);
            RaisePropertyChanged(() => IsUsingUdpListen);
            RaisePropertyChanged(() => IsUsingUdpPoll);
        }

        public bool IsUsingTcp
        {
            get
            {
                return _SonarRun.IsUsingTcp;
            }
            set
            {
                _SonarRun.IsUsingTcp = value;
                ChangeNetworkListenMode();
            }
        }

        public bool IsUsingUdpListen
        {
            get
            {
                return _SonarRun.IsUsingUdpListen;
            }
            set
            {
                _SonarRun.IsUsingUdpListen = value;
                ChangeNetworkListenMode();
            }
        }


        public bool IsUsingUdpPoll
        {
            get
            {
                return _SonarRun.IsUsingUdpPoll;
            }
            set
            {
                _SonarRun.IsUsingUdpPoll = value;
                ChangeNetworkListenMode();
            }
        }

        /// <summary>
        ///   This method will set the current head based on the head number you pass into head_num.
        /// </summary>
        /// <param name = "head_num">The head number of the sonar.  This parameter cannot be greater than or equal to the
        ///   HeadCount</param>
        public void SetHead(int head_num)
        {
            // Sonar must be set. The head is only changed when GetHead returns one and a
            // controller is present.
            var head = Sonar.GetHead(head_num);
            if (head != null && _SonarRun != null)
            {
                _SonarRun.HeadIndex = head_num;
                _CurrentHead = _SonarRun.CurrentHead;
            }
        }

        /// <summary>
        /// height must be non-zero and a current head must be set, since the range span is divided
        /// by height.
        /// </summary>
        public void SetXYImageSize(int width, int height)
        {
            _SonarImageWidth = width;
            _SonarImageHeight = height;
            _SonarImageRangeResolution = (_CurrentHead.StopRange - _CurrentHead.StartRange) / height;
        }


        /// <summary>
        /// Whether or not to show the XYImage, or the R-Theta image.  This feature simply turns on and off the XY
        /// image generation.  Setting this to true will cause XYImage to be generated and passed on through
        /// ImageDataReceived.
        /// </summary>
        public bool UseXyForDisplay
        {
            get
            {
                return _UseXy;
            }
            set
            {
                _UseXy = value;
                RaisePropertyChanged(() => UseXyForDisplay);
            }
        }

        #endregion

        #region Public Methods

        public virtual double GetPingImageRotation()
        {
            return 0.0;
        }

        public virtual double GetRotationOffset()
        {
            return 0.0;
        }
        public virtual void SetRotationOffset(double Rotation)
        {

        }

        public virtual String GetRotationOffsetText()
        {
            return String.Empty;
        }

        public virtual bool UseRotationOffset()
        {
            return false;
        }


        #endregion

        #region SonarRun Thread Callbacks

        // these are the sonar thread update handlers



        // one thread handler for calculateing the XYImage
        protected virtual void ImageXyCalculation(ref ImageThreadProperties properties, IPing ping, bool external)
        {
            properties.Image = null;


            // X-Y Image

            if (_SonarImageWidth != 0 && _SonarImageHeight != 0)
            {
                // The same _Generator is configured by all three calculation workers, so each one
                // sets size and filter right before its own call.
                _Generator.SetXYImageSize(_SonarImageWidth, _SonarImageHeight);
            }
            else
            {
                // kAutoImageWidth (-1) is passed for both width and height while no size has been
                // set, so the generator chooses the size.
                _Generator.SetXYImageSize(kAutoImageWidth, kAutoImageWidth);
            }

            _Generator.SetImageFilterFlags(IsImageSmoothFiltered ? ImageFilter.Smooth : ImageFilter.None);
            // Only one of the two image workers produces an image, chosen by UseXyForDisplay. The
            // other leaves Image null, but both still store a snapshot. The flag is read once, as
            // the UI thread may switch it meanwhile.
            bool useXyForDisplay = UseXyForDisplay;
            if (useXyForDisplay)
            {
                properties.Image = _Generator.GetImageXY(ping, _ColorMapper);
            }
            else
            {
                properties.Image = null;
            }
            properties.UseForDisplay = useXyForDisplay;

            if (useXyForDisplay)
            {
                // The origin is a fraction of the image size, e.g. OriginCol 400 in an 800 pixel
                // wide image gives 0.5. The casts to double keep it from rounding down to 0.
                PingRotationPoint = new Point((double)properties.Image.OriginCol / properties.Image.Width, (double)properties.Image.OriginRow / properties.Image.Height );                
            }

            if (_allProperties != null)
            {
                lock ( _allProperties)
                {
                    // A copy is stored rather than properties itself. The copy shares the same
                    // Image object.
                    _allProperties.ImageXy = new ImageThreadProperties(properties);
                }
            }
    
        }

        // one thread handler for exposing the XYImage
        protected virtual void ImageXyExpose(ref ImageThreadProperties properties, IPing ping, bool external)
        {
            if (UseXyForDisplay)
            {
                // The change is raised here rather than in the calculation worker, so bindings see
                // the new point together with the image.
                RaisePropertyChanged(() => PingRotationPoint);
            }
            
            if (properties.Image != null && ImageDataReceived != null)
            {            
                ImageDataReceived(this, new ImageEventArgs( properties, ping, external));
            }
            // Both expose workers record the ping, so RedrawImage replays the most recently
            // exposed one.
            _LastPing = ping;
        }

        // new thread handler for calculateing the RThetaImage
        protected virtual void ImageRThetaCalculation(ref ImageThreadProperties properties, IPing ping, bool external)
        {
            properties.Image = null;


            // R-Theta Image

            if (_SonarImageWidth != 0 && _SonarImageRangeResolution != 0.0)
            {
                _Generator.SetRThetaImageWidth(_SonarImageWidth);
                _Generator.SetRangeResolution(_SonarImageRangeResolution);
            }
            else
            {
                _Generator.SetRThetaImageWidth(kAutoImageWidth);
                _Generator.SetAutoRangeResolution();
            }

            _Generator.SetImageFilterFlags(IsImageSmoothFiltered ? ImageFilter.Smooth : ImageFilter.None);
            // Mirrors the XY worker: an image is produced only when the XY view is off.
            if (!UseXyForDisplay)
            {
                properties.Image = _Generator.GetImageRTheta(ping, _ColorMapper);
            }
            properties.UseForDisplay = !UseXyForDisplay;
            if (_allProperties != null)
            {
                lock (_allProperties)
                {
                    _allProperties.ImageRTheta = new ImageThreadProperties(properties);
                }
            }
        }

        // new thread handler for expose the RThetaImage
        protected virtual void ImageRThetaExpose(ref ImageThreadProperties properties, IPing ping, bool external)
        {
            if (properties.Image != null && ImageDataReceived != null)
            {
                ImageDataReceived(this, new ImageEventArgs( properties, ping, external));
            }
            _LastPing = ping;
        }


        // one thread handler for calculating the detection line points, found in RangeDataArgs
        protected virtual void RangeDataCalculation(ref RangeThreadProperties properties, IPing ping, bool external)
        {
            if (ShowDetectionLine)
            {
                properties.RangeData = null;

                // Range data (detection line)
                _Generator.SetRangeDataThreshold(_RangeDataThreshold);
                // Unlike the R-Theta worker, there is no automatic fallback here: without a set
                // height and resolution the shared generator keeps the width and resolution from
                // its last call.
                if (_SonarImageHeight != 0 && _SonarImageRangeResolution != 0.0)
                {
                    _Generator.SetRThetaImageWidth(_SonarImageWidth);
                    _Generator.SetRangeResolution(_SonarImageRangeResolution);
                }
                properties.RangeData = _Generator.GetRangeData(ping);
                properties.RangeData.GetRanges();


                if (ping.HasNavData)
                {
                    // The nav data is copied per ping, so the published properties do not share it
                    // with the ping.
                    properties.NavData = ping.NavDataCopy;
                }
                else
                {
                    properties.NavData = null;
                }
            }

            // detection line depends on XY image production, therefore it must be done after XY image properties
            // have been taken.  this will either copy the values that were calcualted by a previous thread, 
            // or overwrite it with new values.  One or the other must be the case.  And detection line needs both.

            if (_allProperties != null)
            {
                lock (_allProperties)
                {
                    // This also runs when the detection line is off, so the copy then carries
                    // whatever RangeData and NavData the previous call left in properties.
                    _allProperties.Range = new RangeThreadProperties(properties);
                }
            }


        }

        // one thread handler for exposing the detection line points, found in RangeDataArgs.  call last    
        protected virtual void RangeDataExpose(ref RangeThreadProperties properties, IPing ping, bool external)
        {
            // ShowDetectionLine is checked again at expose time, so turning it off between
            // calculation and expose stops publication.
            if (ShowDetectionLine && properties.RangeData != null && RangeDataReceived != null)
            {                
                RangeDataReceived(this, new RangeEventArgs( properties));
            }
        }


        // each of the invidividual responibilities and representations is worked
        // separately on the free threads.  then they are dispatched if required??
        protected virtual void ExposeAllCalculatedData(ref AllProperties prop, IPing ping, bool external)
        {
            // move persistent data to non-persistent storage.
            if (_allProperties == null)
            {
                lock (prop)
                {
                    _allProperties = prop;
                }
            }

            if (AllSonarDataCalculated != null)
            {
                // The handlers run while prop is locked, and prop is the same object the
                // calculation workers lock to store their snapshots, so a slow handler holds up
                // those stores.
                lock (prop)
                {
                    AllSonarDataCalculated(this, new AllSonarDataCalculatedEventArgs(prop.ImageRTheta, prop.ImageXy, prop.Range, ping,prop.ExtraData));
                }
            }

            // release non-persistant storage;
            lock (prop)
            {
                // After this the Range, ImageXy, ImageRTheta and ExtraData fields are null, so
                // AllSonarDataCalculated handlers must take what they need during the call and not
                // hold on to the AllProperties object.
                prop.Clear();
            }
        }
        #endregion




        #region IDisposable
        /// <summary>
        ///   The IDisposable Dispose method to cleanup this instance of the FENBETO object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed;

        /// <summary>
        ///   Protected Dispose method.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            // The flag is set before the generator is disposed, so a second call returns without
            // disposing it again. The controller's events no longer reach this model.
            _disposed = true;
            lock (_LockObject)
            {
                StopSonarRunListeners();
            }
            _Generator.Dispose();
        }
        #endregion
        #region Events
        /// <summary>
        ///   The event to be fired when the sonar has been connected.
        /// </summary>
        public event EventHandler<EventArgs> SonarConnected;

        /// <summary>
        ///   The event to be fired when the sonar has been disconnected.
        /// </summary>
        public event EventHandler<StopEventArgs> SonarDisconnected;

        /// <summary>
        ///   Event called when the sonar controller has been replaced.
        /// </summary>
        public event EventHandler<SonarEventArgs> SonarChanged;

        /// <summary>
        ///   Event triggered when a ping is synced to a specified date and time.
        /// </summary>
        public event EventHandler<PingSyncEventArgs> PingSync;

        /// <summary>
        ///   Event called when range data has been received.
        /// </summary>
        public event EventHandler<RangeEventArgs> RangeDataReceived;

        /// <summary>
        ///   Event called when an image is received.
        /// </summary>
        public event EventHandler<ImageEventArgs> ImageDataReceived;

        /// <summary>
        ///   Fired when a new ping packet is received from the Sonar
        /// </summary>
        public event EventHandler<PingEventArgs> PingReceived;

        /// <summary>
        ///   Fired when a new nav data packet is received from the Sonar.
        /// </summary>
        public event EventHandler<NavDataEventArgs> NavDataReceived;


        public event EventHandler<AllSonarDataCalculatedEventArgs> AllSonarDataCalculated;

        #endregion


        private IColorMapper _ColorMapper;
        double _RefreshRate;
        bool _IsDelayingLivePings;
        private bool _ShowDetectionLine;
        private bool _IsImageSmoothFiltered;

        bool _UseXy = true;
        bool _IsSonarConnected;
    }
}
