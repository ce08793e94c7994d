using System;

namespace GalveTia.Sonar.Interfaces
{
    /// <summary>
    /// Rotations are in degrees; the unit of the offsets is not stated here.
    /// </summary>
    public struct OrientationData
    {
        public OrientationObject source;
        public OrientationObject target;
        public double X_axis_degrees;
        public double Y_axis_degrees;
        public double Z_axis_degrees;
        public double X_axis_offset;
        public double Y_axis_offset;
        public double Z_axis_offset;
    }

    /// <summary>
    /// Values are bit flags, so several sentences can be combined, for example GGA | HDT gives
    /// 0x41.
    /// </summary>
    [Flags()]
    public enum NMEAString
    {
        NONE = 0x0,
        GGA = 0x1,
        RMC = 0x2,
        RMC_COG = 0x4,
        GLL = 0x8,
        ZDA = 0x10,
        HDG = 0x20,
        HDT = 0x40,
        DBS = 0x80,
        DBT = 0x100,
        /// <summary>
        /// TGT has no matching constant in NavControllerDefs.
        /// </summary>
        TGT = 0x200,
        HDM = 0x400
    }

    public enum ImageType
    {
        TypeXy,
        TypeRTheta
    }

    /// <summary>
    /// The values are not consecutive (0, 2, 16), so pass them on by value and never by position.
    /// </summary>
    public enum ImageFilter
    {
        None = 0,
        Mean3x3 = 2,
        Mean9x2 = 16,
        /// <summary>
        /// The smoothing of the display (IsImageSmoothFiltered): the 3x3 mean.
        /// </summary>
        Smooth = Mean3x3
    }

    public enum OrientationHead
    {
        Unknown,
        Horizontal,
        Vertical
    }

    public enum OrientationDirection
    {
        Unknown,
        Positive,
        Negative
    }

    public enum OrientationRotationAxis
    {
        Unknown,
        Roll,
        Pitch,
        Yaw
    }

    public enum OrientationObject
    {
        Unknown,
        Head,
        Positioner,
        Vehicle,
        LocalLevel,
        Mru,
        Gps,
        Imu,
        Rov,
        Uuv,
        Other
    }

    /// <summary>
    /// Despite the Flags suffix in the name, this enum has no [Flags] attribute and its values are
    /// consecutive, so members should not be combined.
    /// </summary>
    public enum MountTypeFlags
    {
        Unknown,
        Pole,
        Tripod,
        Rov,
        Uuv,
        Other
    }

    /// <summary>
    /// Also consecutive and not a bit set, so a single value is expected.
    /// </summary>
    public enum MountSideFlags
    {
        Unknown,
        Port,
        Starboard,
        Dorsal,
        Ventral,
        Bow,
        Stern,
        Other
    }
}

namespace GalveTia.Sonar.Interfaces
{
    /// <summary>
    /// Positioner calibration: the head orientation and, for each axis, the raw register
    /// direction, the affected axis of the sonar and the axis direction.
    /// </summary>
    public struct CalibrationData
    {
        public OrientationHead head_orientation;
        public OrientationDirection x_raw_direction;
        public OrientationRotationAxis x_axis_affected;
        public OrientationDirection x_axis_direction;
        public OrientationDirection y_raw_direction;
        public OrientationRotationAxis y_axis_affected;
        public OrientationDirection y_axis_direction;
        public OrientationDirection z_raw_direction;
        public OrientationRotationAxis z_axis_affected;
        public OrientationDirection z_axis_direction;
    }

    /// <summary>
    /// How the sonar gets its IP address; the values are the SDK's.
    /// </summary>
    public enum AddressMode
    {
        DHCP = 1,
        Static = 2
    }

    /// <summary>
    /// The water the head is in; the values are the SDK's.
    /// </summary>
    public enum Fluid
    {
        Salt = 0,
        Fresh = 1,
        Other = 2
    }
}
