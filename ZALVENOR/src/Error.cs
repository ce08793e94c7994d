/*
 * Turns native error codes into text by asking the zalvenor4 library for a code's name or
 * description and converting the returned UTF-8 pointer to a managed string.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALVENOR
{   
    public class Error
    {            
        /// <summary>
        /// Used by SdkException to build the text of its message.
        /// </summary>
        public static String GetString(int code)
        {   
            return InteropHelpers.Utf8ToString(NativeMethods.OBNOROError_GetString(code));
        }
        public static String GetName(int code)
        {   
            return InteropHelpers.Utf8ToString(NativeMethods.OBNOROError_GetName(code));
        }
               
        private static class NativeMethods
        {
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr OBNOROError_GetString(int code);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr OBNOROError_GetName(int code);
        }
    }
}
