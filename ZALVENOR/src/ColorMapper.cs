/*
 * Wraps a native color-mapper object from the zalvenor4 library. A constructor either creates a
 * new native mapper or adopts an existing pointer, and Dispose or the finalizer destroys it once.
 * Every public member other than Dispose follows one pattern: reject use after disposal, call the
 * matching native function through the HandleRef, keep the wrapper alive past the call, and turn
 * any nonzero return code into an SdkException. Settings are written through Set methods and read
 * back through getter properties, each a separate native round trip, since the wrapper caches
 * nothing. MapImage passes a MagImage's handle in and wraps the native output in a new ColorImage.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALVENOR
{   
    public class ColorMapper : IDisposable
    {
        /// <summary>
        /// Asks the native library for a fresh mapper; the HandleRef pairs the returned pointer
        /// with this wrapper, so the wrapper stays reachable while the pointer is inside a native
        /// call.
        /// </summary>
        public ColorMapper()
        {
            IntPtr p = NativeMethods.OBNOROColorMapper_Create();
            _handle = new HandleRef(this, p);
        }

        /// <summary>
        /// Adopts a pointer the native side already created; this wrapper then owns it and destroys
        /// it on Dispose or finalization, so the same pointer must not be wrapped twice or freed
        /// elsewhere.
        /// </summary>
        internal ColorMapper(IntPtr p)
        {
            _handle = new HandleRef(this, p);
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization; it
        /// still frees the native object, so an abandoned wrapper does not leak it.
        /// </summary>
        ~ColorMapper()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The native object has already been released, so the finalizer would have nothing
            // left to do.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag is set before the native call, so a repeated Dispose returns here instead
            // of destroying the same pointer twice.
            if (_disposed) { return; }
            _disposed = true;

            // Destruction happens whether disposing is true or false; _handle keeps the freed
            // pointer, and only the _disposed checks in each member stop it from being passed on.
            NativeMethods.OBNOROColorMapper_Destroy(_handle);
        }
                
        public void Load(String file)
        {
            // Every public member starts with this check; the exception carries the native type
            // name rather than this class's name.
            if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
        
            // StringToUtf8Ptr yields the byte array the import expects, so the path reaches native
            // code as UTF-8 bytes, marshaled in only.
            var returnCode = NativeMethods.OBNOROColorMapper_Load(_handle, InteropHelpers.StringToUtf8Ptr(file));
            // Keeps this wrapper reachable until the native call has returned, so the finalizer
            // cannot destroy the native object while it is still in use; every call below repeats
            // this after its native call.
            GC.KeepAlive(this);
            
            // Zero means success; any other code becomes an SdkException, which looks up the
            // code's name and description from the native library.
            if (returnCode != 0)
            {
                throw new SdkException(returnCode);
            }
        }
        
        /// <summary>
        /// The value is passed through unchanged; any range rule is enforced natively, and a
        /// rejected value surfaces as SdkException.
        /// </summary>
        public void SetGamma(float gamma)
        {
            if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
        
            var returnCode = NativeMethods.OBNOROColorMapper_SetGamma(_handle, gamma);
            GC.KeepAlive(this);
            
            if (returnCode != 0)
            {
                throw new SdkException(returnCode);
            }
        }        
        /// <summary>
        /// Read from the native object on every access, so it reflects the current native state
        /// rather than a copy kept here.
        /// </summary>
        public float Gamma
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
            
                float gamma;
                var returnCode = NativeMethods.OBNOROColorMapper_GetGamma(_handle, out gamma);
                GC.KeepAlive(this);
                
                if (returnCode != 0)
                {
                    throw new SdkException(returnCode);
                }
                return gamma;
            }
        }    
        /// <summary>
        /// Both thresholds go to native code in one call, while TopThreshold and BottomThreshold
        /// read them back through two separate calls.
        /// </summary>
        public void SetThresholds(int top, int bottom)
        {
            if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
        
            var returnCode = NativeMethods.OBNOROColorMapper_SetThresholds(_handle, top, bottom);
            GC.KeepAlive(this);
            
            if (returnCode != 0)
            {
                throw new SdkException(returnCode);
            }
        }       
        public int TopThreshold
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
            
                int threshold;
                var returnCode = NativeMethods.OBNOROColorMapper_GetTopThreshold(_handle, out threshold);
                GC.KeepAlive(this);
                
                if (returnCode != 0)
                {
                    throw new SdkException(returnCode);
                }
                return threshold;
            }
        }
        public int BottomThreshold
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
            
                int threshold;
                var returnCode = NativeMethods.OBNOROColorMapper_GetBottomThreshold(_handle, out threshold);
                GC.KeepAlive(this);
                
                if (returnCode != 0)
                {
                    throw new SdkException(returnCode);
                }
                return threshold;
            }
        }  
        public bool AutoMode
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
            
                int isEnabled;
                var returnCode = NativeMethods.OBNOROColorMapper_GetAutoMode(_handle, out isEnabled);
                GC.KeepAlive(this);
                
                if (returnCode != 0)
                {
                    throw new SdkException(returnCode);
                }
                // The native flag is an int and any positive value counts as enabled: 1 gives
                // true, while 0 or -1 gives false.
                return isEnabled > 0;
            }
        }              
        public void SetAutoMode(bool enable)
        {
            if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
        
            // The bool is sent as 1 or 0, which AutoMode reads back as true or false.
            var returnCode = NativeMethods.OBNOROColorMapper_SetAutoMode(_handle, enable ? 1 : 0);
            GC.KeepAlive(this);
            
            if (returnCode != 0)
            {
                throw new SdkException(returnCode);
            }
        }       
        public int AutoModeTopThresholdMinimum
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
            
                int top_minimum;
                var returnCode = NativeMethods.OBNOROColorMapper_GetAutoModeTopThresholdMinimum(_handle, out top_minimum);
                GC.KeepAlive(this);
                
                if (returnCode != 0)
                {
                    throw new SdkException(returnCode);
                }
                return top_minimum;
            }
        }    
        /// <summary>
        /// Goes through its own native call, separate from SetThresholds and its two getters.
        /// </summary>
        public void SetAutoModeTopThresholdMinimum(int top_minimum)
        {
            if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
        
            var returnCode = NativeMethods.OBNOROColorMapper_SetAutoModeTopThresholdMinimum(_handle, top_minimum);
            GC.KeepAlive(this);
            
            if (returnCode != 0)
            {
                throw new SdkException(returnCode);
            }
        }            
        /// <summary>
        /// Sends one 32-bit color value to the native mapper and returns the 16-bit intensity it
        /// reports; how the color value is packed is decided on the native side.
        /// </summary>
        public UInt16 PixelIntensity(UInt32 color)
        {
            if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
        
            UInt16 intensity;
            var returnCode = NativeMethods.OBNOROColorMapper_PixelIntensity(_handle, color, out intensity);
            GC.KeepAlive(this);
            
            if (returnCode != 0)
            {
                throw new SdkException(returnCode);
            }
            return intensity;
        }         
        
        /// <summary>
        /// Produces a new ColorImage from the input image using only the input's native handle.
        /// </summary>
        public ColorImage MapImage(MagImage input)
        {            
            // Starts as zero and is filled by the native call through the ref parameter.
            IntPtr outputPtr = IntPtr.Zero;
            if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
            
            // input.Handle is read before the call, so a null input throws NullReferenceException
            // here and never reaches native code.
            var returnCode = NativeMethods.OBNOROColorMapper_MapImage(_handle, input.Handle, ref outputPtr);
            GC.KeepAlive(this);
            
            if (returnCode != 0)
            {
                throw new SdkException(returnCode);
            }
            
            // Reached only on success, so a wrapper is never built around an unfilled pointer; the
            // caller holds the returned ColorImage.
            return new ColorImage(outputPtr);
        }              
        /// <summary>
        /// All three channel values are written directly by the one native call through out
        /// parameters.
        /// </summary>
        public void GetTopColor(out UInt32 r, out UInt32 g, out UInt32 b)
        {
            if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
        
            var returnCode = NativeMethods.OBNOROColorMapper_GetTopColor(_handle, out r, out g, out b);
            GC.KeepAlive(this);
            
            if (returnCode != 0)
            {
                throw new SdkException(returnCode);
            }
        }               
        public void GetBottomColor(out UInt32 r, out UInt32 g, out UInt32 b)
        {
            if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
        
            var returnCode = NativeMethods.OBNOROColorMapper_GetBottomColor(_handle, out r, out g, out b);
            GC.KeepAlive(this);
            
            if (returnCode != 0)
            {
                throw new SdkException(returnCode);
            }
        }           
        /// <summary>
        /// Read natively on each access; GetColorValue takes an int index alongside this count.
        /// </summary>
        public int ColorValuesCount
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
            
                int count;
                var returnCode = NativeMethods.OBNOROColorMapper_GetColorValuesCount(_handle, out count);
                GC.KeepAlive(this);
                
                if (returnCode != 0)
                {
                    throw new SdkException(returnCode);
                }
                return count;
            }
        }             
        /// <summary>
        /// Returns four channel values for one index; an index the native side rejects comes back
        /// as a nonzero code and therefore as SdkException.
        /// </summary>
        public void GetColorValue(int index, out UInt32 red, out UInt32 green, out UInt32 blue, out UInt32 alpha)
        {
            if (_disposed) { throw new ObjectDisposedException("OBNOROColorMapper"); }
        
            var returnCode = NativeMethods.OBNOROColorMapper_GetColorValue(_handle, index, out red, out green, out blue, out alpha);
            GC.KeepAlive(this);
            
            if (returnCode != 0)
            {
                throw new SdkException(returnCode);
            }
        }
        

        /// <summary>
        /// Internal so that other classes in this assembly can pass this mapper to their own native
        /// calls.
        /// </summary>
        internal HandleRef Handle
        {
            get { return _handle; }
        }
        
        /// <summary>
        /// Readonly, so the pointer never changes after construction, including after disposal.
        /// </summary>
        private readonly HandleRef _handle;
        /// <summary>
        /// Set once by Dispose(bool) and never cleared; every public member checks it before
        /// touching the handle.
        /// </summary>
        private bool _disposed;
        
        /// <summary>
        /// All imports bind to zalvenor4 with the Cdecl convention; the int each one returns is
        /// treated by the wrappers as a success code only when it is 0.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr OBNOROColorMapper_Create();
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr OBNOROColorMapper_Destroy(HandleRef obj);
            /// <summary>
            /// The file name arrives natively as a pointer to the first byte of the UTF-8 array.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_Load(HandleRef obj, [In][MarshalAs(UnmanagedType.LPArray)] byte[] file);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_SetGamma(HandleRef obj, float gamma);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_GetGamma(HandleRef obj, out float gamma);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_SetThresholds(HandleRef obj, int top, int bottom);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_GetTopThreshold(HandleRef obj, out int threshold);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_GetBottomThreshold(HandleRef obj, out int threshold);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_GetAutoMode(HandleRef obj, out int is_enabled);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_SetAutoMode(HandleRef obj, int enable);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_GetAutoModeTopThresholdMinimum(HandleRef obj, out int top_minimum);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_SetAutoModeTopThresholdMinimum(HandleRef obj, int top_minimum);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_PixelIntensity(HandleRef obj, UInt32 color, out UInt16 intensity);
            /// <summary>
            /// output is passed by ref so that native code can write the new image pointer into
            /// MapImage's local variable.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_MapImage(HandleRef obj, HandleRef input, ref IntPtr output);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_GetTopColor(HandleRef obj, out UInt32 r, out UInt32 g, out UInt32 b);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_GetBottomColor(HandleRef obj, out UInt32 r, out UInt32 g, out UInt32 b);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_GetColorValuesCount(HandleRef obj, out int count);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROColorMapper_GetColorValue(HandleRef obj, int index, out UInt32 red, out UInt32 green, out UInt32 blue, out UInt32 alpha);
        }
    }
}
