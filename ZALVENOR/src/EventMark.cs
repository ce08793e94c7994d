/*
 * Wraps a native event-mark object from zalvenor4, which a constructor creates or adopts and which
 * Dispose or the finalizer destroys once. Each read-only property checks for disposal, queries one
 * native getter, keeps the wrapper alive past the call and turns a nonzero code into SdkException.
 * The two string properties fill zero-initialized byte buffers that are one byte longer than the
 * size announced to native code, then convert the UTF-8 bytes to a string. Their Length properties
 * are separate native queries that the string getters do not use.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALVENOR
{   
    public class EventMark : IDisposable
    {
        /// <summary>
        /// Public constants for the key and text limits; MAX_TEXTLENGTH also sizes the TextString
        /// buffer.
        /// </summary>
        public const Int32 MAX_KEYLENGTH = 80;
        public const Int32 MAX_TEXTLENGTH = 512;
        public EventMark()
        {
            IntPtr p = NativeMethods.OBNOROEventMark_Create();
            _handle = new HandleRef(this, p);
        }

        /// <summary>
        /// Adopts an existing native pointer, which this wrapper then destroys on disposal, so it
        /// must not be freed elsewhere.
        /// </summary>
        internal EventMark(IntPtr p)
        {
            _handle = new HandleRef(this, p);
        }

        ~EventMark()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag is set before destruction, so a second Dispose returns here instead of
            // destroying the pointer again.
            if (_disposed) { return; }
            _disposed = true;

            NativeMethods.OBNOROEventMark_Destroy(_handle);
        }
                
        public Double Timestamp
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException("OBNOROEventMark"); }
            
                Double timestamp;
                var returnCode = NativeMethods.OBNOROEventMark_GetTimestamp(_handle, out timestamp);
                // Keeps the wrapper alive until the native call returns, so the finalizer cannot
                // free the object mid-call; each getter below does the same.
                GC.KeepAlive(this);
                
                if (returnCode != 0)
                {
                    throw new SdkException(returnCode);
                }
                return timestamp;
            }
        }       
        public Int32 KeyStringLength
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException("OBNOROEventMark"); }
            
                Int32 length;
                var returnCode = NativeMethods.OBNOROEventMark_GetKeyStringLength(_handle, out length);
                GC.KeepAlive(this);
                
                if (returnCode != 0)
                {
                    throw new SdkException(returnCode);
                }
                return length;
            }
        }
        public String KeyString
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException("OBNOROEventMark"); }
                
                // A new array is all zeros and only 255 of its 256 bytes are offered to native
                // code, so the last byte stays zero and ends the text even if all 255 are written.
                Byte[] buffer = new Byte[256];
                Int32 bufferSize = 255;
                // The buffer is marshaled in and out, so the bytes written natively are present in
                // buffer after the call.
                var returnCode = NativeMethods.OBNOROEventMark_GetKeyString(_handle, buffer, bufferSize);
                GC.KeepAlive(this);
                
                if (returnCode != 0)
                {
                    throw new SdkException(returnCode);
                }
                return InteropHelpers.Utf8ToString(buffer);
            }
        }   
        public Int32 TextStringLength
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException("OBNOROEventMark"); }
            
                Int32 length;
                var returnCode = NativeMethods.OBNOROEventMark_GetTextStringLength(_handle, out length);
                GC.KeepAlive(this);
                
                if (returnCode != 0)
                {
                    throw new SdkException(returnCode);
                }
                return length;
            }
        }
        /// <summary>
        /// Reads into a buffer of MAX_TEXTLENGTH bytes, the longest text a mark holds, passed to
        /// native code.
        /// </summary>
        public String TextString
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException("OBNOROEventMark"); }
                
                // The extra byte stays zero: with 512 announced, native code can fill bytes 0
                // through 511 and byte 512 still ends the text.
                Byte[] buffer = new Byte[MAX_TEXTLENGTH + 1];
                Int32 bufferSize = MAX_TEXTLENGTH;
                var returnCode = NativeMethods.OBNOROEventMark_GetTextString(_handle, buffer, bufferSize);
                GC.KeepAlive(this);
                
                if (returnCode != 0)
                {
                    throw new SdkException(returnCode);
                }
                return InteropHelpers.Utf8ToString(buffer);
            }
        }            
        public Int32 PingNumber
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException("OBNOROEventMark"); }
            
                Int32 number;
                var returnCode = NativeMethods.OBNOROEventMark_GetPingNumber(_handle, out number);
                GC.KeepAlive(this);
                
                if (returnCode != 0)
                {
                    throw new SdkException(returnCode);
                }
                return number;
            }
        }
        

        internal HandleRef Handle
        {
            get { return _handle; }
        }
        
        private readonly HandleRef _handle;
        private bool _disposed;
        
        /// <summary>
        /// Each int-returning import gives a code that the properties treat as success only when it
        /// is 0.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr OBNOROEventMark_Create();
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr OBNOROEventMark_Destroy(HandleRef obj);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROEventMark_GetTimestamp(HandleRef obj, out Double timestamp);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROEventMark_GetKeyStringLength(HandleRef obj, out Int32 length);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROEventMark_GetKeyString(HandleRef obj, [In][Out][MarshalAs(UnmanagedType.LPArray)] Byte [] buffer, Int32 buffer_size);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROEventMark_GetTextStringLength(HandleRef obj, out Int32 length);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROEventMark_GetTextString(HandleRef obj, [In][Out][MarshalAs(UnmanagedType.LPArray)] Byte [] buffer, Int32 buffer_size);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROEventMark_GetPingNumber(HandleRef obj, out Int32 number);
        }
    }
}
