/*
 * Forwards lifecycle calls and version queries straight to the native zalvenor4 library through
 * P/Invoke, keeping no managed state. Nothing on the managed side requires Init to run before
 * Shutdown or before the version getters.
 */
using System.Runtime.InteropServices;

namespace ZALVENOR
{
    public class SDK
    {
        public static void Init()
        {
            NativeMethods.ZALVENOR_Init();
        }

        public static void Shutdown()
        {
            NativeMethods.ZALVENOR_Shutdown();
        }

        /// <summary>
        /// Each read calls into native code again, because the value is not cached, so repeated
        /// reads pay the interop cost every time.
        /// </summary>
        public static int MajorVersion
        {
            get { return NativeMethods.ZALVENOR_MajorVersion(); }
        }

        public static int MinorVersion
        {
            get { return NativeMethods.ZALVENOR_MinorVersion(); }
        }

        public static int BuildNumber
        {
            get { return NativeMethods.ZALVENOR_BuildNumber(); }
        }

        /// <summary>
        /// Nested types default to private, so these raw entry points are reachable only through
        /// SDK's wrappers. The Cdecl convention must match the native exports, or the stack is left
        /// unbalanced when a call returns.
        /// </summary>
        static class NativeMethods
        {
            /// <summary>
            /// DllImport resolves "zalvenor4" on the first call into any of these methods, so a
            /// missing native library surfaces as DllNotFoundException there, not at startup.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern void ZALVENOR_Init();

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern void ZALVENOR_Shutdown();

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int ZALVENOR_MajorVersion();

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int ZALVENOR_MinorVersion();

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int ZALVENOR_BuildNumber();
        }
    }
}
