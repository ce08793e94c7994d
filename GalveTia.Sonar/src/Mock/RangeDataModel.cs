/*
 * Provides a fixed range profile of ninety zero samples, handed out as one list for ranges,
 * bearings and intensities, alongside constant zero field-of-view angles, a zero threshold and a
 * resolution of 1.0.
 */
using System.Collections.Generic;

namespace GalveTia.Sonar.Mock
{
    using Interfaces;

    public sealed class RangeDataModel : IRangeData
    {
        public static RangeDataModel RangeData = new RangeDataModel();

        private List<float> _Data;

        public RangeDataModel()
        {
            // Wrapping new float[90] fills the list with ninety zeros, so its Count is 90 from the
            // start.
            _Data = new List<float>(new float[90]);
        }

        public float FOVMaxAngle { get { return 0f; } }
        public float FOVMinAngle { get { return 0f; } }
        /// <summary>
        /// All three getters return the same list, so a change made through one shows up in the
        /// other two.
        /// </summary>
        public IList<float> GetRanges() { return _Data; }
        public IList<float> GetBearings() { return _Data; }
        public IList<float> GetIntensities() { return _Data; }
        public ushort IntensityThreshold { get { return 0; } }
        public double RangeResolution { get { return 1.0; } }

        public IRangeData Clone()
        {
            // Returns a new instance with fresh zeros rather than a copy of this one's list.
            return new RangeDataModel();
        }

        public void Dispose()
        {
        }
    }
}
