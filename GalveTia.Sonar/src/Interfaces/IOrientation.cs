using System;

namespace GalveTia.Sonar.Interfaces
{
    // Represents the current orientation of the sonar at one point in time.
    public interface IOrientation : IDisposable
    {
        // Stores orientation data.
        OrientationData Data {
            // OrientationData is a struct, so this getter hands back a copy; to change a field,
            // read the value, edit it and assign it back.
            get;
            set;
        }

        // Stores the results of PTVCalibrator.
        CalibrationData PanTiltCalibrationData { get; set; }

        /// <summary>
        /// A Unix format timestamp for our current orientation data.
        /// </summary>
        double Timestamp {
            // Unix format timestamp kept as a double, which allows fractional parts.
            get;
            set;
        }
    }
}
