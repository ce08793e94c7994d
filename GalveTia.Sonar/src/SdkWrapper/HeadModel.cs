using System;
using System.Threading;
using GalveTia.Sonar.Interfaces;
using GalveTia.Unit;
using ZALVENOR;
using Head = ZALVENOR.Head;

namespace GalveTia.Sonar.SdkWrapper
{
	/// <summary>
	/// This class wraps the ZALVENOR. Head instance and presents it to C#
	/// in a way that integrates nicely with C# and WPF.
	/// </summary>
	public sealed class HeadModel : IHead, IDisposable
	{
        /// <summary>
        /// SDK errors with this return code are rethrown as TimeoutException by the ping getters;
        /// all other SDK errors propagate unchanged.
        /// </summary>
        private const int SdkTimeoutReturnCode = 18;

		private Head _Sdk;
        private int _Incarnation;
        private readonly int _HeadId;
        private string _BackupHeadName;
        private string _BackupPanTiltManufacturer;
        private string _BackupPanTiltModel;
        /// <summary>
        /// Only Reconnect takes the write lock, to replace _Sdk. Every other member takes the read
        /// lock, including setters, because they change head settings but never the _Sdk reference.
        /// Recursion is allowed so a member can call another locked member on the same thread.
        /// </summary>
        private readonly ReaderWriterLockSlim _SdkLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private float _MinStartStopDistance = 0;

        internal HeadModel(Head sdk, int headId)
		{
			_Sdk = sdk;
		    _HeadId = headId;
            // Starts at 1 and goes up by one on each Reconnect, so a consumer can compare against
            // a value it saved earlier.
            _Incarnation = 1;
		}

        #region Implicit Cast

        /// <summary>
        /// Assign to native class directly instead of wrapper class
        /// </summary>
		public static implicit operator Head(HeadModel model)
		{
		    // Returns the native head current at this moment. A later Reconnect disposes that
		    // instance, so callers should not keep the returned reference across a reconnect.
		    model._SdkLock.EnterReadLock();
		    try
		    {
		        return model._Sdk;
		    }
		    finally
		    {
		        model._SdkLock.ExitReadLock();
		    }
		}

        #endregion

        /// <summary>
        /// Reconnect to the sonar head identified by the head id. Copy over
        /// all properties the user set previously which should not be determined
        /// by the front end. Usually because they are sitation specific like
        /// pan and tilt parameter tunings.
        /// </summary>
        /// <remarks>
        /// This implementation has some race conditions with PutPing and GetPing
        /// but it seems to be infrequent. For example, imagine calling PutPing right
        /// after we disposed of the old head instance but before the new one is
        /// assigned. Adding a lock on every GetPing and PutPing call might kill
        /// performance.
        /// </remarks>
        /// <param name="sonar">The object that created this head to begin with</param>
        public void Reconnect(ISonar sonar)
        {
            // Asks the owning sonar for a fresh wrapper of the same head id and takes over its
            // native head. The settings are applied before the swap, so this wrapper keeps serving
            // the old head until then.
            var head = (HeadModel)sonar.GetHead(_HeadId);
            var sdk = (Head)head;

            // A setter that throws leaves the new native head unused, so it is released here.
            try
            {
                // Only settings that were assigned through this wrapper have a backup value. Anything
                // never set keeps the new head's own default.
                if(_BackupDynamicPowerManagement.HasValue)
                    sdk.SetDynamicPowerManagement(_BackupDynamicPowerManagement.Value);
                if(_BackupFluidType.HasValue)
                    sdk.SetFluidType((ZALVENOR.FluidType)_BackupFluidType.Value);
                if(_BackupGainAdjustment.HasValue)
                    sdk.SetGainAdjustment(_BackupGainAdjustment.Value);
                if(_BackupHeadName != null)
                    sdk.SetHeadName(_BackupHeadName);
                if(_BackupMountSide.HasValue)
                    sdk.SetMountSide((ZALVENOR.MountSide)_BackupMountSide.Value);
                if(_BackupMountType.HasValue)
                    sdk.SetMountType((ZALVENOR.MountType)_BackupMountType.Value);
                if (_BackupMRUTimeOffset.HasValue)
                    sdk.SetMRUTimeOffset(_BackupMRUTimeOffset.Value);
                // The elbow offset, manufacturer and model are applied through the new wrapper's
                // setters. The SDK sets all three together, and each setter reads the other two from
                // the new head. Applying them one by one therefore keeps whichever values were never
                // backed up.
                if(_BackupPanTiltElbowOffset.HasValue)
                    head.PanTiltElbowOffset = _BackupPanTiltElbowOffset.Value;
                if(_BackupPanTiltManufacturer != null)
                    head.PanTiltManufacturer = _BackupPanTiltManufacturer;
                if(_BackupPanTiltModel != null)
                    head.PanTiltModel = _BackupPanTiltModel;
                if(_BackupPingInterval.HasValue)
                    sdk.SetPingInterval(_BackupPingInterval.Value);
                if(_BackupPoleLandmarkBearing.HasValue)
                    sdk.SetPoleLandmarkBearing(_BackupPoleLandmarkBearing.Value);
                if(_BackupSoundSpeed.HasValue)
                    sdk.SetSoundSpeed(_BackupSoundSpeed.Value);
                // The start and stop ranges go straight to the SDK, without the MinStartStopDistance
                // check that the StartRange and StopRange setters apply.
                if(_BackupStartRange.HasValue)
                    sdk.SetStartRange(_BackupStartRange.Value);
                if(_BackupStopRange.HasValue)
                    sdk.SetStopRange(_BackupStopRange.Value);
                if(_BackupTVGSlope.HasValue)
                    sdk.SetTVGSlope(_BackupTVGSlope.Value);
                if (_BackupAlternatePingModeEnabled.HasValue)
                    sdk.SetAlternatePingModeEnabled(_BackupAlternatePingModeEnabled.Value);
            }
            catch
            {
                sdk.Dispose();
                throw;
            }

            // The write lock waits until every reader has left. No getter, setter or ping call can
            // then be using the old head while it is disposed and replaced.
            _SdkLock.EnterWriteLock();
            try
            {
                _Sdk.Dispose();
                // Incarnation is read without the lock, so a reader may see the new count slightly
                // before or after _Sdk changes.
                ++_Incarnation;
                _Sdk = sdk;
            }
            finally
            {
                _SdkLock.ExitWriteLock();
            }
        }

        #region IHead properties

        /// <summary>
        /// How many times this head has been instantiated. If this value changes
        /// the image generator needs to be recreated.
        /// </summary>
        public int Incarnation
        {
            get { return _Incarnation; }
        }

        /// <summary>
        /// Average frequency, not fundamental frequency
        /// </summary>
        public int CenterFreq
        {
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.CenterFreq;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// To enable/disable Dynamic Power Management (DPM)
        /// </summary>
        private bool? _BackupDynamicPowerManagement = null;
        public bool DynamicPowerManagement 
        {
            get 
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.DynamicPowerManagement;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            set
            {
                _SdkLock.EnterReadLock();
                try
                {
                    _Sdk.SetDynamicPowerManagement(value); 
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
                // The backup is stored only after the SDK call returns. If the SDK throws, the
                // previous backup stays, and Reconnect re-applies that older value.
                _BackupDynamicPowerManagement = value;
            }
        }

        /// <summary>
        /// The type of fluid being sampled (fresh or salt) for adjusting sound speed
        /// </summary>
        private Fluid? _BackupFluidType = null;
        public Fluid FluidType 
        {
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    // The SDK value is cast to Fluid here, while the setter passes the Fluid
                    // straight to the SDK.
                    return (Fluid)_Sdk.FluidType;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            set
            {
                _SdkLock.EnterReadLock();
                try
                {
                    _Sdk.SetFluidType((ZALVENOR.FluidType)value);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
                _BackupFluidType = value;
            }
        }

        /// <summary>
        /// The global gain factor applied to the pings returned by this head
        /// </summary>
        private float? _BackupGainAdjustment = null;
        public float GainAdjustment 
        {
            get 
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.GainAdjustment;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            set
            {
                _SdkLock.EnterReadLock();
                try
                {
                    _Sdk.SetGainAdjustment(value);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
                _BackupGainAdjustment = value;
            }
        }
		
        /// <summary>
        /// Retrieves the pan and tilt mount offsets
        /// </summary>
        public void GetPanTiltMountOffsets(
            out float tiltElbowVerticalOffset,
            out float tiltElbowHorizontalOffset,
            out float panRotationOffset,
            out float tiltRotationOffset,
            out int verticalInverted)
        {
            _SdkLock.EnterReadLock();
            try
            {
                _Sdk.GetPanTiltMountOffsets(
                    out tiltElbowVerticalOffset,
                    out tiltElbowHorizontalOffset,
                    out panRotationOffset,
                    out tiltRotationOffset,
                    out verticalInverted);
            }
            finally
            {
                _SdkLock.ExitReadLock();
            }
        }

        public IPing GetPing(int ping_num)
        {
            try
            {
                _SdkLock.EnterReadLock();
                try
                {
                    // The ping keeps a reference to this wrapper, not to the native head, so it
                    // follows later reconnects.
                    return new PingModel(_Sdk.GetPing(ping_num), this);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            catch (SdkException e)
            {
                // Only the timeout code is translated, so callers can catch TimeoutException
                // without depending on SdkException.
                if (e.ReturnCode == SdkTimeoutReturnCode)
                    throw new TimeoutException("GetPing", e);
                throw;
            }
        }

        /// <summary>
        /// Unlike GetPing, SDK timeouts here are not translated and reach the caller as
        /// SdkException.
        /// </summary>
        public IPing GetPingMetadataOnly(int ping_num)
        {
            _SdkLock.EnterReadLock();
            try
            {
                return new PingModel(_Sdk.GetPingMetadataOnly(ping_num), this);
            }
            finally
            {
                _SdkLock.ExitReadLock();
            }

        }

        public IPing GetPingMulticast(int ping_num)
        {
            try
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return new PingModel(_Sdk.GetPingMulticast(ping_num), this);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            catch (SdkException e)
            {
                if (e.ReturnCode == SdkTimeoutReturnCode)
                    throw new TimeoutException("GetPingMulticast", e);
                throw;
            }
        }

        public IPing ListenForPingMulticast()
        {
            try
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return new PingModel(_Sdk.ListenForPingMulticast(), this);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            catch (SdkException e)
            {
                if (e.ReturnCode == SdkTimeoutReturnCode)
                    throw new TimeoutException("ListenForPingMulticast", e);
                throw;
            }
        }
        		
        /// <summary>
        /// Unique ID of this head
        /// </summary>
        public int HeadID
        {
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.HeadID;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
        }
        		
        public float HeadingOffset
		{ 
			get 
			{
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.HeadingOffset;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
			}
		}
        
        /// <summary>
        /// A string attribute for the head that is persistent over reconnects.
        /// </summary>
        public string HeadName
        {
            get 
            { 
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.HeadName;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            set
            {
                _SdkLock.EnterReadLock();
                try
                {
                    _Sdk.SetHeadName(value);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
                // The backup is recorded even if the value is null, but Reconnect re-applies the
                // name only when it is non-null.
                _BackupHeadName = value;
            }
        }
        /// <summary>
        /// Maximum valid range in meters for this SONAR device 
        /// </summary>
        public float MaximumRange
		{
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.MaximumRange;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
		}

        /// <summary>
        /// Minimum valid range in meters for this SONAR device
        /// </summary>
		public float MinimumRange
		{ 
			get 
			{
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.MinimumRange;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
			}
		}

        /// <summary>
        /// The mount side of the sonar (port, starboard, etc.)
        /// </summary>
        private MountSideFlags? _BackupMountSide = null;
        public MountSideFlags MountSide 
        {
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return (MountSideFlags)_Sdk.MountSide;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            set
            {
                _SdkLock.EnterReadLock();
                try
                {
                    _Sdk.SetMountSide((ZALVENOR.MountSide)value);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
                _BackupMountSide = value;
            }
        }

        /// <summary>
        /// The mount type of the sonar (fixed/pole, Gemini, etc.)
        /// </summary>
        private MountTypeFlags? _BackupMountType = null;
        public MountTypeFlags MountType 
        {
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return (MountTypeFlags)_Sdk.MountType;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            set 
            {
                _SdkLock.EnterReadLock();
                try
                {
                    _Sdk.SetMountType((ZALVENOR.MountType)value);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
                _BackupMountType = value;
            }
        }

        /// <summary>
        /// MRU timer offset
        /// </summary>
        private int? _BackupMRUTimeOffset = null;
        public int MRUTimeOffset 
        {
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.MRUTimeOffset;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            set 
            {
                _SdkLock.EnterReadLock();
                try
                {
                    _Sdk.SetMRUTimeOffset(value);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
                _BackupMRUTimeOffset = value;
            }
        }

        /// <summary>
        /// The fixed pan and tilt elbow offset. Units are undefined. This can change in the future.
        /// </summary>
        private float? _BackupPanTiltElbowOffset = null;
        public float PanTiltElbowOffset {
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.PanTiltElbowOffset;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            set
            {
                _SdkLock.EnterReadLock();
                try
                {
                    // The SDK sets manufacturer, model and elbow offset as one call, so the
                    // current manufacturer and model are read back to leave them unchanged.
                    _Sdk.SetPanTiltAttributes(_Sdk.PanTiltManufacturer, _Sdk.PanTiltModel, value);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
                _BackupPanTiltElbowOffset = value;
            }
        }
        
        /// <summary>
        /// A string attribute for the pan and tilt that is persistent over reconnects.
        /// </summary>
        public string PanTiltManufacturer 
        {
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.PanTiltManufacturer;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            set
            {
                _SdkLock.EnterReadLock();
                try
                {
                    // Keeps the current model and elbow offset while replacing only the
                    // manufacturer.
                    _Sdk.SetPanTiltAttributes(value, _Sdk.PanTiltModel, _Sdk.PanTiltElbowOffset);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
                _BackupPanTiltManufacturer = value;
            }
        }
        
        /// <summary>
        /// A string attribute for the pan and tilt that is persistent over reconnects.
        /// </summary>
        public string PanTiltModel 
        {
            get 
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.PanTiltModel;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            set
            {
                _SdkLock.EnterReadLock();
                try
                {
                    // Keeps the current manufacturer and elbow offset while replacing only the
                    // model.
                    _Sdk.SetPanTiltAttributes(_Sdk.PanTiltManufacturer, value, _Sdk.PanTiltElbowOffset);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
                _BackupPanTiltModel = value;
            }
        }
        
        /// <summary>
        /// How many pings the driver has read from the sonar. Does not measure
        /// pings accepted by the GUI because they are not counted here.
        /// </summary>
        public int PingCount
        {
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.PingCount;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
        }
       
        /// <summary>
        /// The number of milli-seconds the sonar guarantees to listen for acoustic reflections between
        /// transmissions (pings). You can lower this value to speed up the overall data GetPing
        /// rate but that will limit the maximum range you can cover.
        /// </summary>
        private int? _BackupPingInterval = null;
        public int PingInterval
        {
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.PingInterval;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            set 
            {
                _SdkLock.EnterReadLock();
                try
                {
                    _Sdk.SetPingInterval(value);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
                _BackupPingInterval = value;
            }
        }        
        /// <summary>
        /// The absolute compass bearing (angle to landmark) when identifying a known landmark.
        /// This value can be used later to extract the head offsets during a mount.
        /// </summary>
        private float? _BackupPoleLandmarkBearing = null;
        public float PoleLandmarkBearing 
        {
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.PoleLandmarkBearing;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            set 
            {
                _SdkLock.EnterReadLock();
                try
                {
                    _Sdk.SetPoleLandmarkBearing(value);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
                _BackupPoleLandmarkBearing = value;
            }
        }
        
        /// <summary>
        /// The speed of sound (e.g. for fresh answer is 1484)
        /// </summary>
        private int? _BackupSoundSpeed = null;
        public int SoundSpeed
        {
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.SoundSpeed;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            set
            {
                _SdkLock.EnterReadLock();
                try
                {
                    _Sdk.SetSoundSpeed(value);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
                _BackupSoundSpeed = value;
            }
        }

        /// <summary>
        /// The user's desired range in meters which corresponds to the first pixel index (row index 0, not zero Latitude)
        /// </summary>
        private float? _BackupStartRange = null;
        public float StartRange
        {
			get 
			{
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.StartRange;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
			}
			set
            {
                _SdkLock.EnterReadLock();
                try
                {
                    // The new start must be strictly less than the current stop minus
                    // MinStartStopDistance, or it is silently ignored and the backup stays
                    // unchanged. Example: stop 10 and distance 0.5 accept 9.4 but ignore 9.5.
                    if (value < _Sdk.StopRange - _MinStartStopDistance)
                    {
                        _Sdk.SetStartRange(value);
                        _BackupStartRange = value;
                    }
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// The user's desired range in meters which corresponds to the last pixel
        /// index (row index px_per_range-1, not the max latitude of the lens)
        /// </summary>
        private float? _BackupStopRange = null;
        public float StopRange
        {
			get 
			{
                _SdkLock.EnterReadLock();
                try
                {
				    return _Sdk.StopRange;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
			}
			set
            {
                _SdkLock.EnterReadLock();
                try
                {
					// The new stop must be strictly greater than the current start plus
					// MinStartStopDistance, or it is silently ignored. Example: start 2 and
					// distance 0.5 accept 2.6 but ignore 2.5. Raising the start first can
					// therefore block a later stop change.
					if (value > _Sdk.StartRange + _MinStartStopDistance)
					{
                        _Sdk.SetStopRange(value);
                        _BackupStopRange = value;
                    }
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
        }
		
		/// <summary>
		/// Defaults to 0, which still forbids equal start and stop. It is not locked, not backed up
		/// and not checked for negative values.
		/// </summary>
		public float MinStartStopDistance
		{
			get { return _MinStartStopDistance; }
			set { _MinStartStopDistance = value; }
		}

        /// <summary>
        /// The slope parameter used internally by SDK
        /// </summary>
        private float? _BackupTVGSlope = null;
        public float TVGSlope 
        {
            get 
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.TVGSlope;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            set
            {
                _SdkLock.EnterReadLock();
                try
                {
                    _Sdk.SetTVGSlope(value);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
                _BackupTVGSlope = value;
            }
        }

        /// <summary>
        /// Does this SONAR head support a special alternating ping mode for
        /// image registration purposes
        /// </summary>
        public bool SupportsAlternatePingMode
        {
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.SupportsAlternatePingMode;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Transmit nothing but high-frequecy then nothing but low-frequency then repeat.
        /// This renders all regions in the FOV in both frequencies before they are
        /// repeated. Useful for calibrating video and image overlays.
        /// </summary>
        private bool? _BackupAlternatePingModeEnabled = null;
        public bool AlternatePingModeEnabled 
        {
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.AlternatePingModeEnabled;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
            set
            {
                _SdkLock.EnterReadLock();
                try
                {
                    _Sdk.SetAlternatePingModeEnabled(value);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
                _BackupAlternatePingModeEnabled = value;
            }
        }

        /// <summary>
        /// Number of acoustics sensors in the head
        /// </summary>
        public int TransducerCount 
        {
            get
            {
                _SdkLock.EnterReadLock();
                try
                {
                    return _Sdk.TransducerCount;
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
        }

        #endregion

        /// <summary>
        /// The generator is built on this wrapper. It should be recreated when Incarnation changes.
        /// </summary>
        public IImageGenerator CreateImageGenerator()
        {
            _SdkLock.EnterReadLock();
            try
            {
                return new ImageGeneratorModel(this);
            }
            finally
            {
                _SdkLock.ExitReadLock();
            }
        }

        public void PutPing(IPing ping)
        {
            // Pings that are not PingModel instances are dropped without error.
            var pingModel = ping as PingModel;
            if (pingModel != null)
            {
                _SdkLock.EnterReadLock();
                try
                {
                    _Sdk.PutPing(pingModel);
                }
                finally
                {
                    _SdkLock.ExitReadLock();
                }
            }
        }

        #region IDisposable
		
		/// <summary>
		/// Disposes only the native head current at this moment. The lock is neither taken nor
		/// disposed.
		/// </summary>
		public void Dispose()
		{
            _Sdk.Dispose();
		}
		
        #endregion
    }
}
