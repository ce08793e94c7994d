using System;
using System.Collections.Generic;

namespace GalveTia.Sonar.Interfaces
{
    /// <summary>
    /// Provides the range data for a control range of the Ping or the entire ping
    /// </summary>
    public interface IRangeData : IDisposable
    {
        /// <summary>
        /// Returns an independent IRangeData so that callers can keep range data beyond the life of
        /// the source.
        /// </summary>
        IRangeData Clone();

        /// <summary>
        /// The max angle of the field of view of the Sonar in degrees
        /// </summary>
        float FOVMaxAngle { get; }

        /// <summary>
        /// The min angle of the field of view of the Sonar in degrees
        /// </summary>
        float FOVMinAngle { get; }

        /// <summary>
        /// Returns the ranges (in meters) array as an sonar view range samples for a sonar view
        /// </summary>
        IList<float> GetRanges();

        /// <summary>
        /// Returns the bearings (in degrees) array as an sonar view bearing samples for a sonar view
        /// </summary>
        IList<float> GetBearings();

        /// <summary>
        /// Returns the intensities array as an sonar view range samples for a sonar view
        /// </summary>
        IList<float> GetIntensities();

        /// <summary>
        /// The threshold at or below which should not be displayed to the operator.  This is set by the sonar
        /// </summary>
        ushort IntensityThreshold { get; }

        /// <summary>
        /// The range resolution of the ping image in meters
        /// </summary>
        /// <value>Range resolution in meters as a double</value>
        double RangeResolution { get; }
    }
}
