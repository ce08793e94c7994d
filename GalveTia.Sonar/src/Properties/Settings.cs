/*
 * Holds the sonar views' display and playback settings as typed properties over
 * ApplicationSettingsBase. Each property reads its value from the settings store by name and casts
 * it to the declared type. Properties with a setter are user-scoped and can be saved per user;
 * getter-only ones are application-scoped. Defaults come from each DefaultSettingValue string,
 * parsed into the property's type. The static Default instance is the one shared copy.
 */
using System.Configuration;

namespace GalveTia.Sonar.Properties
{
    /// <summary>
    /// The display and playback settings of the sonar views. Values the views write back are
    /// user-scoped and kept between runs; the others are application-scoped.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a wrapper whose value access is synchronized, so this single
        /// instance can be shared across threads.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool AllowChangesMinimumRange
        {
            // The indexer key must match the property name exactly; an unknown name throws
            // SettingsPropertyNotFoundException rather than giving a default.
            get { return (bool)this["AllowChangesMinimumRange"]; }
        }

        /// <summary>
        /// User-scoped: a value written through the setter is kept for the next run only after Save
        /// is called on the instance.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AutoIntensity
        {
            // The cast unboxes, so it succeeds only because the stored object has the property's
            // own type, here bool parsed from "False".
            get { return (bool)this["AutoIntensity"]; }
            set { this["AutoIntensity"] = value; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsBackside
        {
            get { return (bool)this["IsBackside"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsDelayingLivePings
        {
            get { return (bool)this["IsDelayingLivePings"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsElapsedConnectionTimeVisible
        {
            get { return (bool)this["IsElapsedConnectionTimeVisible"]; }
            set { this["IsElapsedConnectionTimeVisible"] = value; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsImageCartesian
        {
            get { return (bool)this["IsImageCartesian"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsImageSmoothFiltered
        {
            get { return (bool)this["IsImageSmoothFiltered"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsRealTime
        {
            get { return (bool)this["IsRealTime"]; }
            set { this["IsRealTime"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsShowingDecibelUnits
        {
            get { return (bool)this["IsShowingDecibelUnits"]; }
            set { this["IsShowingDecibelUnits"] = value; }
        }

        /// <summary>
        /// With the defaults, TCP is on and both UDP modes are off.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsUsingTcp
        {
            get { return (bool)this["IsUsingTcp"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsUsingUdpListen
        {
            get { return (bool)this["IsUsingUdpListen"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsUsingUdpPolling
        {
            get { return (bool)this["IsUsingUdpPolling"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PlaybackOneTime
        {
            get { return (bool)this["PlaybackOneTime"]; }
            set { this["PlaybackOneTime"] = value; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool RangeSliderInverted
        {
            get { return (bool)this["RangeSliderInverted"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowHelpToolTips
        {
            get { return (bool)this["ShowHelpToolTips"]; }
            set { this["ShowHelpToolTips"] = value; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowProfileData
        {
            get { return (bool)this["ShowProfileData"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowRangeGrid
        {
            get { return (bool)this["ShowRangeGrid"]; }
            set { this["ShowRangeGrid"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowRangeLabels
        {
            get { return (bool)this["ShowRangeLabels"]; }
            set { this["ShowRangeLabels"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowRealtime
        {
            get { return (bool)this["ShowRealtime"]; }
            set { this["ShowRealtime"] = value; }
        }

        /// <summary>
        /// The default of 20000 lies between IntensityMin (1000) and IntensityMax (40000); the
        /// setter itself does not clamp, so callers keep it in that range.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("20000")]
        public int Intensity
        {
            get { return (int)this["Intensity"]; }
            set { this["Intensity"] = value; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("40000")]
        public int IntensityMax
        {
            get { return (int)this["IntensityMax"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1000")]
        public int IntensityMin
        {
            get { return (int)this["IntensityMin"]; }
        }

        /// <summary>
        /// The default of 100 lies between ThresholdMin (0) and ThresholdMax (1000); like
        /// Intensity, the setter stores any int without clamping.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public int Threshold
        {
            get { return (int)this["Threshold"]; }
            set { this["Threshold"] = value; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1000")]
        public int ThresholdMax
        {
            get { return (int)this["ThresholdMax"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public int ThresholdMin
        {
            get { return (int)this["ThresholdMin"]; }
        }

        /// <summary>
        /// Getter only: gamma is read from configuration, and "1" is parsed as a float.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public float Gamma
        {
            get { return (float)this["Gamma"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("12")]
        public double BaseFontSize
        {
            get { return (double)this["BaseFontSize"]; }
        }

        /// <summary>
        /// The maximum of 10000 still fits in the ushort that IImageGenerator.SetRangeDataThreshold
        /// takes (0 to 65535), so a value in this range survives that narrowing.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("10000")]
        public double RangeDataThresholdMax
        {
            get { return (double)this["RangeDataThresholdMax"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public double RangeDataThresholdMin
        {
            get { return (double)this["RangeDataThresholdMin"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0.1")]
        public double RefreshRate
        {
            get { return (double)this["RefreshRate"]; }
        }

        /// <summary>
        /// ZoomMinScale and ZoomMaxScale form a pair, with defaults giving a range of 0.5 to 10.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("10")]
        public double ZoomMaxScale
        {
            get { return (double)this["ZoomMaxScale"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0.5")]
        public double ZoomMinScale
        {
            get { return (double)this["ZoomMinScale"]; }
        }

        /// <summary>
        /// Stored as a name string; "Copper" is the default, and the setter accepts any string
        /// without checking it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Copper")]
        public string ColorMap
        {
            get { return (string)this["ColorMap"]; }
            set { this["ColorMap"] = value; }
        }
    }
}
