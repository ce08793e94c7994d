/*
 * Implements ISonar with fixed values and no device behind it. Every command method, such as Open,
 * CreateFile, PutNavData and Dispose, returns without doing anything. Counts, capability flags and
 * the temperature are constants. Only the auto-source-level flag, the sonar name and the
 * local-clock flag store what is set and return it. Head, nav-data and network-settings requests
 * hand back static instances from neighbouring model classes. Code outside the assembly reaches
 * one shared instance through the static Sonar field.
 */
using GalveTia.Unit;
using GalveTia.Sonar.Interfaces;

namespace GalveTia.Sonar.Mock
{
    public sealed class SonarModel : ISonar
    {
        /// <summary>
        /// The constructor is internal, so outside this assembly this field is the only way to get
        /// an instance.
        /// </summary>
        public static SonarModel Sonar = new SonarModel();

        private bool _IsAutoSourceLevelEnabled = false;
        private bool _TimestampsUseLocalClock = false;
        private string _FirmwareRevision = "FW99999";
        private string _SerialNumber = "20140228";
        private string _SonarName = "MockSonar1";
        private string _SonarModelName = "MockSonar";

        internal SonarModel()
        {
        }

        public void CreateFile(string file_name, ISonar src, string create_params)
        {
        }

        public void DisableExternalHardwareTrigger()
        {
        }

        public void DumpToFile(string file)
        {
        }

        public void EnableExternalHardwareTrigger(int delay)
        {
        }

        public int EventMarkCount
        {
            get { return 1; }
        }

        public int FileSize
        {
            get { return 0; }
        }

        public string FirmwareRevision
        {
            get { return _FirmwareRevision; }
        }

        /// <summary>
        /// The index is not checked, so any value, including one out of range, yields a new mark.
        /// </summary>
        public IEventMark GetEventMarkCopy(int index)
        {
            // An empty mark, matching the EventMarkCount of 1.
            return new EventMarkModel();
        }

        /// <summary>
        /// Only head numbers 0 and 1 are valid, matching HeadCount of 2, and each returns the same
        /// static head on every call. Any other number, including a negative one, throws
        /// IndexOutOfRangeException.
        /// </summary>
        public IHead GetHead(int head_num)
        {
            switch (head_num)
            {
                case 0:
                    return HeadModel.Head0;
                case 1:
                    return HeadModel.Head1;
                default:
                    throw new System.IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns null for every index, in line with LicensedFeatureCount of 0.
        /// </summary>
        public string GetLicensedFeatureName(int index)
        {
            return null;
        }

        /// <summary>
        /// Ignores the index and always returns NavDataModel.NavData, in line with NavDataCount of
        /// 1.
        /// </summary>
        public INavData GetNavDataCopy(int index)
        {
            return NavDataModel.NavData;
        }

        /// <summary>
        /// Returns null for any index, and OrientationCount is 0, so callers that skip the count
        /// check must handle null.
        /// </summary>
        public IOrientation GetOrientationCopy(int index)
        {
            return null;
        }

        public bool HasLicensedFeature(string feature)
        {
            return false;
        }

        public int HeadCount
        {
            get { return 2; }
        }

        public bool IsAutoSourceLevelEnabled
        {
            get
            {
                return _IsAutoSourceLevelEnabled;
            }

            set
            {
                _IsAutoSourceLevelEnabled = value;
            }
        }

        public bool IsConnected
        {
            get { return false; }
        }

        public bool IsFile
        {
            get { return false; }
        }

        public int LicensedFeatureCount
        {
            get { return 0; }
        }

        public int NavDataCount
        {
            get { return 1; }
        }

        public void Open(string type, string type_params)
        {
        }

        public void Reopen()
        {
        }

        public int OrientationCount
        {
            get { return 0; }
        }

        public void PutEventMark(string key, string text)
        {
        }

        public void PutNavData(INavData nav_data)
        {
        }

        public void PutOrientation(IOrientation orient)
        {
        }

        public void RevertFactorySettings()
        {
        }

        public string SerialNumber
        {
            get { return _SerialNumber; }
        }

        /// <summary>
        /// The name can be changed and is read back, while the serial number, firmware revision and
        /// model name stay fixed.
        /// </summary>
        public string SonarName
        {
            get
            {
                return _SonarName;
            }

            set
            {
                _SonarName = value;
            }
        }

        public string SonarModelName
        {
            get
            {
                return _SonarModelName;
            }
        }

        /// <summary>
        /// Reads always give 1.0 and the setter drops the value, so a level set here is never read
        /// back.
        /// </summary>
        public float SourceLevel
        {
            get
            {
                return 1.0f;
            }

            set
            {
            }
        }

        public bool SupportsExternalHardwareTrigger
        {
            get { return false; }
        }

        public bool SupportsMulticast
        {
            get { return false; }
        }

        public bool SupportsSourceLevelControl
        {
            get { return false; }
        }

        public bool SupportsTargetTracking
        {
            get { return false; }
        }

        /// <summary>
        /// Relies on an implicit conversion from float to Checked&lt;float&gt; to return 20.
        /// </summary>
        public Checked<float> GetTemperature()
        {
            return 20f;
        }

        public void RequestTemperatureBlocking()
        {
        }

        public int TimeIndexedPingCount
        {
            get { return 0; }
        }

        public bool TimestampsUseLocalClock
        {
            get
            {
                return _TimestampsUseLocalClock;
            }

            set
            {
                _TimestampsUseLocalClock = value;
            }
        }

        public void Dispose()
        {
        }
        
        /// <summary>
        /// The getter returns NetworkSettingsModel.NetworkSettings, and the setter ignores whatever
        /// is assigned.
        /// </summary>
        public INetworkSettings NetworkSettings
        {
            get
            {
                return NetworkSettingsModel.NetworkSettings;
            }

            set
            {
            }
        }
    }
}
