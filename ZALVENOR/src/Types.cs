namespace ZALVENOR
{
	#region Enumerations
	/// <summary>
	/// Network address modes (DHCP client, static).
	/// </summary>
	public enum AddressMode
	{
		/// <summary>
		/// Address is obtained as a DHCP client.
		/// </summary>
		DHCP_Client = 1,
		/// <summary>
		/// Address is static.
		/// </summary>
		Static = 2,
	}

	/// <summary>
	/// Fluid type for a sonar (salt water, fresh water, other).
	/// </summary>
	public enum FluidType
	{
		/// <summary>
		/// Sonar is in salt water.
		/// </summary>
		Saltwater = 0,
		/// <summary>
		/// Sonar is in fresh water.
		/// </summary>
		Freshwater = 1,
		/// <summary>
		/// Sonar is in other.
		/// </summary>
		Other = 2,
	}

	/// <summary>
	/// Mounting types (unknown, pole, tripod, ROV, UUV, or other).
	/// </summary>
	public enum MountType
	{
		/// <summary>
		/// Sonar mounting type is unknown.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// Sonar is mounted on a pole.
		/// </summary>
		Pole = 1,
		/// <summary>
		/// Sonar is mounted on a tripod.
		/// </summary>
		Tripod = 2,
		/// <summary>
		/// Sonar is mounted on an ROV.
		/// </summary>
		ROV = 3,
		/// <summary>
		/// Sonar is mounted on a UUV.
		/// </summary>
		UUV = 4,
		/// <summary>
		/// Sonar is mounted in an other way.
		/// </summary>
		Other = 5,
	}

	/// <summary>
	/// Mounting sides (unknown, port, starboard, dorsal, ventral, bow, stern, or other).
	/// </summary>
	public enum MountSide
	{
		/// <summary>
		/// Side of sonar mounting is unknown.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// Sonar is mounted on the port side.
		/// </summary>
		Port = 1,
		/// <summary>
		/// Sonar is mounted on the starboard side.
		/// </summary>
		Starboard = 2,
		/// <summary>
		/// Sonar is mounted on the dorsal side.
		/// </summary>
		Dorsal = 3,
		/// <summary>
		/// Sonar is mounted on the ventral side.
		/// </summary>
		Ventral = 4,
		/// <summary>
		/// Sonar is mounted on the bow side.
		/// </summary>
		Bow = 5,
		/// <summary>
		/// Sonar is mounted on the stern side.
		/// </summary>
		Stern = 6,
		/// <summary>
		/// Sonar is mounted in an other way.
		/// </summary>
		Other = 7,
	}

	/// <summary>
	/// Axis types (pan, tilt).
	/// </summary>
	public enum Axis
	{
		/// <summary>
		/// Pan axis.
		/// </summary>
		Pan = 1,
		/// <summary>
		/// Tilt axis.
		/// </summary>
		Tilt = 2,
	}

	/// <summary>
	/// Flow control for a serial port (none, X, hardware).
	/// </summary>
	public enum FlowControl
	{
		/// <summary>
		/// No flow control is used.
		/// </summary>
		NONE = 0,
		/// <summary>
		/// Use X flow control.
		/// </summary>
		X = 1,
		/// <summary>
		/// Use hardware flow control.
		/// </summary>
		HARDWARE = 2
	}

	/// <summary>
	/// Parity for a serial port (none, odd, even).
	/// </summary>
	public enum Parity
	{
		/// <summary>
		/// No parity is used.
		/// </summary>
		NONE = 0,
		/// <summary>
		/// Odd parity is used.
		/// </summary>
		ODD = 1,
		/// <summary>
		/// Even parity is used.
		/// </summary>
		EVEN = 2
	}

	/// <remarks/>
	public enum Direction
	{
		/// <remarks/>
		Clockwise = 1,
		/// <remarks/>
		CounterClockwise = -1,
		/// <remarks/>
		Positive = 1,
		/// <remarks/>
		Negative = -1,
	}

	/// <summary>
	/// Number of stop bits for a serial port (1 or 2).
	/// </summary>
	public enum StopBits
	{
		/// <summary>
		/// One stop bit is used. Use this value to enumerate
		/// over the available stop bit settings.
		/// </summary>
		One = 1,
		/// <summary>
		/// Two stop bits are used. Use this value to enumerate
		/// over the available stop bit settings.
		/// </summary>
		Two = 2
	}

	/// <summary>
	/// Number of data bits for a serial port (5, 6, 7, or 8).
	/// </summary>
	public enum DataBits
	{
		/// <summary>
		/// 5 data bits are used. Use this value to enumerate
		/// over the available data bit settings.
		/// </summary>
		Five = 5,
		/// <summary>
		/// 6 data bits are used. Use this value to enumerate
		/// over the available data bit settings.
		/// </summary>
		Six = 6,
		/// <summary>
		/// 7 data bits are used. Use this value to enumerate
		/// over the available data bit settings.
		/// </summary>
		Seven = 7,
		/// <summary>
		/// 8 data bits are used. Use this value to enumerate
		/// over the available data bit settings.
		/// </summary>
		Eight = 8
	}

	/// <summary>
	/// Image types (xy, rtheta).
	/// </summary>
	public enum ImageType
	{
		/// <summary>
		/// xy image type.
		/// </summary>
		XY = 0,
		/// <summary>
		/// rtheta image type.
		/// </summary>
		RTHETA = 1
	}

	/// <summary>
	/// Image resolutions (auto, low, medium, high, or off).
	/// </summary>
	public enum ImageRes
	{
		/// <summary>
		/// Image resolution is off.
		/// </summary>
		Off = 0,
		/// <summary>
		/// Image resolution is low.
		/// </summary>
		Low = 1,
		/// <summary>
		/// Image resolution is medium.
		/// </summary>
		Medium = 2,
		/// <summary>
		/// Image resolution is high.
		/// </summary>
		High = 3,
		/// <summary>
		/// Image resolution is auto.
		/// </summary>
		Auto = 4
	}

	/// <summary>
	/// Image processing methods (A, B).
	/// </summary>
	public enum ImageProcessingMethod
	{
		/// <summary>
		/// Processing method A is used.
		/// </summary>
		A = 0,
		/// <summary>
		/// Processing method B is used.
		/// </summary>
		B = 1
	}

	/// <summary>
	/// Image filter flags (none, mean 3x3, or mean 9x2).
	/// </summary>
	public enum ImageFilterFlags
	{
		/// <summary>
		/// No image filtering is used.
		/// </summary>
		None = 0,
		/// <summary>
		/// A mean 3x3 (uniform) filter is used.
		/// </summary>
		Mean3x3 = 2,
		/// <summary>
		/// A mean 9x2 (polar) filter is used.
		/// </summary>
		Mean9x2 = 16
	}

	/// <summary>
	/// Log levels (none, critical, warning, or status).
	/// </summary>
	public enum LogLevel
	{
		/// <summary>
		/// No log. 
		/// </summary>
		/// <remarks>
		/// Use this value to discover the active log level.
		/// </remarks>
		None = -1,
		/// <summary>
		/// Critical. 
		/// </summary>
		/// <remarks>
		/// Records hardware errors.
		/// </remarks>
		Critical = 0,
		/// <summary>
		/// Warning.
		/// </summary>
		/// <remarks>
		/// Records recoverable communication errors.
		/// </remarks>
		Warning = 1,
		/// <summary>
		/// Status.
		/// </summary>
		/// <remarks>
		/// Records everything.
		/// </remarks>
		Status = 2
	}

	/// <summary>
	/// Trigger input/output events.
	/// </summary>
	public enum TriggerOutputEvent
	{
		/// <summary>
		/// Input/output event occurs at the start of the next transmission.
		/// </summary>
		StartOfTransmit = 0,
		/// <summary>
		/// Input/output event occurs at the end the next transmission.
		/// </summary>
		EndOfTransmit = 1,
		/// <summary>
		/// Input/output event occurs at end of acquisition by the sonar.
		/// </summary>
		EndOfAcquisition = 2
	}
	#endregion

}
