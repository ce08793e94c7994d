/*
 * Wraps a native color image from the zalvenor4 library behind a disposable C# object whose only
 * state is a HandleRef to the native pointer and a disposed flag. Each public member follows one
 * pattern. It throws ObjectDisposedException once disposed, calls the matching native function
 * with the handle, and calls GC.KeepAlive. It then turns any nonzero status into an SdkException
 * and returns the out value. The members cover pixel access, raw row and buffer pointers, boundary
 * segments, image geometry, conversions between pixels and range or bearing, and saving to PPM.
 * The native image lives until Dispose or the finalizer calls Destroy.
 */
namespace ZALVENOR
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Wraps the SDK's color image
    /// </summary>
    public class ColorImage : IDisposable
    {
      /// <summary>
      /// Pairs this wrapper with the native image pointer, so the marshaler passes the raw pointer
      /// while keeping the wrapper reachable during each call; it is assigned once, in a
      /// constructor.
      /// </summary>
      readonly HandleRef _handle;
      /// <summary>
      /// Set once by Dispose(bool) and never cleared. Every public member except Dispose checks it
      /// before touching the native pointer, because that pointer has been destroyed by then.
      /// </summary>
      bool _disposed = false;

      /// <summary>
      /// Allocates a new native image and stores the returned pointer as given; this instance
      /// releases it in Dispose or its finalizer.
      /// </summary>
      public ColorImage()
      {
          var result = NativeMethods.BVTColorImage_Create();
          _handle = new HandleRef(this, result);
      }

        // handle for an image that the SDK creates and returns to C#; this instance destroys it
      internal ColorImage(IntPtr p)
        {
          // Nothing records which constructor was used, so Dispose treats this handle exactly like
          // one from the public constructor.
          _handle = new HandleRef(this, p);
        }

        /// <summary>
        /// Runs only when Dispose was never called, and releases the native image from the
        /// finalizer thread through Dispose(false).
        /// </summary>
        ~ColorImage()
        {
          Dispose(false);                
        }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize follows the release so the finalizer does not run for an object
            // whose native image is already gone; the _disposed guard would also turn that later
            // call into a no-op.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is not consulted, so explicit disposal and finalization both call Destroy.
        /// _disposed is set before Destroy, so a second Dispose returns early instead of destroying
        /// the same pointer twice. Destroy's return value is not used.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
          if (_disposed)
              return;

          _disposed = true;
          NativeMethods.BVTColorImage_Destroy(_handle);
        }

        /// <summary>
        /// Gets the pixel at a given row and column.
        /// </summary>
        /// <param name="row">the row, in pixels, to query.  The origin (0,0) is at top-left.</param>
        /// <param name="col">the column, in pixels, to query</param>
        /// <returns>The the 32-bit value of the pixel.</returns>
        public UInt32 GetPixel(int row, int col)
        {
            // Row and column go to the SDK unchecked; if the SDK rejects out-of-range coordinates
            // with a nonzero status, that becomes an SdkException.
            if(_disposed)
                throw new System.ObjectDisposedException("BVTColorImage");

            UInt32 pixel;
            var result = NativeMethods.BVTColorImage_GetPixel(_handle,  row,  col, out pixel);
            // Keeps this wrapper reachable until the native call has returned, so the finalizer
            // cannot destroy the image while the SDK is still using it; every native call in the
            // class is followed by the same step.
            GC.KeepAlive(this);

            // Zero means success for every status-returning call in this class; any other value is
            // wrapped in SdkException with the code unchanged.
            if (result != 0)
                throw new SdkException(result);

            return pixel; 
        }

        /// <summary>
        /// Writes the full 32-bit pixel value as given; failures throw just as in GetPixel.
        /// </summary>
        public void SetPixel(int row, int col, UInt32 pixel)
        {
            if(_disposed)
                throw new System.ObjectDisposedException("BVTColorImage");

            var result = NativeMethods.BVTColorImage_SetPixel(_handle,  row,  col, pixel);
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);
        }
        
        /// <summary>
        /// Makes the same native call as SetPixel, but a nonzero status becomes false instead of an
        /// exception. A disposed instance still throws ObjectDisposedException, because that check
        /// comes before the call. Example: status 0 gives true, and any other status, positive or
        /// negative, gives false.
        /// </summary>
        public bool TrySetPixel(int row, int col, UInt32 pixel)
        {
            if(_disposed)
                throw new System.ObjectDisposedException("BVTColorImage");

            var result = NativeMethods.BVTColorImage_SetPixel(_handle,  row,  col, pixel);
            GC.KeepAlive(this);

            if (result != 0)
                return false;
            
            return true;
        }

        /// <summary>
        /// Returns a raw pointer into the SDK's data for one row. GC.KeepAlive covers only the
        /// native call, so nothing here ties the pointer to this wrapper afterwards; the caller
        /// must keep the ColorImage reachable and undisposed while reading through it.
        /// </summary>
        public IntPtr GetRow(int row)
        {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTColorImage");

            IntPtr rowPointer;
            var result = NativeMethods.BVTColorImage_GetRow(_handle, row, out rowPointer);
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);
            
            return rowPointer;
        }

        /// <summary>
        /// Like GetRow but for the whole buffer. Each read calls into the SDK again rather than
        /// caching the pointer, and the same lifetime rule applies to the result.
        /// </summary>
        public IntPtr Bits
        {
            get
            {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTColorImage");

            IntPtr bitsPointer;
            var result = NativeMethods.BVTColorImage_GetBits(_handle, out bitsPointer);
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);
            
            return bitsPointer;
            }
        }

        /// <summary>
        /// data is a blittable UInt32 array, so the marshaler pins it and passes the address of its
        /// first element. len is passed through unchanged, and nothing here compares it with
        /// data.Length.
        /// </summary>
        public void CopyBits(UInt32[] data, UInt32 len)
        {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTColorImage");

            var result = NativeMethods.BVTColorImage_CopyBits(_handle, data, len);
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);
        }

        /// <summary>
        /// Read fresh from the SDK on each access; it goes together with the index-based boundary
        /// methods below.
        /// </summary>
        public int BoundaryCount
        {
            get
            {
                if(_disposed)
                    throw new System.ObjectDisposedException("BVTColorImage");

                int count;
                var result = NativeMethods.BVTColorImage_GetBoundaryCount(_handle, out count);
                GC.KeepAlive(this);

                if (result != 0)
                    throw new SdkException(result);
                    
                return count;
            }
        }

        /// <summary>
        /// index goes to the SDK unchecked. A rejected index comes back as a nonzero status and
        /// thus an SdkException, in which case the caller never sees the four out values.
        /// </summary>
        public void GetBoundaryLineSegment(int index, out float x0, out float y0, out float x1, out float y1)
        {
            if(_disposed)
                throw new System.ObjectDisposedException("BVTColorImage");

            var result = NativeMethods.BVTColorImage_GetBoundaryLineSegment(_handle, index, out x0, out y0, out x1, out y1);
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);
        }

        /// <summary>
        /// Takes the same unchecked boundary index as GetBoundaryLineSegment and returns a single
        /// float, with the same exception behavior.
        /// </summary>
        public float GetBoundaryRadiansApproximate(int index)
        {
            if(_disposed)
                throw new System.ObjectDisposedException("BVTColorImage");

            float radians;
            var result = NativeMethods.BVTColorImage_GetBoundaryRadiansApproximate(_handle, index, out radians);
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);
            
            return radians;
        }

        /// <summary>
        /// The native entry point takes byte[], so the file name is converted by
        /// InteropHelpers.StringToUtf8Ptr before the call. Any nonzero status from the save
        /// surfaces as SdkException.
        /// </summary>
        public void SavePPM(string file_name)
        {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTColorImage");

            var result = NativeMethods.BVTColorImage_SavePPM(_handle, InteropHelpers.StringToUtf8Ptr(file_name));
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);
        }

        /// <summary>
        /// Height and Width are queried from the SDK on every access, not cached, so a loop bound
        /// such as row &lt; img.Height costs one native call per iteration.
        /// </summary>
        public int Height
        {
            get
            {
                if(_disposed)
                    throw new System.ObjectDisposedException("BVTColorImage");

                int height;
                var result = NativeMethods.BVTColorImage_GetHeight(_handle, out height);
                GC.KeepAlive(this);

                if (result != 0)
                    throw new SdkException(result);
                    
                return height;
            }
        }

        public int Width
        {
            get
            {
                if(_disposed)
                    throw new System.ObjectDisposedException("BVTColorImage");

                int width;
                var result = NativeMethods.BVTColorImage_GetWidth(_handle, out width);
                GC.KeepAlive(this);

                if (result != 0)
                    throw new SdkException(result);
                    
                return width;
            }
        }

        public float MaxRangeOfPixel
        {
            get
            {
                if(_disposed)
                    throw new System.ObjectDisposedException("BVTColorImage");

                float maxRange;
                var result = NativeMethods.BVTColorImage_GetMaxRangeOfPixel(_handle, out maxRange);
                GC.KeepAlive(this);

                if (result != 0)
                    throw new SdkException(result);
                    
                return maxRange;
            }
        }

        /// <summary>
        /// The native int is cast straight to ImageType with no range check, so a code the enum
        /// does not name yields an unnamed ImageType value instead of an error.
        /// </summary>
        public ImageType ImageType
        {
            get
            {
                if(_disposed)
                    throw new System.ObjectDisposedException("BVTColorImage");

                int type;
                var result = NativeMethods.BVTColorImage_GetImageType(_handle, out type);
                GC.KeepAlive(this);

                if (result != 0)
                    throw new SdkException(result);
                    
                return (ImageType)type;
            }
        }

        public double RangeResolution
        {
            get
            {
                if(_disposed)
                    throw new System.ObjectDisposedException("BVTColorImage");

                double resolution;  // careful here, resolutions are sometimes fractional.
                var result = NativeMethods.BVTColorImage_GetRangeResolution(_handle, out resolution);
                GC.KeepAlive(this);

                if (result != 0)
                    throw new SdkException(result);
                    
                return resolution;
            }
        }

        /// <summary>
        /// Both resolutions are doubles, while the FOV angles and the MaxRangeOfPixel value in this
        /// class are floats.
        /// </summary>
        public double BearingResolution
        {
            get
            {
                if(_disposed)
                    throw new System.ObjectDisposedException("BVTColorImage");

                double resolution;  // careful here, resolutions are sometimes fractional.
                var result = NativeMethods.BVTColorImage_GetBearingResolution(_handle, out resolution);
                GC.KeepAlive(this);

                if (result != 0)
                    throw new SdkException(result);
                    
                return resolution;
            }
        }

        /// <summary>
        /// OriginRow and OriginCol are separate native calls, so reading both costs two round trips
        /// and two status checks.
        /// </summary>
        public int OriginRow
        {
            get
            {
                if(_disposed)
                    throw new System.ObjectDisposedException("BVTColorImage");

                int row;
                var result = NativeMethods.BVTColorImage_GetOriginRow(_handle, out row);
                GC.KeepAlive(this);

                if (result != 0)
                    throw new SdkException(result);
                    
                return row;
            }
        }

        public int OriginCol
        {
            get
            {
                if(_disposed)
                    throw new System.ObjectDisposedException("BVTColorImage");

                int column;
                var result = NativeMethods.BVTColorImage_GetOriginCol(_handle, out column);
                GC.KeepAlive(this);

                if (result != 0)
                    throw new SdkException(result);
                    
                return column;
            }
        }

        /// <summary>
        /// Returns a double, but GetPixelCoordinateAtRangeBearing takes floats. Feeding this value
        /// back therefore needs an explicit cast that narrows it, so a pixel to range to pixel
        /// round trip passes through float precision.
        /// </summary>
        public double GetPixelRange(int row, int col)
        {
            if(_disposed)
                throw new System.ObjectDisposedException("BVTColorImage");

            double range;
            var result = NativeMethods.BVTColorImage_GetPixelRange(_handle, row, col, out range);
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);
            
            return range;
        }

        /// <summary>
        /// Same pattern as GetPixelRange, for bearing, and also returned as a double.
        /// </summary>
        public double GetPixelRelativeBearing(int row, int col)
        {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTColorImage");

            double bearing;
            var result = NativeMethods.BVTColorImage_GetPixelRelativeBearing(_handle, row, col, out bearing);
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);
            
            return bearing;
        }

        /// <summary>
        /// Works in the opposite direction to GetPixelRange and GetPixelRelativeBearing: it takes a
        /// float range and bearing and writes a pixel position into x and y. On a nonzero status
        /// the method throws, so the out values never reach the caller.
        /// </summary>
        public void GetPixelCoordinateAtRangeBearing(float range, float bearing, out int x, out int y)
        {
            if(_disposed)
                throw new System.ObjectDisposedException("BVTColorImage");

            var result = NativeMethods.BVTColorImage_GetPixelCoordinateAtRangeBearing(_handle, range, bearing, out x, out y);
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);
        }

        /// <summary>
        /// The outputs are named x and y rather than row and col; which of them corresponds to
        /// GetPixel's row or column is decided by the SDK.
        /// </summary>
        public void GetPixelCoordinateAtXY(float x_meters, float y_meters, out int x, out int y)
        {
            if(_disposed)
                throw new System.ObjectDisposedException("BVTColorImage");

            var result = NativeMethods.BVTColorImage_GetPixelCoordinateAtXY(_handle, x_meters, y_meters, out x, out y);
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);
        }

        /// <summary>
        /// FOVMinAngle and FOVMaxAngle are floats, and each access is a separate native call with
        /// its own status check.
        /// </summary>
        public float FOVMinAngle
        {
            get
            {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTColorImage");

            float angle;
            var result = NativeMethods.BVTColorImage_GetFOVMinAngle(_handle, out angle);
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);
            
            return angle;
            }
        }

        public float FOVMaxAngle
        {
            get
            {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTColorImage");

            float angle;
            var result = NativeMethods.BVTColorImage_GetFOVMaxAngle(_handle, out angle);
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);
            
            return angle;
            }
        }

        //UNSAFE LOW-LEVEL OBJECT.
        internal HandleRef Handle
        {
            // Hands out the handle without the _disposed check, so an internal caller must make
            // sure the image is still alive before passing it to native code.
            get { return _handle; }
        }

        /// <summary>
        /// Every import binds to the zalvenor4 library with the Cdecl convention and an EntryPoint
        /// equal to the method name. Int32 results are status codes in which zero means success.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("zalvenor4", EntryPoint="BVTColorImage_Create", CallingConvention=CallingConvention.Cdecl)]
            public static extern IntPtr BVTColorImage_Create();

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_Destroy", CallingConvention=CallingConvention.Cdecl)]
            public static extern IntPtr BVTColorImage_Destroy(HandleRef obj);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetPixel", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetPixel(HandleRef obj, int row, int col, out UInt32 pixel);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_SetPixel", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_SetPixel(HandleRef obj, int row, int col, UInt32 pixel);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetRow", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetRow(HandleRef obj, int row, out IntPtr rowPointer);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetBits", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetBits(HandleRef obj, out IntPtr bitsPointer);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_CopyBits", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_CopyBits(HandleRef obj, UInt32[] data, UInt32 len);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetBoundaryCount", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetBoundaryCount(HandleRef obj, out int count);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetBoundaryLineSegment", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetBoundaryLineSegment(HandleRef obj, int index, out float x0, out float y0, out float x1, out float y1);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetBoundaryRadiansApproximate", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetBoundaryRadiansApproximate(HandleRef obj, int index, out float radians);

            /// <summary>
            /// Receives the byte array built by InteropHelpers.StringToUtf8Ptr rather than a
            /// string, so no string marshaling takes place for the file name.
            /// </summary>
            [DllImport("zalvenor4", EntryPoint="BVTColorImage_SavePPM", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_SavePPM(HandleRef obj, byte[] file_name);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetHeight", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetHeight(HandleRef obj, out int height);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetWidth", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetWidth(HandleRef obj, out int width);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetMaxRangeOfPixel", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetMaxRangeOfPixel(HandleRef obj, out float maxRange);

            /// <summary>
            /// The image type crosses the boundary as a plain int; the enum cast happens in the
            /// ImageType property.
            /// </summary>
            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetImageType", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetImageType(HandleRef obj, out int type);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetRangeResolution", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetRangeResolution(HandleRef obj, out double resolution);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetBearingResolution", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetBearingResolution(HandleRef obj, out double resolution);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetOriginRow", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetOriginRow(HandleRef obj, out int row);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetOriginCol", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetOriginCol(HandleRef obj, out int column);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetPixelRange", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetPixelRange(HandleRef obj, int row, int col, out double range);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetPixelRelativeBearing", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetPixelRelativeBearing(HandleRef obj, int row, int col, out double bearing);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetPixelCoordinateAtRangeBearing", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetPixelCoordinateAtRangeBearing(HandleRef obj, float range, float bearing, out int x, out int y);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetPixelCoordinateAtXY", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetPixelCoordinateAtXY(HandleRef obj, float x_meters, float y_meters, out int x, out int y);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetFOVMinAngle", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetFOVMinAngle(HandleRef obj, out float angle);

            [DllImport("zalvenor4", EntryPoint="BVTColorImage_GetFOVMaxAngle", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTColorImage_GetFOVMaxAngle(HandleRef obj, out float angle);
        }
    }


} //end ZALVENOR namespace
