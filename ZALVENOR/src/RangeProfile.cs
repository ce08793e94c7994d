using System;
using System.Runtime.InteropServices;

namespace ZALVENOR
{
    /// <summary>
    /// Owns one native range profile: for each beam, the range, bearing and intensity of the
    /// first return above the generator's intensity threshold. A range of 999 or more means the
    /// beam saw nothing.
    /// </summary>
    public class RangeProfile : IDisposable
    {
        /// <summary>
        /// The HandleRef ties the native pointer to this wrapper, so the wrapper cannot be
        /// collected while a P/Invoke call that receives it is still running.
        /// </summary>
        private readonly HandleRef _handle;
        private bool _disposed;

        /// <summary>
        /// Adopts a pointer from ImageGenerator; this instance destroys it.
        /// </summary>
        internal RangeProfile(IntPtr p)
        {
            _handle = new HandleRef(this, p);
        }

        ~RangeProfile()
        {
            // Finalizer path, used when Dispose was never called. It still destroys the native
            // profile, because the GC cannot reclaim that memory.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The native profile has already been destroyed, so the finalizer has nothing left to
            // do.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) { return; }
            // The flag is set before the destroy call. A second Dispose, or a finalizer after
            // Dispose, therefore never destroys the same pointer twice.
            _disposed = true;
            // The value that Destroy returns is ignored.
            NativeMethods.OBNORORangeProfile_Destroy(_handle);
        }

        /// <summary>
        /// Number of values (beams) in the profile.
        /// </summary>
        public int Count
        {
            // The beam count is the length to size the arrays for the Copy methods.
            get
            {
                int count;
                // Every getter and copy method gets the handle through Live(). After Dispose they
                // throw ObjectDisposedException before any native call is made.
                InteropHelpers.Check(this, NativeMethods.OBNORORangeProfile_GetCount(Live(), out count));
                return count;
            }
        }

        public float FOVMinAngle
        {
            get
            {
                float angle;
                InteropHelpers.Check(this, NativeMethods.OBNORORangeProfile_GetFOVMinAngle(Live(), out angle));
                return angle;
            }
        }

        public float FOVMaxAngle
        {
            get
            {
                float angle;
                InteropHelpers.Check(this, NativeMethods.OBNORORangeProfile_GetFOVMaxAngle(Live(), out angle));
                return angle;
            }
        }

        public ushort IntensityThreshold
        {
            get
            {
                ushort threshold;
                InteropHelpers.Check(this, NativeMethods.OBNORORangeProfile_GetIntensityThreshold(Live(), out threshold));
                return threshold;
            }
        }

        public double RangeResolution
        {
            get
            {
                double resolution;
                InteropHelpers.Check(this, NativeMethods.OBNORORangeProfile_GetRangeResolution(Live(), out resolution));
                return resolution;
            }
        }

        /// <summary>
        /// Copies the first 'count' ranges (metres) into 'ranges'.
        /// </summary>
        public void CopyRangeValues(float[] ranges, int count)
        {
            InteropHelpers.Check(this, NativeMethods.OBNORORangeProfile_CopyRangeValues(Live(), ranges, count));
        }

        /// <summary>
        /// Copies the first 'count' bearings (degrees) into 'bearings'.
        /// </summary>
        public void CopyBearingValues(float[] bearings, int count)
        {
            InteropHelpers.Check(this, NativeMethods.OBNORORangeProfile_CopyBearingValues(Live(), bearings, count));
        }

        public void CopyIntensityValues(ushort[] intensities, int count)
        {
            InteropHelpers.Check(this, NativeMethods.OBNORORangeProfile_CopyIntensityValues(Live(), intensities, count));
        }

        private HandleRef Live()
        {
            // The exception carries the native type name, not the name of this class.
            if (_disposed) { throw new ObjectDisposedException("OBNORORangeProfile"); }
            return _handle;
        }

        /// <summary>
        /// Entry points into the zalvenor4 library, all using cdecl. Apart from Destroy, each
        /// returns an int status that is handed to InteropHelpers.Check with this instance.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr OBNORORangeProfile_Destroy(HandleRef obj);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNORORangeProfile_GetCount(HandleRef obj, out int count);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNORORangeProfile_GetFOVMinAngle(HandleRef obj, out float angle);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNORORangeProfile_GetFOVMaxAngle(HandleRef obj, out float angle);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNORORangeProfile_GetIntensityThreshold(HandleRef obj, out ushort threshold);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNORORangeProfile_GetRangeResolution(HandleRef obj, out double resolution);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNORORangeProfile_CopyRangeValues(HandleRef obj, float[] ranges, int count);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNORORangeProfile_CopyBearingValues(HandleRef obj, float[] bearings, int count);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNORORangeProfile_CopyIntensityValues(HandleRef obj, ushort[] intensities, int count);
        }
    }
}
