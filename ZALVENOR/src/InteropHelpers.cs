using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ZALVENOR
{
	internal static class InteropHelpers
	{


		/// <summary>
		/// Decodes up to the first zero byte, or the whole array if there is none. An empty array
		/// gives an empty string.
		/// </summary>
		internal static string Utf8ToString(Byte[] src)
		{
			int i = 0;
			for (; i < src.Length; i++)
			{
				if (src[i] == 0)
					break;
			}

			return Encoding.UTF8.GetString(src, 0, i);
		}

		internal static string Utf8ToString(IntPtr utf8)
		{
			if (utf8 == IntPtr.Zero) return String.Empty;

			int length = 0; // does not include the null

			// The pointer must reference zero-terminated data, because the scan has no upper
			// bound.
			for (; Marshal.ReadByte(utf8, length) != 0; length++)
			{

			}

			if (length == 0) return String.Empty;

			byte[] bytes = new byte[length];
			Marshal.Copy(utf8, bytes, 0, length);
			return Encoding.UTF8.GetString(bytes, 0, length);
		}

		/// <summary>
		/// Keeps the wrapper that made a native call alive until the call has returned, then
		/// reports a nonzero status as SdkException.
		/// </summary>
		internal static void Check(object wrapper, int returnCode)
		{
			GC.KeepAlive(wrapper);
			if (returnCode != 0)
			{
				throw new SdkException(returnCode);
			}
		}

		internal static byte[] StringToUtf8Ptr(String str)
		{
			// Encoding.Unicode is UTF-16, the form .NET strings use. The result carries no
			// terminating zero.
			Encoding from = Encoding.Unicode;
			byte[] from_strbytes = from.GetBytes(str);
			byte[] to_strbytes = Encoding.Convert(from, Encoding.UTF8, from_strbytes);

			return to_strbytes;
		}
	}
}
