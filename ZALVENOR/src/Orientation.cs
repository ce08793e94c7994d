using System;
using System.Runtime.InteropServices;

namespace ZALVENOR
{
    /// <summary>
    /// Owns one native orientation: how one object (sonar, head, positioner, vehicle ...) is
    /// turned and offset against another, the positioner's calibration, and a timestamp.
    /// </summary>
    public class Orientation : IDisposable
    {
        /// <summary>
        /// Pairs the pointer with this wrapper so the wrapper stays reachable during a native call.
        /// The pointer never changes, and only _disposed marks it unusable.
        /// </summary>
        private readonly HandleRef _handle;
        private bool _disposed;

        public Orientation()
        {
            // Create reports no status, so a failed creation is not detected here. A zero pointer
            // would be wrapped as it is.
            IntPtr p = NativeMethods.BVTOrientation_Create();
            _handle = new HandleRef(this, p);
        }

        /// <summary>
        /// Wraps a pointer obtained elsewhere. This instance then owns it and destroys it on
        /// Dispose or finalization.
        /// </summary>
        internal Orientation(IntPtr p)
        {
            _handle = new HandleRef(this, p);
        }

        ~Orientation()
        {
            // Skipped once Dispose() has completed, because Dispose suppresses finalization.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) { return; }
            // Set before Destroy, so a repeat Dispose, or the finalizer after a failing Destroy,
            // returns without destroying the pointer again.
            _disposed = true;
            NativeMethods.BVTOrientation_Destroy(_handle);
        }

        /// <summary>
        /// Returns the pointer without checking _disposed.
        /// </summary>
        internal HandleRef Handle { get { return _handle; } }

        public void GetData(out int source, out int target,
            out double x_axis_degrees, out double y_axis_degrees, out double z_axis_degrees,
            out double x_axis_offset, out double y_axis_offset, out double z_axis_offset)
        {
            // All eight values are filled by one native call. Angles and offsets are doubles,
            // while source and target are plain ints with no range or enum check.
            InteropHelpers.Check(this, NativeMethods.BVTOrientation_GetData(Live(), out source, out target,
                out x_axis_degrees, out y_axis_degrees, out z_axis_degrees,
                out x_axis_offset, out y_axis_offset, out z_axis_offset));
        }

        public void SetData(int source, int target,
            double x_axis_degrees, double y_axis_degrees, double z_axis_degrees,
            double x_axis_offset, double y_axis_offset, double z_axis_offset)
        {
            // Every field is written at once. To change one value, read the others with GetData
            // first and pass them back.
            InteropHelpers.Check(this, NativeMethods.BVTOrientation_SetData(Live(), source, target,
                x_axis_degrees, y_axis_degrees, z_axis_degrees, x_axis_offset, y_axis_offset, z_axis_offset));
        }

        /// <summary>
        /// The head orientation, then for the X, Y and Z axes in turn the raw register direction,
        /// the affected axis and the axis direction.
        /// </summary>
        public void GetPanTiltCalibrationData(out int head_orientation,
            out int x_raw, out int x_affected, out int x_dir,
            out int y_raw, out int y_affected, out int y_dir,
            out int z_raw, out int z_affected, out int z_dir)
        {
            // All ten values are ints, so the compiler cannot catch two swapped arguments. The
            // order must match the native signature exactly.
            InteropHelpers.Check(this, NativeMethods.BVTOrientation_GetPanTiltCalibrationData(Live(), out head_orientation,
                out x_raw, out x_affected, out x_dir, out y_raw, out y_affected, out y_dir,
                out z_raw, out z_affected, out z_dir));
        }

        public void SetPanTiltCalibrationData(int head_orientation,
            int x_raw, int x_affected, int x_dir,
            int y_raw, int y_affected, int y_dir,
            int z_raw, int z_affected, int z_dir)
        {
            // Same argument order as GetPanTiltCalibrationData, so values read there can be passed
            // back unchanged.
            InteropHelpers.Check(this, NativeMethods.BVTOrientation_SetPanTiltCalibrationData(Live(), head_orientation,
                x_raw, x_affected, x_dir, y_raw, y_affected, y_dir, z_raw, z_affected, z_dir));
        }

        /// <summary>
        /// Unix seconds.
        /// </summary>
        public double Timestamp
        {
            get
            {
                double timestamp;
                InteropHelpers.Check(this, NativeMethods.BVTOrientation_GetTimestamp(Live(), out timestamp));
                return timestamp;
            }
        }

        public void SetTimestamp(double timestamp)
        {
            // The timestamp is forwarded unchecked, and NaN or negative values are left to the
            // native side.
            InteropHelpers.Check(this, NativeMethods.BVTOrientation_SetTimestamp(Live(), timestamp));
        }

        private HandleRef Live()
        {
            // The message names the native type rather than this class.
            if (_disposed) { throw new ObjectDisposedException("BVTOrientation"); }
            return _handle;
        }

        private static class NativeMethods
        {
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr BVTOrientation_Create();
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr BVTOrientation_Destroy(HandleRef obj);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTOrientation_GetData(HandleRef obj, out int source, out int target,
                out double x_axis_degrees, out double y_axis_degrees, out double z_axis_degrees,
                out double x_axis_offset, out double y_axis_offset, out double z_axis_offset);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTOrientation_SetData(HandleRef obj, int source, int target,
                double x_axis_degrees, double y_axis_degrees, double z_axis_degrees,
                double x_axis_offset, double y_axis_offset, double z_axis_offset);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTOrientation_GetPanTiltCalibrationData(HandleRef obj, out int head_orientation,
                out int x_raw, out int x_affected, out int x_dir, out int y_raw, out int y_affected, out int y_dir,
                out int z_raw, out int z_affected, out int z_dir);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTOrientation_SetPanTiltCalibrationData(HandleRef obj, int head_orientation,
                int x_raw, int x_affected, int x_dir, int y_raw, int y_affected, int y_dir,
                int z_raw, int z_affected, int z_dir);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTOrientation_GetTimestamp(HandleRef obj, out double timestamp);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTOrientation_SetTimestamp(HandleRef obj, double timestamp);
        }
    }
}
