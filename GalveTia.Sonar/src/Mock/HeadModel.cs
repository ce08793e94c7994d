/*
 * Implements the sonar head, navigation controller, navigation data, network settings, color
 * mapper, event mark and orientation interfaces with fixed values. Most setters discard their
 * input, so reads stay constant. The exceptions are the head's name and range fields, the
 * navigation Source, the color thresholds and the auto-properties. Pings and navigation data come
 * from shared static instances: each head returns the PingModel.Ping entry at its own id, and the
 * controller returns the single static NavDataModel.NavData. Only TimeStamp and UserNavString
 * change between reads, since both follow the clock.
 */
using System;
using GalveTia.Unit;
using GalveTia.Sonar.Interfaces;
using GalveTia.Sonar.Properties;

namespace GalveTia.Sonar.Mock
{
   /// <summary>
   /// Reports a single-transducer head with fixed characteristics such as 1000 pings, a 200 ping
   /// interval and a maximum range of 100.
   /// </summary>
   public sealed class HeadModel : IHead
    {
        /// <summary>
        /// Three shared heads with ids 0, 1 and 2. Because GetPing indexes PingModel.Ping by id,
        /// each id must be a valid index there.
        /// </summary>
        internal static HeadModel Head0 = new HeadModel(0);
        internal static HeadModel Head1 = new HeadModel(1);
        internal static HeadModel Head2 = new HeadModel(2);

        string _HeadName = "SimulatedHead";
        int _Id;
        /// <summary>
        /// Initial range window: start 0 (the float default), stop 100, minimum gap 3. The setters
        /// store any value without checking it against the others or against MinimumRange and
        /// MaximumRange.
        /// </summary>
        float _MinStartStopDistance = 3.0f;
        float _StartRange;
        float _StopRange = 100.0f;

        public HeadModel(int id) { _Id = id; }
        public void Reconnect(ISonar sonar) {}

        public int Incarnation { get {return 0;} }
        public int CenterFreq { get {return 2000; }}
        public bool DynamicPowerManagement { get { return false; } set { } }
        public Fluid FluidType { get { return Fluid.Salt; } set {} }
        public float GainAdjustment { get {return 1.0f;} set {} }
        public void GetPanTiltMountOffsets( out float tiltElbowVerticalOffset,out float tiltElbowHorizontalOffset,out float panRotationOffset,out float tiltRotationOffset,out int verticalInverted ) { tiltElbowVerticalOffset = 0; tiltElbowHorizontalOffset = 0; panRotationOffset = 0; tiltRotationOffset = 0; verticalInverted = 0; }
        /// <summary>
        /// The ping number is ignored. Every call, including the metadata-only and multicast
        /// variants, returns the same ping object for this head's id.
        /// </summary>
        public IPing GetPing( int ping_num ) { return PingModel.Ping[_Id]; }
        public IPing GetPingMetadataOnly( int ping_num ) { return PingModel.Ping[_Id]; }
        public IPing GetPingMulticast( int ping_num ) { return PingModel.Ping[_Id]; }
        public IPing ListenForPingMulticast() { return PingModel.Ping[_Id]; }
        public int HeadID { get { return _Id; } }
        public float HeadingOffset { get { return 0; } }
        public string HeadName { get { return _HeadName;} set { _HeadName = value; } }
        public float MaximumRange { get { return 100.0f; } }
        public float MinimumRange { get { return 0.0f; } }
        public MountSideFlags MountSide { get { return MountSideFlags.Bow; } set { } }
        public MountTypeFlags MountType { get { return MountTypeFlags.Pole; } set { }}
        public int MRUTimeOffset {get{return 0;} set {} }
        public float PanTiltElbowOffset { get { return 0; } set { } }
        public string PanTiltManufacturer { get { return "GalveTia"; } set { }}
        public string PanTiltModel  { get { return "Mock"; } set { } }
        public int PingCount { get { return 1000; } }
        public int PingInterval { get { return 200; } set { } }
        public float PoleLandmarkBearing { get { return 0; } set { } }
        public int SoundSpeed { get { return 1600; } set { } }
        public float MinStartStopDistance { get { return _MinStartStopDistance; } set { _MinStartStopDistance = value; } } 
        public float StartRange { get {return _StartRange; } set { _StartRange = value; } }
        public float StopRange { get {return _StopRange; } set { _StopRange = value; } }
        public float TVGSlope { get; set; }
        public bool SupportsAlternatePingMode { get { return false; } }
        public int TransducerCount { get { return 1; } }
        public int UsedSoundSpeed { get; set; }
        public ushort RangeDataThreshold {get; set;}

        /// <summary>
        /// No image generator is provided, so callers receive null.
        /// </summary>
        public IImageGenerator CreateImageGenerator() { return null; }
        public bool AlternatePingModeEnabled { get; set; }

        public void PutPing( IPing ping ) { }

        public void Dispose() {}
    }

    /// <summary>
    /// Accepts port setup, message filters, NMEA strings and start/stop calls without effect. It
    /// reports one new message, accepts every NMEA string and message type, and returns the one
    /// shared NavDataModel.NavData from both getNavData and getNewMessage.
    /// </summary>
    public sealed class NavControllerModel : INavController
    {
       
        public void disableAllMessages() {}
        public void enableAllMessages() {}
        public void enableChecksumTest( bool enable_checksum ) {}
        public void enableMessage( int message_type ) {}
        public INavData getNavData {
            get { return NavDataModel.NavData; }
        }
        public INavData getNewMessage() { return NavDataModel.NavData; }
        public void Initialize( string port,uint BPS,int databits,int parity,int stopbits,int flowcontrol ) {}
        public bool isChecksumTestEnabled { get { return false; } }
        public bool isMessageEnabled( int message_type ) { return true; }
        public uint newMessageCount { get { return 1; } }
        public bool parseNMEA( string nmeaStr ) { return true; }
        public void Start() {}
        public void Stop() {}
        public int WaitTimeout { get { return 0; } set {} }
        public void Dispose() {}
    }
    /// <summary>
    /// Answers every navigation field with a constant, mostly 0, with rates at 1. Setters discard
    /// values except Source, which is the only stored state.
    /// </summary>
    public sealed class NavDataModel:INavData
    {
        string _Source = "Uninitialized";
        public NavDataModel()
        {
        }

        /// <summary>
        /// Shared instance handed out by NavControllerModel. Setting its Source is therefore
        /// visible to every user of any controller.
        /// </summary>
        public static NavDataModel NavData = new NavDataModel();
        #region INavData Members

        public Checked<double> Latitude { get { return 0.0; } set { } }
        public Checked<double> Longitude { get { return 0.0; } set { } }
        public Checked<float> PitchAngle { get { return 0.0f; } set { } }
        public Checked<float> RollAngle { get { return 0.0f; } set { } }
        public Checked<float> YawAngle { get { return 0.0f; } set { } }
        public Checked<float> Heading { get { return 0.0f; } set { } }
        public Checked<double> TimeStamp {
            get {
                var now = DateTime.Now;
                // Parsed with the current culture on every read. Day and month are equal in this
                // string, so day-first and month-first cultures yield the same date.
                var d = DateTime.Parse("01-01-1970 0:00");
                // Both times are local and of unspecified kind, so the result counts local
                // wall-clock seconds, not UTC. A tick is 100 ns, hence the division by 10,000,000.
                // For example, 1.5 days after the epoch gives 1,296,000,000,000 ticks, which is
                // 129,600 seconds.
                double timespan = (now.Ticks - d.Ticks);
                timespan /= 10000000;
                return timespan; 
            }
            set { }
        }
        public int TimeZoneOffset { get { return 0; } }
        public void Clear() { }
        public int ClearStaleFields( double timeout ) { return 0; }
        /// <summary>
        /// Returns a new object, distinct from the shared NavData, after copying this instance into
        /// it.
        /// </summary>
        public INavData Clone() {
            var nd = new NavDataModel();
            nd.Clone(this);
            return nd;
        }
        /// <summary>
        /// Only the Source assignment changes any state. The other setters discard their values, so
        /// the copy keeps its own fixed getter values. RollRate and CourseOverGround are not in the
        /// list.
        /// </summary>
        public void Clone( INavData data ) {
            AccelerationX = data.AccelerationX;
            AccelerationY = data.AccelerationY;
            AccelerationZ = data.AccelerationZ;
            Altitude = data.Altitude;
            Depth = data.Depth;
            Heading = data.Heading;
            HeadingVelocity = data.HeadingVelocity;
            Heave = data.Heave;
            Height = data.Height;
            HorizontalPrecisionError = data.HorizontalPrecisionError;
            Latitude = data.Latitude;
            Longitude = data.Longitude;
            OffsetEast = data.OffsetEast;
            OffsetIsFromLatLongFlag = data.OffsetIsFromLatLongFlag;
            OffsetNorth = data.OffsetNorth;
            PitchAngle = data.PitchAngle;
            PitchRate = data.PitchRate;
            RollAngle = data.RollAngle;
            Source = data.Source;
            SpeedOverGround = data.SpeedOverGround;
            TimeStamp = data.TimeStamp;
            UserNavString = data.UserNavString;
            VerticalPrecisionError = data.VerticalPrecisionError;
            YawAngle = data.YawAngle;
            YawRate = data.YawRate;
        }

        /// <summary>
        /// Reports false regardless of the values the fields below return.
        /// </summary>
        public bool DataValid { get { return false; } }
        public Checked<float> AccelerationX { get { return 0; } set {} }
        public Checked<float> AccelerationY { get { return 0; } set {} }
        public Checked<float> AccelerationZ { get { return 0; } set {} }
        public Checked<float> Altitude { get { return 0; } set {} }
        public Checked<float> CourseOverGround { get { return 0; } set {} }
        public Checked<float> Depth { get { return 0; } set { } }
        public Checked<float> HeadingVelocity { get { return 0; } set {} }
        public Checked<float> Heave { get { return 0; } set {} }
        public Checked<float> Height { get { return 0; } set {} }
        public Checked<float> HorizontalPrecisionError { get { return 0; } set {} }
        public Checked<double> OffsetEast { get { return 0; } set {} }
        public bool OffsetIsFromLatLongFlag { get { return false; } set {} }
        public Checked<double> OffsetNorth { get { return 0; } set {} }
        public Checked<float> PitchRate { get { return 1.0f; } set { } }
        public Checked<float> RollRate { get { return 1.0f; } set {} }
        public string Source { get { return _Source; } set { _Source = value; } }
        public Checked<float> SpeedOverGround { get { return 0; } set {} }
        /// <summary>
        /// Formats the current local time with the current culture on each read.
        /// </summary>
        public string UserNavString { get { return DateTime.Now.ToString(); } set {} }
        public Checked<float> VerticalPrecisionError { get { return 0; } set {} }
        public Checked<float> YawRate { get { return 1.0f; } set {} }

        public void Merge( INavData data ) {}
        public void Dispose() { }
        #endregion
    }

    /// <summary>
    /// Reports DHCP addressing with fixed loopback addresses and an all-ones subnet mask. Every
    /// setter discards its value, and the static instance is shared.
    /// </summary>
    public class NetworkSettingsModel : INetworkSettings
    {
        public static NetworkSettingsModel NetworkSettings = new NetworkSettingsModel();
        public AddressMode AddressMode { get { return AddressMode.DHCP; } set { } }
        public bool DHCPServerEnabled { get { return false; } set {} }
        public string Gateway { get { return "0.0.0.0"; } set {} }
        public string IPv4Address { get { return "127.0.0.1";  } set {} }
        public string IPv4MulticastAddress { get { return "127.0.0.255"; } set {} }
        public string SubnetMask { get { return "255.255.255.255"; } set {} }
        public void Dispose() { }
    }


    /// <summary>
    /// Keeps only the threshold, gamma and auto-mode values. The bottom color is fixed at black
    /// (0,0,0) and the top at white (255,255,255), and Load reads nothing. SetThresholds is the
    /// only way to change the thresholds because their setters are private. It stores top and
    /// bottom exactly as given, without checking their order.
    /// </summary>
    internal class ColorMapperModel :IColorMapper
    {
        public void GetBottomColor( out uint r, out uint g, out uint b ) { b = r = g= 0; }
        public void GetTopColor( out uint r, out uint g, out uint b ) { b = r = g= 255; }
        public void Load( string file ) {}
        public void SetThresholds( int top, int bottom ) { BottomThreshold = bottom; TopThreshold = top; }
        public bool AutoMode { get; set; }
        public int BottomThreshold { get; private set; }
        public float Gamma { get; set; }
        public int TopThreshold { get; private set; }
        public int AutoModeTopThresholdMinimum { get; set; }
        public void Dispose() { }
    }

    /// <summary>
    /// Describes an empty event mark: empty strings with lengths 0, ping number 0 and timestamp 0.
    /// </summary>
    internal class EventMarkModel : IEventMark
    {
        public string KeyString { get { return ""; } }
        public int KeyStringLength { get { return 0; } }
        public int PingNumber { get { return 0; } }
        public string TextString { get { return ""; } }
        public int TextStringLength { get { return 0; } }
        public double Timestamp { get { return 0; } }
        public void Dispose() {}
    }
    /// <summary>
    /// Holds data, calibration and timestamp exactly as assigned. Dispose releases nothing.
    /// </summary>
    internal class OrientationModel : IOrientation
    {
        public OrientationData Data { get; set; }
        public CalibrationData PanTiltCalibrationData { get; set; }
        public double Timestamp { get; set; }
        public void Dispose()
        {
        }
    }
}
