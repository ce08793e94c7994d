/*
 * Wraps a native network-settings object held through a handle. Every getter and setter gets the
 * handle from Live, which refuses a disposed object, and passes the native status to
 * InteropHelpers.Check. Text is read through GetString into a fixed buffer and decoded as UTF-8,
 * and text is sent as UTF-8 bytes. Values are changed through Set methods rather than property
 * setters. The native object is destroyed at most once, by Dispose or else by the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALVENOR
{
    /// <summary>
    /// Owns one native copy of a sonar's network settings. Sonar.NetworkSettings hands out a new
    /// copy on each read; changes reach the sonar through Sonar.SetNetworkSettings.
    /// </summary>
    public class NetworkSettings : IDisposable
    {
        /// <summary>
        /// A HandleRef keeps this wrapper reachable for the length of each native call. Without it,
        /// the finalizer could destroy the native object during a call.
        /// </summary>
        private readonly HandleRef _handle;
        private bool _disposed;

        /// <summary>
        /// Takes ownership of p. Only code in this assembly can create an instance.
        /// </summary>
        internal NetworkSettings(IntPtr p)
        {
            _handle = new HandleRef(this, p);
        }

        ~NetworkSettings()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to do, so it is skipped.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag is set before the native call, so a second Dispose, or the finalizer after
            // one, never destroys the same handle twice.
            if (_disposed) { return; }
            _disposed = true;
            // Runs on both the Dispose and the finalizer path, because the only thing to release
            // is the native object. Its return value is ignored.
            NativeMethods.BVTNetworkSettings_Destroy(_handle);
        }

        internal HandleRef Handle { get { return _handle; } }

        public AddressMode AddressMode
        {
            get
            {
                int mode;
                InteropHelpers.Check(this, NativeMethods.BVTNetworkSettings_GetAddressMode(Live(), out mode));
                return (AddressMode)mode;
            }
        }

        public void SetAddressMode(AddressMode mode)
        {
            InteropHelpers.Check(this, NativeMethods.BVTNetworkSettings_SetAddressMode(Live(), (int)mode));
        }

        public bool DHCPServerEnabled
        {
            get
            {
                int enabled;
                InteropHelpers.Check(this, NativeMethods.BVTNetworkSettings_GetDHCPServerEnabled(Live(), out enabled));
                // Any positive value counts as enabled, and zero or a negative value as disabled.
                return enabled > 0;
            }
        }

        public void SetDHCPServerEnabled(bool enable)
        {
            // The bool crosses to native code as 1 or 0.
            InteropHelpers.Check(this, NativeMethods.BVTNetworkSettings_SetDHCPServerEnabled(Live(), enable ? 1 : 0));
        }

        public string IPv4Address
        {
            // The string getters all share GetString by passing a native function whose signature
            // matches the Func.
            get { return GetString(NativeMethods.BVTNetworkSettings_GetIPv4Address); }
        }

        public void SetIPv4Address(string address)
        {
            InteropHelpers.Check(this, NativeMethods.BVTNetworkSettings_SetIPv4Address(Live(), InteropHelpers.StringToUtf8Ptr(address)));
        }

        public string SubnetMask
        {
            get { return GetString(NativeMethods.BVTNetworkSettings_GetSubnetMask); }
        }

        public void SetSubnetMask(string mask)
        {
            InteropHelpers.Check(this, NativeMethods.BVTNetworkSettings_SetSubnetMask(Live(), InteropHelpers.StringToUtf8Ptr(mask)));
        }

        public string Gateway
        {
            get { return GetString(NativeMethods.BVTNetworkSettings_GetGateway); }
        }

        public void SetGateway(string gateway)
        {
            InteropHelpers.Check(this, NativeMethods.BVTNetworkSettings_SetGateway(Live(), InteropHelpers.StringToUtf8Ptr(gateway)));
        }

        public string IPv4MulticastAddress
        {
            get { return GetString(NativeMethods.BVTNetworkSettings_GetIPv4MulticastAddress); }
        }

        public void SetIPv4MulticastAddress(string address)
        {
            InteropHelpers.Check(this, NativeMethods.BVTNetworkSettings_SetIPv4MulticastAddress(Live(), InteropHelpers.StringToUtf8Ptr(address)));
        }

        private string GetString(Func<HandleRef, byte[], int, int> getter)
        {
            // As elsewhere, 255 of 256 bytes are offered, so the text always ends in a zero.
            byte[] buffer = new byte[256];
            // Check runs before decoding, so a failed read throws instead of returning whatever is
            // in the buffer.
            InteropHelpers.Check(this, getter(Live(), buffer, 255));
            return InteropHelpers.Utf8ToString(buffer);
        }

        private HandleRef Live()
        {
            // Every native call goes through here, so use after Dispose raises
            // ObjectDisposedException instead of passing a freed handle.
            if (_disposed) { throw new ObjectDisposedException("BVTNetworkSettings"); }
            return _handle;
        }

        private static class NativeMethods
        {
            /// <summary>
            /// Unlike the other imports, this one is declared to return a pointer, and no status is
            /// checked.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr BVTNetworkSettings_Destroy(HandleRef obj);
            /// <summary>
            /// The remaining functions return an int status. Check receives it together with the
            /// wrapper.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNetworkSettings_GetAddressMode(HandleRef obj, out int mode);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNetworkSettings_SetAddressMode(HandleRef obj, int mode);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNetworkSettings_GetDHCPServerEnabled(HandleRef obj, out int enabled);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNetworkSettings_SetDHCPServerEnabled(HandleRef obj, int enable);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNetworkSettings_GetIPv4Address(HandleRef obj, byte[] buffer, int buffer_size);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNetworkSettings_SetIPv4Address(HandleRef obj, byte[] address);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNetworkSettings_GetSubnetMask(HandleRef obj, byte[] buffer, int buffer_size);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNetworkSettings_SetSubnetMask(HandleRef obj, byte[] mask);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNetworkSettings_GetGateway(HandleRef obj, byte[] buffer, int buffer_size);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNetworkSettings_SetGateway(HandleRef obj, byte[] gateway);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNetworkSettings_GetIPv4MulticastAddress(HandleRef obj, byte[] buffer, int buffer_size);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNetworkSettings_SetIPv4MulticastAddress(HandleRef obj, byte[] address);
        }
    }
}
