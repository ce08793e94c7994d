/*
 * Wraps a native callback pointer so PanTilt's RegisterCallback and DeregisterCallback can pass it
 * by handle, and lets managed code fire the native ready notification for a given PanTilt.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALVENOR
{
    public class PanTiltCallback
    {
        private static class NativeMethods
        {
            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern void OBNOROPanTiltCallback_Ready(HandleRef obj, HandleRef pt);
        }

        private readonly HandleRef _handle;

        internal PanTiltCallback(IntPtr p)
        {
            // HandleRef keeps this wrapper from being collected while a native call is using the
            // pointer.
            _handle = new HandleRef(this, p);
        }

        public void Ready(PanTilt pt)
        {
            NativeMethods.OBNOROPanTiltCallback_Ready(_handle, pt.Handle);
        }

        internal HandleRef Handle{ get { return _handle; } }
    }
}
