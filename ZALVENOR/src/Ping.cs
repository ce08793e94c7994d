/*
 * Wraps one native ping object from the zalvenor4 library behind a disposable managed class,
 * forwarding every getter, setter and copy call to a matching Cdecl export in the nested
 * NativeMethods class. Each public member follows the same sequence: refuse to run after disposal,
 * call the native function with the handle, keep this wrapper alive until the call returns, then
 * turn any nonzero status into an SdkException. Pointers that the native layer hands back are put
 * into new Ping, MagImage, NavData or Orientation wrappers. The native object is released once,
 * through Dispose or the finalizer, and an optional Head is kept only so callers can read it back.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALVENOR
{
  /// <summary>
  /// Holds a native ping handle and the Head it was created under, if any; the class has no managed
  /// copies of ping values, so every property read goes to the native library again.
  /// </summary>
  public class Ping : IDisposable
  {
    /// <summary>
    /// Integer codes under video names; GetVideoFrame reports a frame's kind through its int type
    /// out parameter, and these two values are 0 and 1.
    /// </summary>
    public const int VIDEO_RGB = 0;
    public const int VIDEO_JPEG = 1;

    /// <summary>
    /// Pairs the native pointer with this wrapper so the marshaler keeps the wrapper reachable
    /// while the pointer is inside a native call.
    /// </summary>
    private readonly HandleRef _handle;
    /// <summary>
    /// Set on the first Dispose; every public member checks it so that no native call is made with
    /// a pointer that has already been destroyed.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Stays null when the single-argument constructor is used, so the Head property can return
    /// null.
    /// </summary>
    private readonly Head _parent;

    /// <summary>
    /// Internal only: instances come from code in this assembly that already holds a native
    /// pointer, and this wrapper takes over destroying it.
    /// </summary>
    internal Ping(Head parent, IntPtr p)
    {
      _handle = new HandleRef(this, p);
      _parent = parent;
    }

    /// <summary>
    /// Leaves _parent unset, so a ping built this way reports no Head.
    /// </summary>
    internal Ping(IntPtr p)
    {
      _handle = new HandleRef(this, p);
    }

    /// <summary>
    /// Runs only if Dispose was never called, because Dispose suppresses finalization; it still
    /// releases the native object.
    /// </summary>
    ~Ping()
    {
      Dispose(false);
    }

    /// <summary>
    /// Destroys the native object now and tells the GC to skip the finalizer, so the destroy call
    /// runs only once.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The disposing flag does not change behavior: the native destroy runs on both the explicit
    /// and the finalizer path.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (_disposed)
        return;
      // The flag is set before the native call, so a second Dispose returns at once even if the
      // destroy call does not return normally.
      _disposed = true;
      NativeMethods.OBNOROPing_Destroy(_handle);
    }

    /// <summary>
    /// Asks the native library to duplicate this ping and wraps the new pointer in a separate Ping
    /// with the same Head; each of the two wrappers destroys only its own pointer.
    /// </summary>
    public Ping Copy()
    {
      IntPtr the_copy = IntPtr.Zero;
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      var errCode = NativeMethods.OBNOROPing_Copy(_handle, ref the_copy);
      // Keeps this wrapper from being finalized, and its native object destroyed, before the
      // native call above has returned; the same call follows every native call in this class.
      GC.KeepAlive(this);
      // Any nonzero status means failure, and its code is carried in the exception; in that case
      // no wrapper is made for the_copy.
      if (errCode != 0) throw new SdkException(errCode);
      // The copy is linked to the same Head as this ping, or to null if this ping has none.
      return new Ping(_parent, the_copy);
    }

    /// <summary>
    /// Passes both bounds to the native library unchanged; any check on their order or range is
    /// done there and reported through the status code.
    /// </summary>
    public void AdjustRange(float new_start,
      float new_stop)
    {
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      int errCode = NativeMethods.OBNOROPing_AdjustRange(_handle, new_start, new_stop);
      GC.KeepAlive(this);
      if (errCode != 0) throw new SdkException(errCode);
    }

    /// <summary>
    /// Read-only view of the native ping number; like the other property getters it makes a fresh
    /// native call on every read and throws rather than returning a default value.
    /// </summary>
    public int PingNumber
    {
      get
      {
        int number;
        // Checked before the native call, so a disposed ping throws ObjectDisposedException, not
        // SdkException.
        if (_disposed)
          throw new ObjectDisposedException("OBNOROPing");
        var errCode = NativeMethods.OBNOROPing_GetPingNumber(_handle, out number);
        GC.KeepAlive(this);
        if (errCode != 0) throw new SdkException(errCode);
        return number;
      }
    }

    public int HeadID
    {
      get
      {
        int id;
        if (_disposed)
          throw new ObjectDisposedException("OBNOROPing");
        var errCode = NativeMethods.OBNOROPing_GetHeadID(_handle, out id);
        GC.KeepAlive(this);
        if (errCode != 0) throw new SdkException(errCode);
        return id;
      }
    }

    /// <summary>
    /// Read with GetTimestamp and written through the separate SetTimestamp method, not through a
    /// property setter.
    /// </summary>
    public double Timestamp
    {
      get
      {
        double timestamp;
        if (_disposed)
          throw new ObjectDisposedException("OBNOROPing");
        var errCode = NativeMethods.OBNOROPing_GetTimestamp(_handle, out timestamp);
        GC.KeepAlive(this);
        if (errCode != 0) throw new SdkException(errCode);
        return timestamp;
      }
    }

    /// <summary>
    /// Paired with SetTimeZoneOffset; both pass an int straight through without conversion.
    /// </summary>
    public int TimeZoneOffset
    {
      get
      {
        int offset;
        if (_disposed)
          throw new ObjectDisposedException("OBNOROPing");
        var errCode = NativeMethods.OBNOROPing_GetTimeZoneOffset(_handle, out offset);
        GC.KeepAlive(this);
        if (errCode != 0) throw new SdkException(errCode);
        return offset;
      }
    }

    /// <summary>
    /// The argument is passed to the native library as is; a nonzero status raises SdkException.
    /// </summary>
    public void SetTimestamp(double sec)
    {
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      int errCode = NativeMethods.OBNOROPing_SetTimestamp(_handle, sec);
      GC.KeepAlive(this);
      if (errCode != 0) throw new SdkException(errCode);
    }

    public void SetTimeZoneOffset(int timeZoneOffset)
    {
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      int errCode = NativeMethods.OBNOROPing_SetTimeZoneOffset(_handle, timeZoneOffset);
      GC.KeepAlive(this);
      if (errCode != 0) throw new SdkException(errCode);
    }

    /// <summary>
    /// Both angles come back through out parameters filled by the native call; on a nonzero status
    /// the method throws, so the caller never uses them.
    /// </summary>
    public void GetFOV(out float minAngleInDegrees, out float maxAngleInDegrees)
    {
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      var errCode = NativeMethods.OBNOROPing_GetFOV(_handle, out minAngleInDegrees, out maxAngleInDegrees);
      GC.KeepAlive(this);
      if (errCode != 0) throw new SdkException(errCode);
    }

    /// <summary>
    /// Lower range bound as the native layer reports it; it can be compared with StopRange and with
    /// the values passed to AdjustRange.
    /// </summary>
    public float StartRange
    {
      get
      {
        float range;
        if (_disposed)
          throw new ObjectDisposedException("OBNOROPing");
        var errCode = NativeMethods.OBNOROPing_GetStartRange(_handle, out range);
        GC.KeepAlive(this);
        if (errCode != 0) throw new SdkException(errCode);
        return range;
      }
    }

    public float StopRange
    {
      get
      {
        float range;
        if (_disposed)
          throw new ObjectDisposedException("OBNOROPing");
        var errCode = NativeMethods.OBNOROPing_GetStopRange(_handle, out range);
        GC.KeepAlive(this);
        if (errCode != 0) throw new SdkException(errCode);
        return range;
      }
    }

    /// <summary>
    /// The native layer returns this value as an int, not a float like the range values.
    /// </summary>
    public int SoundSpeed
    {
      get
      {
        int sound_speed;
        if (_disposed)
          throw new ObjectDisposedException("OBNOROPing");
        var errCode = NativeMethods.OBNOROPing_GetSoundSpeed(_handle, out sound_speed);
        GC.KeepAlive(this);
        if (errCode != 0) throw new SdkException(errCode);
        return sound_speed;
      }
    }

    /// <summary>
    /// Marked obsolete with error set to false, so callers get a compiler warning, not an error.
    /// </summary>
    [Obsolete("This method is obsolete.", false)]
    public MagImage GetImage()
    {
      IntPtr img = IntPtr.Zero;
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      var errCode = NativeMethods.OBNOROPing_GetImage(_handle, ref img);
      GC.KeepAlive(this);
      if (errCode != 0) throw new SdkException(errCode);
      // The pointer from the native call is wrapped in a new MagImage; this ping keeps no
      // reference to it.
      return new MagImage(img);
    }

    [Obsolete("This method is obsolete.", false)]
    public MagImage GetImageXY()
    {
      IntPtr img = IntPtr.Zero;
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      var errCode = NativeMethods.OBNOROPing_GetImageXY(_handle, ref img);
      GC.KeepAlive(this);
      if (errCode != 0) throw new SdkException(errCode);
      return new MagImage(img);
    }

    [Obsolete("This method is obsolete.", false)]
    public MagImage GetImageRTheta()
    {
      IntPtr img = IntPtr.Zero;
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      var errCode = NativeMethods.OBNOROPing_GetImageRTheta(_handle, ref img);
      GC.KeepAlive(this);
      if (errCode != 0) throw new SdkException(errCode);
      return new MagImage(img);
    }

    /// <summary>
    /// Read-only float fetched from the native ping on every access.
    /// </summary>
    public float MaxReturnSignal
    {
      get
      {
        float max_signal;
        if (_disposed)
          throw new ObjectDisposedException("OBNOROPing");
        var errCode = NativeMethods.OBNOROPing_GetMaxReturnSignal(_handle, out max_signal);
        GC.KeepAlive(this);
        if (errCode != 0) throw new SdkException(errCode);
        return max_signal;
      }
    }

    /// <summary>
    /// Throws SdkException on a nonzero status; use TryGetNavDataCopy when a missing copy should
    /// not throw.
    /// </summary>
    public NavData GetNavDataCopy()
    {
      IntPtr nav_data = IntPtr.Zero;
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      var errCode = NativeMethods.OBNOROPing_GetNavDataCopy(_handle, ref nav_data);
      GC.KeepAlive(this);
      if (errCode != 0) throw new SdkException(errCode);
      return new NavData(nav_data);
    }

    /// <summary>
    /// Returns false with nav_data set to null on any nonzero native status, but still throws
    /// ObjectDisposedException if the ping has been disposed.
    /// </summary>
    public bool TryGetNavDataCopy( out NavData nav_data)
    {
      IntPtr nd = IntPtr.Zero;
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      var errCode = NativeMethods.OBNOROPing_GetNavDataCopy(_handle, ref nd);
      GC.KeepAlive(this);
      if (errCode != 0) {
        nav_data = null;
        return false;
      }
      // Only reached on status 0, so a NavData wrapper is never built for a failed call.
      nav_data = new NavData(nd);
      return true;
    }

    /// <summary>
    /// Any positive native value counts as true; 0 or a negative value gives false, for example 2
    /// gives true and -1 gives false.
    /// </summary>
    public bool HasNavData
    {
      get
      {
        int has_nav_data;
        if (_disposed)
          throw new ObjectDisposedException("OBNOROPing");
        var errCode = NativeMethods.OBNOROPing_HasNavData(_handle, out has_nav_data);
        GC.KeepAlive(this);
        if (errCode != 0) throw new SdkException(errCode);
        return has_nav_data > 0;
      }
    }

    /// <summary>
    /// A null nav_data throws NullReferenceException when its Handle is read, after the disposal
    /// check and before any native call.
    /// </summary>
    public void SetNavData(NavData nav_data)
    {
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      int errCode = NativeMethods.OBNOROPing_SetNavData(_handle, nav_data.Handle);
      GC.KeepAlive(this);
      if (errCode != 0) throw new SdkException(errCode);
    }

    /// <summary>
    /// All five outputs come from the native call; the frame array is marshaled back through an out
    /// byte[], and type can be compared with VIDEO_RGB and VIDEO_JPEG.
    /// </summary>
    public void GetVideoFrame(out byte[] frame, out int height, out int width, out int length, out int type)
    {
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      var errCode = NativeMethods.OBNOROPing_GetVideoFrame(_handle, out frame, out height, out width, out length, out type);
      GC.KeepAlive(this);
      if (errCode != 0) throw new SdkException(errCode);
    }

    /// <summary>
    /// The caller supplies the byte array, its dimensions and its length separately; they go to the
    /// native call without being checked against each other here.
    /// </summary>
    public void SetVideoFrameJPEG(byte[] frame, int height, int width, int length)
    {
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      int errCode = NativeMethods.OBNOROPing_SetVideoFrameJPEG(_handle, frame, height, width, length);
      GC.KeepAlive(this);
      if (errCode != 0) throw new SdkException(errCode);
    }

    /// <summary>
    /// Passes the Orientation's handle, so a null orient throws NullReferenceException before the
    /// native call.
    /// </summary>
    public void SetPositionerOrientation(Orientation orient)
    {
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      int errCode = NativeMethods.OBNOROPing_SetPositionerOrientation(_handle, orient.Handle);
      GC.KeepAlive(this);
      if (errCode != 0) throw new SdkException(errCode);
    }

    /// <summary>
    /// The native call returns a pointer that is wrapped in a new Orientation; later changes to
    /// this ping do not touch that wrapper.
    /// </summary>
    public Orientation GetPositionerOrientationCopy()
    {
      IntPtr orient = IntPtr.Zero;
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      var errCode = NativeMethods.OBNOROPing_GetPositionerOrientationCopy(_handle, ref orient);
      GC.KeepAlive(this);
      if (errCode != 0) throw new SdkException(errCode);
      return new Orientation(orient);
    }

    /// <summary>
    /// Sets positioner rotations from three angles in degrees, one per axis, in X, Y, Z order.
    /// </summary>
    public void SetPositionerRotations(double X_axis_degrees, double Y_axis_degrees, double Z_axis_degrees)
    {
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      int errCode = NativeMethods.OBNOROPing_SetPositionerRotations(_handle, X_axis_degrees, Y_axis_degrees, Z_axis_degrees);
      GC.KeepAlive(this);
      if (errCode != 0) throw new SdkException(errCode);
    }

    /// <summary>
    /// Reads the three angles back through out parameters in the same X, Y, Z order as
    /// SetPositionerRotations.
    /// </summary>
    public void GetPositionerRotations(out double X_axis_degrees, out double Y_axis_degrees, out double Z_axis_degrees)
    {
      if (_disposed)
        throw new ObjectDisposedException("OBNOROPing");
      var errCode = NativeMethods.OBNOROPing_GetPositionerRotations(_handle, out X_axis_degrees, out Y_axis_degrees, out Z_axis_degrees);
      GC.KeepAlive(this);
      if (errCode != 0) throw new SdkException(errCode);
    }

    /// <summary>
    /// Same rule as HasNavData: true only when the native int is greater than zero.
    /// </summary>
    public bool HasSignal
    {
      get
      {
        int has_signal;
        if (_disposed)
          throw new ObjectDisposedException("OBNOROPing");
        var errCode = NativeMethods.OBNOROPing_HasSignal(_handle, out has_signal);
        GC.KeepAlive(this);
        if (errCode != 0) throw new SdkException(errCode);
        return has_signal > 0;
      }
    }

    /// <summary>
    /// True only for a positive native value; a nonzero status throws instead of returning false.
    /// </summary>
    public bool HasStoredRangeProfile
    {
      get
      {
        int has_stored_profile;
        if (_disposed)
          throw new ObjectDisposedException("OBNOROPing");
        var errCode = NativeMethods.OBNOROPing_HasStoredRangeProfile(_handle, out has_stored_profile);
        GC.KeepAlive(this);
        if (errCode != 0) throw new SdkException(errCode);
        return has_stored_profile > 0;
      }
    }

    /// <summary>
    /// Gives other wrappers in this assembly the HandleRef for calls that take a ping; it is
    /// returned even after disposal.
    /// </summary>
    internal HandleRef Handle
    {
      get { return _handle; }
    }

    /// <summary>
    /// Returns the Head passed to the constructor, or null for pings built without one.
    /// </summary>
    public Head Head { get { return _parent; } }

    /// <summary>
    /// P/Invoke declarations for the zalvenor4 library with Cdecl calling convention; apart from
    /// Destroy, each returns an int status where 0 means success.
    /// </summary>
    private static class NativeMethods
    {
      /// <summary>
      /// The IntPtr returned by destroy is not read by Dispose.
      /// </summary>
      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern IntPtr OBNOROPing_Destroy(HandleRef obj);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_Copy(HandleRef obj, ref IntPtr the_copy);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_AdjustRange(HandleRef obj, float new_start, float new_stop);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetPingNumber(HandleRef obj, out int number);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetHeadID(HandleRef obj, out int id);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetTimestamp(HandleRef obj, out double timestamp);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetTimeZoneOffset(HandleRef obj, out int offset);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_SetTimestamp(HandleRef obj, double sec);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_SetTimeZoneOffset(HandleRef obj, int timeZoneOffset); 
      
      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetFOV(HandleRef obj, out float minAngleInDegrees, out float maxAngleInDegrees);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetStartRange(HandleRef obj, out float range);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetStopRange(HandleRef obj, out float range);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetSoundSpeed(HandleRef obj, out int sound_speed);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetImage(HandleRef obj, ref IntPtr img);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetImageXY(HandleRef obj, ref IntPtr img);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetImageRTheta(HandleRef obj, ref IntPtr img);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetMaxReturnSignal(HandleRef obj, out float max);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetNavDataCopy(HandleRef obj, ref IntPtr nav_data);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_HasNavData(HandleRef obj, out int has_nav_data);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_SetNavData(HandleRef obj, HandleRef nav_data);

      /// <summary>
      /// The out byte[] is created by the marshaler from what the native function returns, not from
      /// a buffer the caller passes in.
      /// </summary>
      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetVideoFrame(HandleRef obj, out byte[] frame, out int height, out int width, out int length, out int type);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_SetVideoFrameJPEG(HandleRef obj, byte[] frame, int height, int width, int length);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_SetPositionerOrientation(HandleRef obj, HandleRef orient);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetPositionerOrientationCopy(HandleRef obj, ref IntPtr orient);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_SetPositionerRotations(HandleRef obj, double X_axis_degrees, double Y_axis_degrees, double Z_axis_degrees);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_GetPositionerRotations(HandleRef obj, out double X_axis_degrees, out double Y_axis_degrees, out double Z_axis_degrees);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_HasSignal(HandleRef obj, out int has_signal);

      [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
      public static extern int OBNOROPing_HasStoredRangeProfile(HandleRef obj, out int has_stored_profile);
    } }
}
