using System;
using System.Runtime.InteropServices;

namespace ZALVENOR
{
    /// <summary>
    /// Where and how much the native library logs.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Sends the log to a target: "stdout", "stderr" or a file name.
        /// </summary>
        public static void SetTarget(string target)
        {
            var result = NativeMethods.OBNOROLogger_SetTarget(InteropHelpers.StringToUtf8Ptr(target));
            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Messages above this level are not logged.
        /// </summary>
        public static void SetLevel(LogLevel level)
        {
            var result = NativeMethods.OBNOROLogger_SetLevel((int)level);
            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        private static class NativeMethods
        {
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROLogger_SetTarget(byte[] target);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROLogger_SetLevel(int level);
        }
    }
}
