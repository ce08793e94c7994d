/*
 * Wraps a native navigation controller from the zalvenor_navcontroller4 library. Initialize passes
 * serial port settings, and Start and Stop drive the controller. getNavData and getNewMessage wrap
 * returned native pointers in NavData objects, and the enable and query methods switch NMEA
 * message types using the integer constants declared here. parseNMEA hands a single sentence
 * string to the SDK. Instances from the public constructor own and destroy their native object,
 * while those from the internal constructor never destroy it. Status-returning calls throw
 * SdkException on a nonzero code, but void calls and directly returned values report no errors.
 */
namespace ZALVENOR
{
    using System;
    using System.Runtime.InteropServices;

    public class NavController : IDisposable
    {
      /// <summary>
      /// Pairs this wrapper with the native controller pointer, so each call receives the raw
      /// pointer while the wrapper stays reachable.
      /// </summary>
      readonly HandleRef _handle;
      /// <summary>
      /// Set once by Dispose(bool); every public member except Dispose checks it before calling
      /// native code.
      /// </summary>
      bool _disposed = false;
      /// <summary>
      /// Decides whether disposal calls Destroy. It is true for the public constructor and cleared
      /// only by the internal one, and it is readonly, so it cannot change afterwards.
      /// </summary>
      readonly bool _owned = true;
      /// <summary>
      /// Message type codes 1 through 10 for enableMessage and isMessageEnabled. Those methods
      /// accept any int, so these constants are simply the values this class names.
      /// </summary>
      public const int NMEA_GGA=1;
      public const int NMEA_RMC=2;
      public const int NMEA_RMC_COG=3;
      public const int NMEA_GLL=4;
      public const int NMEA_ZDA=5;
      public const int NMEA_HDG=6;
      public const int NMEA_HDT=7;
      public const int NMEA_DBS=8;
      public const int NMEA_DBT=9;
      public const int NMEA_HDM=10;

      /// <summary>
      /// Creates a new native controller that this instance owns and destroys on disposal.
      /// </summary>
      public NavController()
      {
          var result = NativeMethods.BVTNavController_Create();
          _handle = new HandleRef(this, result);
      }

        // handle for objects returned from the SDK to C# that DO NOT OWN their objects
      internal NavController(IntPtr p)
        {
          _handle = new HandleRef(this, p);
          // Without this, the wrapper would call Destroy on a pointer it was handed rather than
          // one it created.
          _owned = false;
        }

        ~NavController()
        {
          // Runs only if Dispose was never called; for an unowned wrapper it just sets _disposed.
          Dispose(false);                
        }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize comes after the release, so an owned object is destroyed once
            // through this path and the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _disposed is set before Destroy so a second Dispose, or a later finalizer run, never
        /// destroys the handle twice. disposing is not consulted, and both paths release the native
        /// object when this wrapper owns it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
          if (_disposed)
              return;

          _disposed = true;
          // An unowned wrapper only marks itself disposed and leaves the native object untouched.
          if (_owned)
              NativeMethods.BVTNavController_Destroy(_handle);
        }

        public void Initialize(string port, uint BPS, int databits, int parity, int stopbits, int flowcontrol)
        {
            if(_disposed)
                throw new System.ObjectDisposedException("BVTNavController");

            // port is converted to a UTF-8 byte array by InteropHelpers.StringToUtf8Ptr. BPS goes
            // out as UInt32 and the other settings as Int32 codes, passed unchecked, so their
            // meaning is defined by the SDK. A nonzero status throws SdkException.
            var result = NativeMethods.BVTNavController_Initialize(_handle, InteropHelpers.StringToUtf8Ptr(port),  BPS,  databits,  parity,  stopbits,  flowcontrol);
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);
        }

        public void Start()
        {
            if(_disposed)
                throw new System.ObjectDisposedException("BVTNavController");

            // The native Start returns nothing, so no failure is reported from here; the same
            // holds for Stop.
            NativeMethods.BVTNavController_Start(_handle);
            GC.KeepAlive(this);
        }

        public void Stop()
        {
            if(_disposed)
                throw new System.ObjectDisposedException("BVTNavController");

            NativeMethods.BVTNavController_Stop(_handle);
            GC.KeepAlive(this);
        }

        public NavData getNavData
        {
            get
            {
                // nav starts as IntPtr.Zero and is passed by ref so the SDK can write the pointer
                // into it. Each read of this property wraps the result in a new NavData, so two
                // reads give two distinct wrapper objects.
                IntPtr nav = new IntPtr();

                if (_disposed)
                throw new System.ObjectDisposedException("BVTNavController");

                var result = NativeMethods.BVTNavController_getNavData(_handle, ref nav);
                GC.KeepAlive(this);

                if (result != 0)
                    throw new SdkException(result);

                return new NavData(nav);
            }
        }

        public UInt32 newMessageCount
        {
            get
            {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTNavController");

            // The native call returns the count itself rather than a status code, so the disposed
            // check is the only error path.
            return NativeMethods.BVTNavController_newMessageCount(_handle);
            }
        }

        public NavData getNewMessage()
        {
            // Follows the same pattern as getNavData: a zero pointer passed by ref and filled by
            // the SDK, a status check, then a new NavData around the pointer.
            IntPtr nav = new IntPtr();

            if (_disposed)
            throw new System.ObjectDisposedException("BVTNavController");

            var result = NativeMethods.BVTNavController_getNewMessage(_handle, ref nav);
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);

            return new NavData(nav);
        }

        public void enableMessage(int message_type)
        {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTNavController");

            // The SDK's status is checked, so a message_type it rejects with a nonzero code raises
            // SdkException.
            var result = NativeMethods.BVTNavController_enableMessage(_handle, message_type);
            GC.KeepAlive(this);

            if (result != 0)
                throw new SdkException(result);
        }

        public bool isMessageEnabled(int message_type)
        {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTNavController");

            // There is no status code here: the native int itself is the answer, and only values
            // above zero read as true. Example: 1 gives true, while 0 or -1 gives false with no
            // exception.
            var result = NativeMethods.BVTNavController_isMessageEnabled(_handle, message_type);
            GC.KeepAlive(this);

            return (result > 0);
        }

        public void disableAllMessages()
        {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTNavController");

            // disableAllMessages and enableAllMessages call void native functions, so neither can
            // report a failure.
            NativeMethods.BVTNavController_disableAllMessages(_handle);
            GC.KeepAlive(this);
        }

        public void enableAllMessages()
        {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTNavController");

            NativeMethods.BVTNavController_enableAllMessages(_handle);
            GC.KeepAlive(this);
        }

        public void enableChecksumTest(bool enable_checksum)
        {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTNavController");

            // The native side takes an Int32, so the bool is mapped to 1 or 0 by hand.
            NativeMethods.BVTNavController_enableChecksumTest(_handle, enable_checksum? 1 : 0);
            GC.KeepAlive(this);
        }

        public bool isChecksumTestEnabled
        {
            get
            {
            if (_disposed)
            throw new System.ObjectDisposedException("BVTNavController");

            // Uses the same greater-than-zero rule as isMessageEnabled, with no status check.
            var result = NativeMethods.BVTNavController_isChecksumTestEnabled(_handle);
            GC.KeepAlive(this);

            return (result > 0);
            }
        }

        public void setWaitTimeout(int seconds)
        {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTNavController");

            // seconds is passed unchecked to a void native call, so zero or negative values are
            // not rejected here.
            NativeMethods.BVTNavController_setWaitTimeout(_handle, seconds);
            GC.KeepAlive(this);
        }

        public int getWaitTimeout
        {
            get
            {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTNavController");

            // Returns the native int directly; there is no status code to check.
            return NativeMethods.BVTNavController_getWaitTimeout(_handle);
            }
        }

        // native message parsing
        public bool parseNMEA(string nmeaStr)
        {

            if (_disposed)
            throw new System.ObjectDisposedException("BVTNavController");

            Int32 outint;
            // The call yields two separate results: the return value is a status, and outint is a
            // success flag. Example: status 0 with outint 1 gives true, and status 0 with outint 0
            // gives false. Any nonzero status throws SdkException before outint is read.
            var result = NativeMethods.BVTNavController_parseNMEA(_handle, InteropHelpers.StringToUtf8Ptr(nmeaStr), out outint);
            GC.KeepAlive(this);
            if (result != 0)
                throw new SdkException(result);

            return (outint > 0);
        }

        //UNSAFE LOW-LEVEL OBJECT.
        internal HandleRef Handle
        {
            // Returns the handle without checking _disposed and regardless of _owned, so internal
            // callers are responsible for the object's state.
            get { return _handle; }
        }

        /// <summary>
        /// All imports bind to zalvenor_navcontroller4 with Cdecl and an EntryPoint equal to the
        /// method name. Int32 results are status codes, except for isMessageEnabled,
        /// isChecksumTestEnabled and getWaitTimeout, which return values directly.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_Create", CallingConvention=CallingConvention.Cdecl)]
            public static extern IntPtr BVTNavController_Create();

            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_Destroy", CallingConvention=CallingConvention.Cdecl)]
            public static extern IntPtr BVTNavController_Destroy(HandleRef obj);

            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_Initialize", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTNavController_Initialize(HandleRef obj, byte[] port, UInt32 BPS, Int32 databits, Int32 parity, Int32 stopbits, Int32 flowcontrol);

            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_Start", CallingConvention=CallingConvention.Cdecl)]
            public static extern void BVTNavController_Start(HandleRef obj);

            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_Stop", CallingConvention=CallingConvention.Cdecl)]
            public static extern void BVTNavController_Stop(HandleRef obj);

            /// <summary>
            /// Declared ref rather than out, so the zero pointer set by the caller is passed in and
            /// whatever the SDK writes comes back.
            /// </summary>
            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_getNavData", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTNavController_getNavData(HandleRef obj, ref IntPtr nav);

            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_newMessageCount", CallingConvention=CallingConvention.Cdecl)]
            public static extern UInt32 BVTNavController_newMessageCount(HandleRef obj);

            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_getNewMessage", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTNavController_getNewMessage(HandleRef obj, ref IntPtr nav);

            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_enableMessage", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTNavController_enableMessage(HandleRef obj, Int32 message_type);

            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_isMessageEnabled", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTNavController_isMessageEnabled(HandleRef obj, Int32 message_type);

            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_disableAllMessages", CallingConvention=CallingConvention.Cdecl)]
            public static extern void BVTNavController_disableAllMessages(HandleRef obj);

            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_enableAllMessages", CallingConvention=CallingConvention.Cdecl)]
            public static extern void BVTNavController_enableAllMessages(HandleRef obj);

            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_enableChecksumTest", CallingConvention=CallingConvention.Cdecl)]
            public static extern void BVTNavController_enableChecksumTest(HandleRef obj, Int32 enable_checksum);

            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_isChecksumTestEnabled", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTNavController_isChecksumTestEnabled(HandleRef obj);

            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_setWaitTimeout", CallingConvention=CallingConvention.Cdecl)]
            public static extern void BVTNavController_setWaitTimeout(HandleRef obj, Int32 seconds);

            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_getWaitTimeout", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTNavController_getWaitTimeout(HandleRef obj);

            /// <summary>
            /// The success flag arrives through an out Int32 that is separate from the status
            /// return.
            /// </summary>
            [DllImport("zalvenor_navcontroller4", EntryPoint="BVTNavController_parseNMEA", CallingConvention=CallingConvention.Cdecl)]
            public static extern Int32 BVTNavController_parseNMEA(HandleRef obj, byte[] nmeaStr, out Int32 success);
        }
    }
}
