/*
 * Wraps a ZALVENOR.Sonar SDK object behind the ISonar interface and routes every SDK call through
 * one per-instance lock. That lock also guards swapping the SDK object, which Reopen does after a
 * successful reopen. Open stores the connection type and parameters that Reopen later reuses, so
 * Open must come first. Some members fall back for file-backed sonars: they return false, ignore
 * the set, or hand back a mock object. Temperature is read on request and cached, so
 * GetTemperature never touches the SDK.
 */
using System;
using GalveTia.Sonar.Interfaces;
using GalveTia.Sonar.Mock;
using GalveTia.Unit;
using GalveTia.Unit.Attributes;
using ZALVENOR;

namespace GalveTia.Sonar.SdkWrapper
{
    public sealed class SonarModel : ISonar, IDisposable
    {
        /// <summary>
        /// Runs once before the type is first used, so the SDK is initialised and logging goes to
        /// stdout at Status level before any instance exists.
        /// </summary>
        static SonarModel()
        {
            SDK.Init();
            Logger.SetTarget("stdout");
            Logger.SetLevel(LogLevel.Status);
        }

        private readonly object _SdkLock = new object();
        private ZALVENOR.Sonar _Sdk;
        private String _CurType;
        private String _CurTypeParams;
        private bool _Opened;
        private Checked<float> _CachedTemperature = new Checked<float>();

        /// <summary>
        /// Reads the current SDK object under the lock because Reopen may replace it; a null
        /// wrapper converts to null.
        /// </summary>
        public static implicit operator ZALVENOR.Sonar(SonarModel model)
        {
            if (model == null) { return null; }
            lock (model._SdkLock) { return model._Sdk; }
        }

        internal SonarModel(ZALVENOR.Sonar sdk)
        {
            _Sdk = sdk;
        }

        /// <summary>
        /// Only another SonarModel can be the source; any other ISonar makes this do nothing. Both
        /// locks are held so neither wrapper's SDK object is swapped during the copy.
        /// </summary>
        public void CreateFile(string file_name, ISonar src, string create_params)
        {
            var src_model = src as SonarModel;
            if (src_model != null)
            {
                lock (_SdkLock)
                lock (src_model._SdkLock)
                {
                    _Sdk.CreateFile(file_name, src_model._Sdk, create_params);
                }
            }
        }

        public void DisableExternalHardwareTrigger()
        {
            lock (_SdkLock)
            {
                _Sdk.DisableExternalHardwareTrigger();
            }
        }

        public void DumpToFile(String file)
        {
            lock (_SdkLock)
            {
                _Sdk.DumpToFile(file);
            }
        }

        public void EnableExternalHardwareTrigger(int delay)
        {
            lock (_SdkLock)
            {
                _Sdk.EnableExternalHardwareTrigger(delay);
            }
        }

        public int EventMarkCount
        {
            get { lock (_SdkLock) { return _Sdk.EventMarkCount; } }
        }

        public int FileSize
        {
            get { lock (_SdkLock) { return _Sdk.FileSize; } }
        }

        public String FirmwareRevision
        {
            get { lock (_SdkLock) { return _Sdk.FirmwareRevision; } }
        }

        /// <summary>
        /// Each call wraps the SDK copy in a new EventMarkModel; the nav-data and orientation
        /// getters below do the same with their own models.
        /// </summary>
        public IEventMark GetEventMarkCopy(int index)
        {
            lock (_SdkLock) { return new EventMarkModel(_Sdk.GetEventMarkCopy(index)); }
        }

        public IHead GetHead(int head_num)
        {
            lock (_SdkLock) { return new HeadModel(_Sdk.GetHead(head_num), head_num); }
        }

        public INavData GetNavDataCopy(int index)
        {
            lock (_SdkLock) { return new NavDataModel(_Sdk.GetNavDataCopy(index)); }
        }

        public IOrientation GetOrientationCopy(int index)
        {
            lock (_SdkLock) { return new OrientationModel(_Sdk.GetOrientationCopy(index)); }
        }

        public int HeadCount
        {
            get { lock (_SdkLock) { return _Sdk.HeadCount; } }
        }

        /// <summary>
        /// When source-level control is unsupported, the getter reports false and the setter is
        /// silently ignored.
        /// </summary>
        public bool IsAutoSourceLevelEnabled
        {
            get { lock (_SdkLock) { return _Sdk.SupportsSourceLevelControl ? _Sdk.IsAutoSourceLevelEnabled : false; } }
            set { lock (_SdkLock) { if (_Sdk.SupportsSourceLevelControl) { _Sdk.EnableAutoSourceLevel(value); } } }
        }

        public bool IsConnected
        {
            get { lock (_SdkLock) { return _Sdk.IsConnected; } }
        }

        public bool IsFile
        {
            get { lock (_SdkLock) { return _Sdk.IsFile; } }
        }

        public int NavDataCount
        {
            get { lock (_SdkLock) { return _Sdk.NavDataCount; } }
        }

        /// <summary>
        /// A file-backed sonar yields a mock settings object instead of querying the SDK. The
        /// setter ignores values that are not a NetworkSettingsModel.
        /// </summary>
        public INetworkSettings NetworkSettings
        {
            get { lock (_SdkLock) { return _Sdk.IsFile ? new Mock.NetworkSettingsModel() : new NetworkSettingsModel(_Sdk.NetworkSettings) as INetworkSettings; } }
            set { var model = value as NetworkSettingsModel; if (model != null) { lock (_SdkLock) { _Sdk.SetNetworkSettings(model); } } }
        }

        /// <summary>
        /// Type and parameters are stored before opening, so Reopen can repeat them; if the SDK
        /// open throws, _Opened stays false.
        /// </summary>
        public void Open(String type, String type_params)
        {
            _CurType = type;
            _CurTypeParams = type_params;

            lock (_SdkLock) { _Sdk.Open(type, type_params); }
            _Opened = true;
        }

        /// <summary>
        /// Opens a fresh SDK object with the last Open arguments. The old one is replaced only
        /// after that succeeds, so a failed reopen leaves the current connection in place.
        /// </summary>
        public void Reopen()
        {
            _Opened = false;
            var new_sdk = new ZALVENOR.Sonar();
            if (!_Opened)
            {
                try
                {
                    lock (_SdkLock) { new_sdk.Open(_CurType, _CurTypeParams); }
                }
                catch (SdkException se)
                {
                    // The unopened SDK object is disposed before rethrowing. Return code 1015 is
                    // surfaced as a SocketException, and other codes rethrow unchanged.
                    new_sdk.Dispose();
                    if (se.ReturnCode == 1015)
                        throw new System.Net.Sockets.SocketException();
                    else throw;
                }
                // Disposal and assignment share one lock so no other call sees the disposed
                // object.
                lock(_SdkLock)
                {
                    _Sdk.Dispose();
                    _Sdk = new_sdk;
                }
                _Opened = true;
            }
        }

        public int OrientationCount
        {
            get { lock (_SdkLock) { return _Sdk.OrientationCount; } }
        }

        public void PutEventMark(string key, string text)
        {
            lock (_SdkLock) { _Sdk.PutEventMark(key, text); }
        }

        /// <summary>
        /// Nav data that is not a NavDataModel is dropped without error.
        /// </summary>
        public void PutNavData(INavData nav_data)
        {
            NavDataModel model = nav_data as NavDataModel;
            if (model != null)
            {
                lock (_SdkLock) { _Sdk.PutNavData(model); }
            }
        }

        public void PutOrientation(IOrientation orient)
        {
            OrientationModel model = orient as OrientationModel;
            // Unlike PutNavData, any other IOrientation is wrapped in an OrientationModel rather
            // than dropped.
            if (model == null) model = new OrientationModel(orient);
            lock (_SdkLock) { _Sdk.PutOrientation(model); }
        }

        public void RevertFactorySettings()
        {
            lock (_SdkLock) { _Sdk.RevertFactorySettings(); }
        }

        public string SerialNumber
        {
            get { lock (_SdkLock) { return _Sdk.SerialNumber; } }
        }

        public string SonarName
        {
            get { lock (_SdkLock) { return _Sdk.SonarName; } }
            set { lock (_SdkLock) { _Sdk.SetSonarName(value); } }
        }

        public string SonarModelName
        {
            get { lock (_SdkLock) { return _Sdk.SonarModelName; } }
        }

        public float SourceLevel
        {
            get { lock (_SdkLock) { return _Sdk.SourceLevel; } }
            set { lock (_SdkLock) { _Sdk.SetSourceLevel(value); } }
        }

        public bool SupportsExternalHardwareTrigger
        {
            get { lock (_SdkLock) { return _Sdk.IsFile ? false : _Sdk.SupportsExternalHardwareTrigger; } }
        }

        public bool SupportsMulticast
        {
            get { lock (_SdkLock) { return _Sdk.SupportsMulticast; } }
        }

        public bool SupportsSourceLevelControl
        {
            get { lock (_SdkLock) { return _Sdk.IsFile ? false : _Sdk.SupportsSourceLevelControl; } }
        }

        public bool SupportsTargetTracking
        {
            get { lock (_SdkLock) { return _Sdk.SupportsTargetTracking; } }
        }

        /// <summary>
        /// Returns the last value cached by RequestTemperatureBlocking, or a default
        /// Checked&lt;float&gt; if none was read yet.
        /// </summary>
        public Checked<float> GetTemperature()
        {
            return _CachedTemperature;
        }

        /// <summary>
        /// Holds the SDK lock for the whole read. A failed TryGetTemperature keeps the previous
        /// cached value.
        /// </summary>
        public void RequestTemperatureBlocking()
        {
	        float temp_c;
	        lock(_SdkLock)
            {
		        if(_Sdk.TryGetTemperature(out temp_c))
		        {
			        _CachedTemperature = temp_c;
		        }
	        }
        }

        public int TimeIndexedPingCount
        {
            get { lock (_SdkLock) { return _Sdk.TimeIndexedPingCount; } }
        }

        /// <summary>
        /// File-backed sonars report false and ignore the setter.
        /// </summary>
        public bool TimestampsUseLocalClock
        {
            get { lock (_SdkLock) { return _Sdk.IsFile ? false : _Sdk.TimestampsUseLocalClock; } }
            set { lock (_SdkLock) { if (!_Sdk.IsFile) { _Sdk.SetTimestampsUseLocalClock(value); } } }
        }

        /// <summary>
        /// Disposes whichever SDK object is current, which after Reopen is the replacement.
        /// </summary>
        public void Dispose()
        {
            lock (_SdkLock) { _Sdk.Dispose(); }
        }
    }
}
