/*
 * Reads the program's configuration through the .NET application settings system. Each property
 * reads its named entry from the base class indexer and casts it. Its attribute decides whether
 * the value comes read-only from the application configuration or is stored per user and writable.
 * Default is one shared, synchronized instance, so all callers see the same values. Written user
 * values stay in memory until the base class saves them, and Reload reads the stored values again.
 */
using System.Configuration;

namespace ProViewer4.Properties
{
    /// <summary>
    /// The program's settings. Values the program writes back are user-scoped and kept between
    /// runs; the others are application-scoped (app.config).
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes of entries from different
        /// threads are serialized.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Application-scoped entries have no setter. They change only when the configuration file
        /// is edited, and otherwise fall back to the DefaultSettingValue text.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string StartupProgram
        {
            // Each cast must match the property's type. The default text is converted to that type
            // when no stored value exists, e.g. "False" becomes false and "500" becomes 500.0.
            get { return (string)this["StartupProgram"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string StartupProgramArgs
        {
            get { return (string)this["StartupProgramArgs"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool StopProgramOnExit
        {
            get { return (bool)this["StopProgramOnExit"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool AppExLaunchOnStartup
        {
            get { return (bool)this["AppExLaunchOnStartup"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("500")]
        public double MaxFileSize
        {
            // The unit of this value is not stated here. It defaults to 500, parsed as a double.
            get { return (double)this["MaxFileSize"]; }
            set { this["MaxFileSize"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool StreamXYImage
        {
            // This and the four Stream flags after it all default to false. Each one is stored
            // separately for the user.
            get { return (bool)this["StreamXYImage"]; }
            set { this["StreamXYImage"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool StreamRThetaImage
        {
            get { return (bool)this["StreamRThetaImage"]; }
            set { this["StreamRThetaImage"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool StreamTargets
        {
            get { return (bool)this["StreamTargets"]; }
            set { this["StreamTargets"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool StreamNavdata
        {
            get { return (bool)this["StreamNavdata"]; }
            set { this["StreamNavdata"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool StreamPanTiltdata
        {
            get { return (bool)this["StreamPanTiltdata"]; }
            set { this["StreamPanTiltdata"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string GpsConfigurations
        {
            // A single string, so the GPS configurations must be serialized to text before they
            // are stored. An empty string is the starting value.
            get { return (string)this["GpsConfigurations"]; }
            set { this["GpsConfigurations"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string AppExAddress
        {
            get { return (string)this["AppExAddress"]; }
            set { this["AppExAddress"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1152")]
        public int AppExPort
        {
            // Stored as an int. The default text is parsed when nothing is stored, and a stored
            // value that is not an integer cannot be read as one.
            get { return (int)this["AppExPort"]; }
            set { this["AppExPort"] = value; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public int TrackerRangeTicks
        {
            // Read-only and zero unless the application configuration sets it.
            get { return (int)this["TrackerRangeTicks"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string AlternateLogo
        {
            get { return (string)this["AlternateLogo"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string HelpFile
        {
            get { return (string)this["HelpFile"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool ConnectButtonUsesFixedIpAddress
        {
            // Pairs with ConnectButtonFixedIpAddress, which still has a value when this flag is
            // false.
            get { return (bool)this["ConnectButtonUsesFixedIpAddress"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string ConnectButtonFixedIpAddress
        {
            get { return (string)this["ConnectButtonFixedIpAddress"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double ImageAngle
        {
            // Stored as a double that starts at 0.
            get { return (double)this["ImageAngle"]; }
            set { this["ImageAngle"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsHeadsUp
        {
            // Of the three view-orientation flags that follow, only IsSonarUp starts true.
            get { return (bool)this["IsHeadsUp"]; }
            set { this["IsHeadsUp"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsSonarUp
        {
            get { return (bool)this["IsSonarUp"]; }
            set { this["IsSonarUp"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsFixedAngle
        {
            get { return (bool)this["IsFixedAngle"]; }
            set { this["IsFixedAngle"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool FilePanTiltVisible
        {
            get { return (bool)this["FilePanTiltVisible"]; }
            set { this["FilePanTiltVisible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PanTiltLastKnownComPort
        {
            // Empty until a port has been stored for the user.
            get { return (string)this["PanTiltLastKnownComPort"]; }
            set { this["PanTiltLastKnownComPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PanTiltIsInverted
        {
            get { return (bool)this["PanTiltIsInverted"]; }
            set { this["PanTiltIsInverted"] = value; }
        }
    }
}
