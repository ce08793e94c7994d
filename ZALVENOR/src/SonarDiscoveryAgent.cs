using System;
using System.Runtime.InteropServices;

namespace ZALVENOR
{
	/// <summary>
	/// The <c>SonarDiscoveryAgent</c> class is used to detect sonars 
	/// on the network.
	/// </summary>
	/// <remarks>
	/// To detect sonars on all network interfaces, create a 
	/// <c>SonarDiscoveryAgent</c> object, call 
	/// <see cref="SonarDiscoveryAgent.Start" />. 
	/// to start the discovery process. The number of 
	/// sonars discovered can be obtained by calling 
	/// <see cref="SonarDiscoveryAgent.SonarCount" />
	/// Specific details about each 
	/// discovered sonar can be obtained via 
	/// <see cref="SonarDiscoveryAgent.GetSonarInfo"/>.
	/// </remarks>
	public class SonarDiscoveryAgent : IDisposable
	{
		#region Interop
		/// <summary>
		/// All entry points use cdecl from zalvenor4. A nonzero int result is an error code that
		/// the public members raise as SdkException.
		/// </summary>
		private static class NativeMethods
		{
			/// <summary>
			/// Creates a new sonar discovery agent
			/// </summary>
			/// <returns></returns>
			[DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
			public static extern IntPtr OBNOROSonarDiscoveryAgent_Create();

			/// <summary>
			/// Destroys a sonar discovery agent
			/// </summary>
			/// <param name="obj">Sonar discovery agent returned by <c>OBNOROSonarDiscoveryAgent_Create</c></param>
			/// <returns></returns>
			/// <remarks>
			/// Stops and releases all internal discovery resources.
			/// </remarks>
			[DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
			public static extern IntPtr OBNOROSonarDiscoveryAgent_Destroy(HandleRef obj);

			/// <summary>
			/// Starts a sonar discovery
			/// </summary>
			/// <param name="obj">Sonar discovery agent returned by <c>OBNOROSonarDiscoveryAgent_Create</c></param>
			/// <returns></returns>
			[DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
			public static extern int OBNOROSonarDiscoveryAgent_Start(HandleRef obj);

			/// <summary>
			/// Stops a sonar discovery
			/// </summary>
			/// <param name="obj">Sonar discovery agent returned by <c>OBNOROSonarDiscoveryAgent_Create</c></param>
			/// <returns></returns>
			[DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
			public static extern int OBNOROSonarDiscoveryAgent_Stop(HandleRef obj);

			/// <summary>
			/// Gets number of discovered sonars
			/// </summary>
			/// <param name="obj">Sonar discovery agent returned by <c>OBNOROSonarDiscoveryAgent_Create</c></param>
			/// <param name="sonar_count">Number of discovered sonars</param>
			/// <returns></returns>
			[DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
			public static extern int OBNOROSonarDiscoveryAgent_GetSonarCount(HandleRef obj, out Int32 sonar_count);

			/// <summary>
			/// Gets properties of a discovered sonar
			/// </summary>
			/// <param name="obj">Sonar discovery agent returned by <c>OBNOROSonarDiscoveryAgent_Create</c></param>
			/// <param name="sonar_index">Index of sonar to query, in the range 0..sonar_count-1</param>
			/// <param name="buffer">Buffer into which the TCL framed string containing serial number,
			/// offline ip address, offline subnet mask, online ip address, online subnet mask, online address mode, 
			/// model type, ping method name, channel number, firmware version, mount orientation, serial number. byte array is first fulfilled, and then copied into this string</param>
			/// <param name="buffer_size">Buffer size</param>
			/// <returns></returns>
			[DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
			public static extern int OBNOROSonarDiscoveryAgent_GetSonarInfo(HandleRef obj, int sonar_index, 
				Byte[] buffer, int buffer_size);
		}
		#endregion

		#region Construction/Destruction
		public SonarDiscoveryAgent()
		{
			IntPtr result = NativeMethods.OBNOROSonarDiscoveryAgent_Create();
			// HandleRef ties the native pointer to this wrapper, so the wrapper stays reachable
			// for the length of each native call.
			_handle = new HandleRef(this, result);
		}

		/// <summary>
		/// Wraps an agent pointer that already exists. Dispose destroys it like any other handle,
		/// so this object takes ownership of it.
		/// </summary>
		internal SonarDiscoveryAgent(IntPtr p)
		{
			_handle = new HandleRef(this, p);
		}

		/// <summary>
		/// Runs only when Dispose was never called, so the native agent is still destroyed.
		/// </summary>
		~SonarDiscoveryAgent()
		{
			Dispose(false);
		}

		#endregion

		#region IDisposable
		public void Dispose() 
		{
			Dispose(true);
			// The native agent is already gone, so the finalizer has nothing left to do.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Dispose can be reached from both Dispose() and the finalizer. The flag makes sure
			// Destroy runs at most once.
			if (_disposed)
				return;

			// call native methods. dispose managed classes 
			// before setting _disposed to true

			_disposed = true;

			// The flag is set before this call, so a repeated Dispose returns early even if
			// Destroy does not return normally.
			NativeMethods.OBNOROSonarDiscoveryAgent_Destroy(_handle);
		}
		#endregion


		/// <summary>
		/// Start a new sonar discovery agent
		/// </summary>
		/// <remarks>
		/// The discovery process is attempted on all network interfaces.
		/// </remarks>
		/// <exception cref="SdkException">Thrown if a network address is invalid or a network socket cannot be opened</exception>
		/// <exception cref="ObjectDisposedException">Thrown if this object has been disposed.</exception>
		public void Start()
		{
			if (_disposed)  
				throw new ObjectDisposedException("OBNOROSonarDiscoveryAgent");

			int err = NativeMethods.OBNOROSonarDiscoveryAgent_Start(_handle);

			// Keeps this object from being finalized, and its handle destroyed, before the native
			// call returns.
			GC.KeepAlive(this);

			if (err != 0)
				throw new SdkException(err);
		}

		/// <summary>
		/// Stops a sonar discovery agent
		/// </summary>
		/// <exception cref="SdkException">Thrown if the native call reports an error</exception>
		/// <exception cref="ObjectDisposedException">Thrown if this object has been disposed.</exception>
		public void Stop()
		{
			if (_disposed)
				throw new ObjectDisposedException("OBNOROSonarDiscoveryAgent");

			int err = NativeMethods.OBNOROSonarDiscoveryAgent_Stop(_handle);

			GC.KeepAlive(this);

			if (err != 0)
				throw new SdkException(err);
		}

		/// <summary>
		/// Gets the number of discovered sonars
		/// </summary>
		/// <value>The number of sonars found by discovery agent</value>
		/// <exception cref="SdkException">Thrown if a network address is invalid or a network socket cannot be opened</exception>
		/// <exception cref="ObjectDisposedException">Thrown if this object has been disposed</exception>
		public int SonarCount
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException("OBNOROSonarDiscoveryAgent");

				int sonarCount;

				int err = NativeMethods.OBNOROSonarDiscoveryAgent_GetSonarCount(_handle, out sonarCount);

				GC.KeepAlive(this);

				if (err != 0) 
					throw new SdkException(err);

				// Valid indices for GetSonarInfo are 0..count-1.
				return sonarCount;
			}
		}

		/// <summary>
		/// Get information about a discovered sonar
		/// </summary>
		/// <param name="sonar_index">Sonar index, in the range 0..<see cref="SonarDiscoveryAgent.SonarCount"/></param>
		/// <returns>
		/// The TCL framed string containing sonar information.
		/// </returns>
		/// <remarks>
		///	The resulting string contains a Tcl list with the 
		/// following information about the discovered sonar:
		/// serial number, offline ip address, offline subnet 
		/// mask, network ip address, network subnet mask, online
		/// address mode, model type, ping method name, channel number, 
		/// firmware version, mounting orientation, serial number.
		/// </remarks>
		public string GetSonarInfo(int sonar_index)
		{
			  if (_disposed)
				throw new ObjectDisposedException("OBNOROSonarDiscoveryAgent");

			// 256 bytes is the whole room for the Tcl list. Longer sonar info is limited to what
			// the native side writes into it.
			Byte[] buffer = new Byte[256];
			// The native side is told one byte less than the array holds. With 256 bytes it may
			// write 255, and byte 255 stays zero from allocation, so a terminator is always
			// present.
			Int32 buffer_size = buffer.Length - 1;

			  // The index goes to native code as given.
			  int err = NativeMethods.OBNOROSonarDiscoveryAgent_GetSonarInfo(_handle, sonar_index, buffer, buffer_size);

			GC.KeepAlive(this);
			
			if (err != 0)
				throw new SdkException(err);

			// Only the bytes before the first zero are decoded as UTF-8.
			return InteropHelpers.Utf8ToString(buffer);
		}

		internal HandleRef Handle { get { return _handle; } }

		private readonly HandleRef _handle; // do not make non-read only
		private bool _disposed;
	}
}
