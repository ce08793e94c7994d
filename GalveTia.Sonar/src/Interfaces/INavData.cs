using System;
using GalveTia.Unit;

namespace GalveTia.Sonar.Interfaces
{
    /// <summary>
    /// This interface defines the methods and properties required to store navigation data for a single ping.
    /// </summary>
    /// <remarks>
    /// Implementations of this interface use Checked<> to track when values are invalid, checked but invalid, or
    /// unchecked and valid.
    /// <br/>
    /// GalveTia.Unit.Unit is used when data has a unit of measure, whereas base types are used when they do not.  Types
    /// are also chosen to maximize precision and reduce the amount of conversions.
    /// </remarks>
    public interface INavData : IDisposable
    {
        // Clear the entire object.
        void Clear();

        /// <summary>
        /// Returns an int, so the result is a count; the timeout is a double and its unit is not
        /// fixed here, so match it to the units used by TimeStamp.
        /// </summary>
        int ClearStaleFields(double timeout);

        /// <summary>
        /// Makes a copy of this object
        /// </summary>
        /// <returns></returns>
        INavData Clone();

        /// <summary>
        /// Merge the data from nav_data object.For each navigation field in this object and the nav_data object,
        /// we use the most valuable data.Generally, we keep the checked and invalid data in this object. 
        /// If both value are checked but invalid,we ignore the palce.
        /// </summary>
        void Merge( INavData data );

        /// <summary>
        /// Tells whether or not the navigation data is valid.
        /// </summary>
        /// <value><c>true</c> if the navigation data is valid</value>
        bool DataValid { get; }

        /// <summary>
        /// the linear acceleration on the X axis
        /// </summary>
        Checked<float> AccelerationX { get; set; }

        /// <summary>
        /// The linear acceleration on the Y axis.
        /// </summary>
        /// <value>The linear acceleration on the Y axis in m/s</value>
        Checked<float> AccelerationY { get; set; }

        /// <summary>
        /// the linear acceleration on the Z axis
        /// </summary>
        Checked<float> AccelerationZ { get; set; }

        /// <summary>
        /// The altitude of the sonar relative to the WGS-84 geoidal surface.
        /// </summary>
        /// <value>The altitude of the sonar relative to the WGS-84 geoidal surface in meters</value>
        /// <remarks>Positive value indicates a point above the ellipsoid</remarks>
        Checked<float> Altitude { get; set; }

        /// <summary>
        /// The courses over ground (COG) in degrees true north.
        /// </summary>
        /// <value>COG is 0 - 360 in degrees measured from true north</value>
        Checked<float> CourseOverGround { get; set; }

        /// <summary>
        /// The sonar depth.
        /// </summary>
        /// <value>The depth of the sonar in meters</value>
        Checked<float> Depth { get; set; }

        /// <summary>
        /// The sonar heading.
        /// </summary>
        /// <value>The heading of the sonar in degrees true north</value>
        Checked<float> Heading { get; set; }

        /// <summary>
        /// The sonar heading velocity.
        /// </summary>
        /// <value>The heading velocity in degrees/sec</value>
        Checked<float> HeadingVelocity { get; set; }

        /// <summary>
        /// The sonar heave.
        /// </summary>
        /// <value>The heave of the sonar in meters</value>
        Checked<float> Heave { get; set; }

        /// <summary>
        /// The sonar height.
        /// </summary>
        /// <value>The height of the sonar in meters</value>
        Checked<float> Height { get; set; }

        /// <summary>
        /// The Horizontal Precision Error in meters.
        /// </summary>
        /// <remarks>Needed to generate the NMEA "GST" string</remarks>
        /// <value>The the approximate horizontal positional error</value>
        Checked<float> HorizontalPrecisionError { get; set; }

        /// <summary>
        /// The latitude in degrees. 
        /// </summary>
        /// <value>The sonar latitude in degrees</value>
        Checked<double> Latitude { get; set; }

        /// <summary>
        /// The longitude in degrees.
        /// </summary>
        /// <value>The sonar longitude in degrees</value>
        Checked<double> Longitude { get; set; }

        /// <summary>
        /// The relative offset to the east in meters from the origin of the sonar image.
        /// </summary>
        /// <value>The relative east offset in meters</value>
        Checked<double> OffsetEast { get; set; }

        /// <summary>
        /// flag indicating whether offset is calculated from lat lon
        /// </summary>
        bool OffsetIsFromLatLongFlag { get; set; }

        /// <summary>
        /// The relative offset to the north in meters from the origin of the sonar image.
        /// </summary>
        /// <value>The relative north offset in meters</value>
        Checked<double> OffsetNorth { get; set; }

        /// <summary>
        /// The sonar pitch angle.
        /// </summary>
        /// <value>The pitch angle of the sonar in degrees</value>
        /// <remarks>Values are -180 to 180</remarks>
        Checked<float> PitchAngle { get; set; }

        /// <summary>
        /// The sonar pitch angle rate
        /// </summary>
        /// <value>The pitch rate of the sonar in degrees/second</value>
        Checked<float> PitchRate { get; set; }

        /// <summary>
        /// The sonar roll angle.
        /// </summary>
        /// <value>The roll angle of the sonar in degrees</value>
        Checked<float> RollAngle { get; set; }

        /// <summary>
        /// The sonar roll rate.
        /// </summary>
        /// <value>The roll rate of the sonar in degrees/sec</value>
        Checked<float> RollRate { get; set; }

        /// <summary>
        /// Source of the position and orientation data.
        /// </summary>
        string Source { get; set; }

        /// <summary>
        /// The speed over ground.
        /// </summary>
        /// <value>The speed over ground of the vessel carrying the sonar in m/s</value>
        Checked<float> SpeedOverGround { get; set; }

        /// <summary>
        /// The time that the navigation data was precise for.
        /// </summary>
        /// <value>The UNIX timestamp for the navigation data</value>
        Checked<double> TimeStamp { get; set; }

        /// <summary>
        /// Any user defined NMEA style data.
        /// </summary>
        string UserNavString { get; set; }

        /// <summary>
        /// The Vertical Precision Error in meters.
        /// </summary>
        /// <remarks>Needed to generate the NMEA "GST" string.</remarks>
        /// <value>The approximate vertical positional error</value>
        Checked<float> VerticalPrecisionError { get; set; }

        /// <summary>
        /// The yaw.
        /// </summary>
        /// <value>The sonar yaw angle in degrees</value>
        /// <remarks>Values are -180 to 180</remarks>
        Checked<float> YawAngle { get; set; }

        /// <summary>
        /// The yaw rate.
        /// </summary>
        /// <value>The sonar yaw rate in degrees/sec</value>
        Checked<float> YawRate { get; set; }
    }
}
