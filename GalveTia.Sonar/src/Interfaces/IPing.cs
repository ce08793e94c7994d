using System;

namespace GalveTia.Sonar.Interfaces
{
    /// <summary>
    /// A single ping from one head, with its range window, timestamp and the navigation and
    /// orientation data attached to it.
    /// </summary>
    public interface IPing : IDisposable
    {
        // Makes a copy of this object
        IPing Clone();

        // The Ping's Head object
        IHead Head {
            get;
        }

        /// <summary>
        /// Gets the Ping's field of view left and right angles.
        /// </summary>
        void GetFOV(out float minAngleInDegrees, out float maxAngleInDegrees);

        /// <summary>
        /// Check this before reading NavDataCopy, which is a copy and not a live reference.
        /// </summary>
        bool HasNavData { get; }

        /// <summary>
        /// Identifies the head that produced this ping, alongside the Head object.
        /// </summary>
        int HeadID { get; }

        /// <summary>
        /// The property name marks the result as a copy, so changes made to it do not alter the
        /// ping; use SetNavData to store new data.
        /// </summary>
        INavData NavDataCopy { get; }

        // ID number for the Ping. This number increments sequentially since ping capture started.
        int PingNumber {
            get;
        }

        // The minimum range that the sonar will acquire. In meters.
        float StartRange { get; set; }

        // The maximum range that the sonar will acquire. In meters.
        float StopRange { get; set; }


        // Timestamp in milliseconds since Unix epoch.
        double TimeStamp {
            get;
            set;
        }

        /// <summary>
        /// Gets the difference between GMT and the timezone of the data capture
        /// </summary>
        int TimeZoneOffset { get; set; }

        /// <summary>
        /// Attaches navigation data to this ping; HasNavData reports whether any is present.
        /// </summary>
        void SetNavData( INavData data );

        /// <summary>
        /// Feeds GetPositionerRotations, which reads its rotations from the orientation set here.
        /// </summary>
        void SetPositionerOrientation( IOrientation orient );

        // Retrieves the current positioner rotations from our associated orientation data object.
        void GetPositionerRotations( out double x,out double y,out double z );
    }
}
