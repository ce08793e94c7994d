using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ZALVENOR
{
    /// <summary>
    /// Managed object that encapsulates the OBNOROMagImage native C object.
    /// After the image cannot be used with the OBNOROSonar the application still owns the image
    /// this object must be disposed to destroy it.
    /// </summary>
    public class MagImage : IDisposable
    {
        // Handle to underlying native object
        private readonly HandleRef _handle;

        // Flag for detecting object disposal
        private bool _disposed = false;

        // Instances of this class cannot be instantiated directly. The OBNOROSonar object creates this one.
        internal MagImage(IntPtr p)
        {
            // HandleRef pairs the pointer with this wrapper, so the wrapper stays reachable for as
            // long as a native call that receives the handle is running.
            _handle = new HandleRef(this, p);
        }


        /// <summary>
        /// Every entry point uses Cdecl and, except Destroy, returns an int status where 0 alone
        /// means success. The public members turn any other value into an SdkException carrying
        /// that code.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// Dispose discards the pointer returned here.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern System.IntPtr OBNOROMagImage_Destroy(HandleRef obj);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetPixel(HandleRef obj, int row, int col, out ushort pixel);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetRow(HandleRef obj, int row, out ushort rowPointer);


            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetBits(HandleRef obj, out ushort bitsPointer);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_CopyBits(HandleRef obj, ushort[] data, uint len);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_SavePGM(HandleRef obj, byte[] file_name);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetHeight(HandleRef obj, out int height);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetWidth(HandleRef obj, out int width);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetMaxRangeOfPixel(HandleRef obj, out float maxRange);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetImageType(HandleRef obj, out int type);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetRangeResolution(HandleRef obj, out double resolution);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetBearingResolution(HandleRef obj, out double resolution);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetOriginRow(HandleRef obj, out int row);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetOriginCol(HandleRef obj, out int column);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetPixelRange(HandleRef obj, int row, int col, out double range);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetPixelRelativeBearing(HandleRef obj, int row, int col, out double bearing);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetPixelCoordinateAtRangeBearing(HandleRef obj, float range, float bearing, out int x, out int y);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetPixelCoordinateAtXY(HandleRef obj, float x_meters, float y_meters, out int x, out int y);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetFOVMinAngle(HandleRef obj, out float angle);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROMagImage_GetFOVMaxAngle(HandleRef obj, out float angle);
        }





        /// <summary>
        /// Disposes of the mag image structure (just native structure, but we keep the name consistent between APIs)
        /// </summary>
        ~MagImage()
        {
            // Dispose(bool) does not branch on disposing, so a finalized image still calls the
            // native destroy, just on the finalizer thread.
            Dispose(false);
        }

        /// <summary>
        /// Dispose of this object and the underlying native structure.
        /// For the Mag image this just destroys the structure that was created by the SonarFileReader. The pixel data
        /// is actually created by the SonarFileReader itself and will be destroyed when the SonarFileReader object is destroyed.
        ///
        /// Users of this SDK are required to destroy this object before destroying the SonarFileReader that this image data came from.
        /// </summary>
        public void Dispose()
        {
            // This runs before SuppressFinalize, so if it throws, the finalizer stays registered.
            // The finalizer then finds _disposed already set and does nothing.
            Dispose(true);
            // Once the native structure is gone, the finalizer has nothing left to release.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Disposes of the mag image structure.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!_disposed)
            {
                // The flag is set before the native destroy, so Destroy runs at most once per
                // instance. This holds even if that call throws, and for later Dispose calls and
                // the finalizer.
                _disposed = true;
                // This frees only the image structure. The pixel buffer belongs to the reader that
                // produced the image, which is why the image must be disposed before that reader.
                NativeMethods.OBNOROMagImage_Destroy(_handle);
            }
        }


        /// <summary>
        /// Get the value of the pixel data at given row and column.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns>value of the pixel data</returns>
        /// <remarks>
        /// If the value returned from GetBits() is null this call will fail
        /// </remarks>
        /// <example>
        /// <code>
        /// // first get mag image data from playback file
        /// OBNOROMagImage magImage = sonar.GetMagImage( file_location );
        ///
        /// // get the value of the 4th row and 199th column
        /// int pixel = magImage.GetPixel( 4, 199 );
        /// </code>
        /// </example>
        public UInt16 GetPixel(int row, int col)
        {
            // The check comes before any use of _handle, because after Destroy the pointer refers
            // to a native structure that no longer exists.
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROMagImage");
            }

            UInt16 pixel;
            int ret = NativeMethods.OBNOROMagImage_GetPixel(_handle, row, col, out pixel);

            // This keeps the wrapper reachable until the native call has returned, so the
            // finalizer cannot destroy the structure mid-call. It sits before the status check so
            // that it also covers the failure path.
            GC.KeepAlive(this);
            // pixel is only meaningful when the status is 0. Otherwise the caller gets an
            // exception and never sees it.
            if (ret != 0)
            {
                throw new SdkException(ret);
            }

            return pixel;
        }


        /// <summary>
        /// Get a pixel value for a particular row in the data.
        /// For most use cases, GetBits() is useful. This function is provided as an alternative
        /// way to retrieve pixel data which lets the caller request the rowPtr in one call
        /// and then find the pixel value of a few locations in one row instead of requesting the
        /// entire image data via GetBits()
        /// </summary>
        public UInt16 GetRow(int row)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROMagImage");
            }

            UInt16 pixel;
            int ret = NativeMethods.OBNOROMagImage_GetRow(_handle, row, out pixel);

            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }

            return pixel;

        }


        /// <summary>
        /// Gets the data contained in OBNOROMagImage object.
        /// </summary>
        public UInt16 Bits
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("OBNOROMagImage");
                }

                UInt16 bits;
                int ret = NativeMethods.OBNOROMagImage_GetBits(_handle, out bits);

                GC.KeepAlive(this);
                if (ret != 0)
                {
                    throw new SdkException(ret);
                }

                return bits;
            }
        }

        /// <summary>
        /// Copy the current bits into an array that you provide.
        /// The array data[] needs to be created by you and have at least len elements. The SonarFileReader owns the actual
        /// image buffer and so when you call CopyBits, we have to copy the data out in order for the C# marshaller to handle it cross-platforms
        /// </summary>
        public void CopyBits(UInt16[] data, uint len)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROMagImage");
            }
            // The ushort array is blittable, so it is pinned and handed to native code for the
            // length of the call. len tells native code how many elements it may write, so it must
            // not exceed data.Length.
            int ret = NativeMethods.OBNOROMagImage_CopyBits(_handle, data, len);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }
        /// <summary>
        /// Save the mag image to a file in ASCII grayscale format. Useful debugging tool to see the data that
        /// your code has parsed from the file
        /// </summary>
        /// <param name="file_name"></param>
        public void SavePGM(string file_name)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROMagImage");
            }
            // The path goes across as UTF-8 bytes because the native signature takes a byte array
            // rather than a marshalled string.
            int ret = NativeMethods.OBNOROMagImage_SavePGM(_handle, InteropHelpers.StringToUtf8Ptr(file_name));
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }


        /// <summary>
        /// Gets the height of the mag image.
        /// Height is defined as the number of rows.
        /// </summary>
        public int Height
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("OBNOROMagImage");
                }


                // The height is the number of rows, so valid row arguments run from 0 to Height -
                // 1.
                int height;
                int ret = NativeMethods.OBNOROMagImage_GetHeight(_handle, out height);

                GC.KeepAlive(this);
                if (ret != 0)
                {
                    throw new SdkException(ret);
                }

                return height;
            }
        }


        /// <summary>
        /// Gets the width of the mag image.
        /// Width is defined as the number of columns.
        /// </summary>
        public int Width
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("OBNOROMagImage");
                }

                int width;
                // The width is the number of columns, so valid col arguments run from 0 to Width -
                // 1.
                int ret = NativeMethods.OBNOROMagImage_GetWidth(_handle, out width);

                GC.KeepAlive(this);
                if (ret != 0)
                {
                    throw new SdkException(ret);
                }

                return width;
            }
        }

        /// <summary>
        /// The maximum range of any pixel. Each pixel has a value range between 0..MaxRangeOfPixel
        /// </summary>
        public float MaxRangeOfPixel
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("OBNOROMagImage");
                }

                float maxRange;
                // Pixel values lie in 0..MaxRangeOfPixel, which is the scale to normalise against
                // when displaying GetPixel results.
                int ret = NativeMethods.OBNOROMagImage_GetMaxRangeOfPixel(_handle, out maxRange);

                GC.KeepAlive(this);
                if (ret != 0)
                {
                    throw new SdkException(ret);
                }

                return maxRange;
            }
        }

        /// <summary>
        /// The type of imaging. Either Cartesian or Polar
        /// </summary>
        public ImageType ImageType
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("OBNOROMagImage");
                }

                int type;
                int ret = NativeMethods.OBNOROMagImage_GetImageType(_handle, out type);

                GC.KeepAlive(this);
                if (ret != 0)
                {
                    throw new SdkException(ret);
                }

                // Casting to an enum does not validate the value, so a code with no matching
                // ImageType member comes back unchanged as a numeric enum value.
                return (ImageType)type;
            }
        }

        /// <summary>
        /// The resolution of the range (radial distance) per cell in meters.
        /// Essentially this is meters/pixel
        /// </summary>
        public double RangeResolution
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("OBNOROMagImage");
                }

                double resolution;
                int ret = NativeMethods.OBNOROMagImage_GetRangeResolution(_handle, out resolution);

                GC.KeepAlive(this);
                if (ret != 0)
                {
                    throw new SdkException(ret);
                }

                // The value is in metres per cell. For example, at 0.02 m per cell, a pixel 250
                // cells from the origin lies 5 m out.
                return resolution;
            }
        }


        /// <summary>
        /// The resolution of the bearing (angle in the water). This is a linear space variable corresponding to a specific degree in the water. This is in degrees per pixel
        /// </summary>
        public double BearingResolution
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("OBNOROMagImage");
                }

                double resolution;
                int ret = NativeMethods.OBNOROMagImage_GetBearingResolution(_handle, out resolution);

                GC.KeepAlive(this);
                if (ret != 0)
                {
                    throw new SdkException(ret);
                }

                // The value is in degrees per cell. For example, a 54 degree field of view
                // (-27..27) at 0.5 degrees per cell spans 108 cells.
                return resolution;
            }
        }


        /// <summary>
        /// The origin row of the acoustic data in pixels (center of FOV)
        /// </summary>
        public int OriginRow
        {
            get
            {
                if(_disposed)
                {
                    throw new ObjectDisposedException("OBNOROMagImage");
                }

                int row;
                int ret = NativeMethods.OBNOROMagImage_GetOriginRow(_handle, out row);

                GC.KeepAlive(this);
                if(ret != 0)
                {
                    throw new SdkException(ret);
                }

                // Together with OriginCol, this is the pixel position the range and bearing
                // conversions are measured from.
                return row;
            }
        }


        /// <summary>
        /// The origin column of the acoustic data in pixels (center of FOV)
        /// </summary>
        public int OriginCol
        {
            get
            {
                if(_disposed)
                {
                    throw new ObjectDisposedException("OBNOROMagImage");
                }

                int column;
                int ret = NativeMethods.OBNOROMagImage_GetOriginCol(_handle, out column);

                GC.KeepAlive(this);
                if(ret != 0)
                {
                    throw new SdkException(ret);
                }

                return column;
            }
        }


        /// <summary>
        /// Gets the range of a particular pixel location in the mag image.
        /// </summary>
        public double GetPixelRange(int row, int col)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROMagImage");
            }

            double range;
            int ret = NativeMethods.OBNOROMagImage_GetPixelRange(_handle, row, col, out range);

            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }

            // The range is derived per pixel by native code, so it can differ from a plain row
            // times RangeResolution calculation depending on ImageType.
            return range;

        }

        /// <summary>
        /// Gets the relative bearing of a particular pixel location in the mag image.
        /// </summary>
        public double GetPixelRelativeBearing(int row, int col)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROMagImage");
            }

            double bearing;
            int ret = NativeMethods.OBNOROMagImage_GetPixelRelativeBearing(_handle, row, col, out bearing);

            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }

            // The bearing is relative to the centre of the field of view, so for a symmetric field
            // it is negative on one side of the origin and positive on the other.
            return bearing;
        }


        /// <summary>
        /// Gets the pixel at a particular range and bearing in the mag image. (Polar)
        /// </summary>
        /// <returns>The x and y coordinates of the pixel location</returns>
        /// <exception cref="SdkException">When the image cannot provide a location using the input parameters. (value/NA error)</exception>
        public void GetPixelCoordinateAtRangeBearing(float range, float bearing, out int x, out int y)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROMagImage");
            }

            // The range and bearing go in as float, while the getters return double, so
            // round-tripping a pixel can lose precision. On a nonzero status the method throws,
            // and callers must not rely on x and y.
            int ret = NativeMethods.OBNOROMagImage_GetPixelCoordinateAtRangeBearing(_handle, range, bearing, out x, out y);

            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }


        /// <summary>
        /// Gets the pixel at a particular x,y position in the mag image. (Cartesian)
        /// </summary>
        /// <returns>The x and y coordinates of the pixel location</returns>
        /// <exception cref="SdkException">When the image cannot provide a location using the input parameters. (value/NA error)</exception>
        public void GetPixelCoordinateAtXY(float x_meters, float y_meters, out int x, out int y)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROMagImage");
            }

            // The inputs are metric positions and the outputs are pixel indices. A position
            // outside the image produces a nonzero status and therefore an exception, not clamped
            // coordinates.
            int ret = NativeMethods.OBNOROMagImage_GetPixelCoordinateAtXY(_handle, x_meters, y_meters, out x, out y);

            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        /// The minimum FOV angle (in degrees) of the mag image. This handles sonars that don't image starting at 0 degrees
        /// which are the newer model ST750 gen3 models for example
        /// FOV of STX530D is -27..27 angles
        /// FOV of ST720 is 0..30 angles
        /// </summary>
        public float FOVMinAngle
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("OBNOROMagImage");
                }
                float angle;
                // This is in degrees and can be negative, for example -27 for a field of view of
                // -27..27, so it must not be treated as a count or an offset from 0.
                int ret = NativeMethods.OBNOROMagImage_GetFOVMinAngle(_handle, out angle);

                GC.KeepAlive(this);
                if (ret != 0)
                {
                    throw new SdkException(ret);
                }

                return angle;

            }
        }
        /// <summary>
        /// The maximum FOV angle (in degrees) of the mag image.
        /// </summary>
        public float FOVMaxAngle
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("OBNOROMagImage");
                }
                float angle;
                // Together with FOVMinAngle this bounds the bearings the image covers. For
                // example, -27..27 spans 54 degrees and 0..30 spans 30.
                int ret = NativeMethods.OBNOROMagImage_GetFOVMaxAngle(_handle, out angle);

                GC.KeepAlive(this);
                if (ret != 0)
                {
                    throw new SdkException(ret);
                }

                return angle;

            }
        }


        /// <summary>
        /// The underlying native handle for this object. This is the pointer that is passed to the OBNOROMagImage C API.
        /// </summary>
        internal HandleRef Handle
        {
            // Unlike the public members, this accessor returns the handle whether or not the image
            // has been disposed.
            get { return _handle; }
        }
    }
}
