using System;
using System.Collections.Generic;
using System.Linq;

namespace GalveTia.Sonar.SdkWrapper
{
  /// <summary>
  /// An immutable object that provides the network configuration.
  /// </summary>
  public sealed class NetworkSettingsModel : Interfaces.INetworkSettings, IDisposable
  {
    #region Private Data Members

    /// <summary>Private data binding with the SDK counterpart</summary>
    private readonly ZALVENOR.NetworkSettings _Sdk;

    #endregion

    #region C'tor

    /// <summary>
    /// Underlying constructor
    /// </summary>
    /// <param name="sdk">The stub to underlying SDK.</param>
    public NetworkSettingsModel(ZALVENOR.NetworkSettings sdk) { _Sdk = sdk; }

    #endregion

    #region Operators

    /// <summary>
    /// Returns the sdk data member.
    /// </summary>
    /// <param name="model">The NetworkSettingsModel.</param>
    public static implicit operator ZALVENOR.NetworkSettings(NetworkSettingsModel model)
    { return model._Sdk; }

    #endregion

    #region Properties

    /// <summary>Access to the IP4.0 mode property</summary>
    public Interfaces.AddressMode AddressMode
    {
      // The getter and setter go straight to the SDK object, so the class holds no state of its
      // own. A change made through the implicit conversion is visible here as well.
      get { return (Interfaces.AddressMode)_Sdk.AddressMode; }
      set { _Sdk.SetAddressMode((ZALVENOR.AddressMode)value); }
    }

    /// <summary>Is there a DHCP server?</summary>
    public bool DHCPServerEnabled
    {
      get { return _Sdk.DHCPServerEnabled; }
      set { _Sdk.SetDHCPServerEnabled(value); }
    }

    /// <summary>Access to the IP4.0 Gateway.</summary>
    public string Gateway
    {
      get { return _Sdk.Gateway; }
      set { _Sdk.SetGateway(value); }
    }

    /// <summary>Access to the IP4.0 address property</summary>
    public string IPv4Address
    {
      get { return _Sdk.IPv4Address; }
      set { _Sdk.SetIPv4Address(value); }
    }

    /// <summary>Access to the IP4.0 multicast address property</summary>
    public string IPv4MulticastAddress
    {
      get { return _Sdk.IPv4MulticastAddress; }
      set { _Sdk.SetIPv4MulticastAddress(value); }
    }

    /// <summary>Access to the IP4.0 subnet mask property</summary>
    public string SubnetMask
    {
      get { return _Sdk.SubnetMask; }
      set { _Sdk.SetSubnetMask(value); }
    }

    #endregion

    #region IDisposable

    /// <summary>Releasee unmanaged resource</summary>
    public void Dispose() { _Sdk.Dispose(); }

    #endregion
  }

  /// <summary>
  /// An object that holds orientation data and positioner calibration data for the sonar device.
  /// </summary>
  internal sealed class OrientationModel : Interfaces.IOrientation, IDisposable
  {
    #region Private Data Members

    /// <summary>Private data binding with the SDK counterpart</summary>
    private readonly ZALVENOR.Orientation _Sdk;

    #endregion

    #region C'tor

    /// <summary>
    /// Constructor
    /// </summary>
    public OrientationModel() { _Sdk = new ZALVENOR.Orientation(); }

    /// <summary>
    /// Copy c'tor that copies the values of another orientation.
    /// </summary>
    /// <param name="src">The source orientation.</param>
    public OrientationModel(Interfaces.IOrientation src)
    {
      // The SDK object must exist before the property setters below run, because each setter
      // writes straight into it. The copy order is data, then calibration, then timestamp.
      _Sdk = new ZALVENOR.Orientation();
      // This uses the source's Data getter, which builds a fresh struct on each read, so the two
      // objects share no native memory.
      Data = src.Data;
      PanTiltCalibrationData = src.PanTiltCalibrationData;
      Timestamp = src.Timestamp;
    }

    /// <summary>
    /// Underlying constructor
    /// </summary>
    /// <param name="sdk">The stub to underlying SDK.</param>
    internal OrientationModel(ZALVENOR.Orientation sdk) { _Sdk = sdk; }

    #endregion

    #region Operators

    /// <summary>
    /// Returns the sdk data member.
    /// </summary>
    /// <param name="model">The OrientationModel.</param>
    public static implicit operator ZALVENOR.Orientation(OrientationModel model) { return model._Sdk; }

    #endregion

    #region Properties

    /// <summary>
    /// Access to orientation data: the source and target objects, the degrees of rotation about
    /// the X, Y and Z axes, and the offsets about the X, Y and Z axes.
    /// </summary>
    public Interfaces.OrientationData Data
    {
      get
      {
        Interfaces.OrientationData data = new Interfaces.OrientationData();
        int source, target;
        // The SDK returns source and target as plain ints. They are cast to the enum below without
        // a range check, so an unknown value passes through as an unnamed enum value.
        _Sdk.GetData(out source, out target,
          out data.X_axis_degrees, out data.Y_axis_degrees, out data.Z_axis_degrees,
          out data.X_axis_offset, out data.Y_axis_offset, out data.Z_axis_offset);
        data.source = (Interfaces.OrientationObject)source;
        data.target = (Interfaces.OrientationObject )target;
        return data;
      }
      set
      {
        _Sdk.SetData((int)value.source, (int)value.target,
          value.X_axis_degrees, value.Y_axis_degrees, value.Z_axis_degrees,
          value.X_axis_offset, value.Y_axis_offset, value.Z_axis_offset);
      }
    }

    /// <summary>
    /// Access to positioner calibration data: the head orientation and, for each of the X, Y and Z axes,
    /// the raw register direction, the affected axis of the sonar device and the axis direction.
    /// </summary>
    /// <returns>The CalibrationData.</returns>
    public Interfaces.CalibrationData PanTiltCalibrationData
    {
      get
      {
        Interfaces.CalibrationData Calibration = new Interfaces.CalibrationData();
        int x_affected, y_affected, z_affected, orient, x_raw, y_raw, z_raw, x_dir, y_dir, z_dir;
        // The SDK's out-parameter order is orient, then for each axis in turn raw direction,
        // affected axis and axis direction. The setter below must pass values in this same
        // sequence, or the axes will be swapped.
        _Sdk.GetPanTiltCalibrationData(out orient, out x_raw,
          out x_affected, out x_dir, out y_raw, out y_affected, out y_dir,
          out z_raw, out z_affected, out z_dir);
        Calibration.head_orientation = (Interfaces.OrientationHead)orient;
          Calibration.x_axis_affected = (Interfaces.OrientationRotationAxis)x_affected;
          Calibration.y_axis_affected = (Interfaces.OrientationRotationAxis)y_affected;
          Calibration.z_axis_affected = (Interfaces.OrientationRotationAxis)z_affected;
        Calibration.x_raw_direction = (Interfaces.OrientationDirection)x_raw;
          Calibration.y_raw_direction = (Interfaces.OrientationDirection)y_raw;
          Calibration.z_raw_direction = (Interfaces.OrientationDirection)z_raw;
        Calibration.x_axis_direction = (Interfaces.OrientationDirection)x_dir;
          Calibration.y_axis_direction = (Interfaces.OrientationDirection)y_dir;
          Calibration.z_axis_direction = (Interfaces.OrientationDirection)z_dir;
        return Calibration;
      }
      set
      {
        // Argument order mirrors GetPanTiltCalibrationData: head orientation, then raw, affected
        // and direction for X, then for Y, then for Z.
        _Sdk.SetPanTiltCalibrationData(
          (int)value.head_orientation,
            (int)value.x_raw_direction,
            (int)value.x_axis_affected,
            (int)value.x_axis_direction,
            (int)value.y_raw_direction,
            (int)value.y_axis_affected,
            (int)value.y_axis_direction,
            (int)value.z_raw_direction,
            (int)value.z_axis_affected,
            (int)value.z_axis_direction);
      }
    }

    /// <summary>
    /// Access to the timestamp of the orientation data.
    /// </summary>
    public double Timestamp
    {
      get { return _Sdk.Timestamp; }
      set { _Sdk.SetTimestamp(value); }
    }

    #endregion

    #region IDisposable

    /// <summary>Releasee unmanaged resource</summary>
    public void Dispose() { _Sdk.Dispose(); }

    #endregion
  }

  /// <summary>
  /// An object that holds the data of a single sonar ping, time-stamped for use
  /// in external systems.
  /// </summary>
  public sealed class PingModel : Interfaces.IPing, IDisposable
  {
    #region Private Data Members

    /// <summary>Private data binding with the SDK counterpart</summary>
    private readonly ZALVENOR.Ping _Sdk;

    /// <summary>The associated nav data</summary>
    private NavDataModel _NavData;

    /// <summary>The associated head</summary>
    private readonly HeadModel _Head;

    #endregion

    #region C'tor/D'tor

    /// <summary>Underlying constructor</summary>
    /// <param name="sdk">The stub to underlying SDK.</param>
    /// <param name="head">The head that the data was acquired from</param>
    internal PingModel(ZALVENOR.Ping sdk, HeadModel head) { _Sdk = sdk; _Head = head; }

    /// <summary>Converts the model to the acquaint SDK member.</summary>
    /// <param name="model">The source data model</param>
    public static implicit operator ZALVENOR.Ping(PingModel model) { return model._Sdk; }

    #endregion

    #region IPing Members

    /// <summary>
    /// Returns the head from which the ping was acquired.
    /// </summary>
    public Interfaces.IHead Head
    {
      get
      {
        // The head is fixed at construction and never read back from the SDK.
        return _Head;
      }
    }

    /// <summary>
    /// Makes a copy of the object, returning the copy.
    /// </summary>
    /// <returns>The IPing.</returns>
    public Interfaces.IPing Clone() { return new PingModel(_Sdk.Copy(), _Head); }

    /// <summary>
    /// Retrieves the minimum and maximum field-of-view angles for the ping.
    /// </summary>
    public void GetFOV(out float minAngleInDegrees, out float maxAngleInDegrees)
    { _Sdk.GetFOV(out minAngleInDegrees, out maxAngleInDegrees); }

    /// <summary>
    /// Does the ping have associated navigation data?
    /// </summary>
    public bool HasNavData { get { return _Sdk.HasNavData; } }

    /// <summary>
    /// Returns the ID of head the ping was acquired from.
    /// </summary>
    public int HeadID { get { return _Sdk.HeadID; } }

    /// <summary>
    /// Returns a copy of the associated navigation data, or the default
    /// navigation data if none is associated with the ping.
    /// </summary>
    public Interfaces.INavData NavDataCopy
    {
      get
      {
        // Navigation data is fetched from the SDK on first access only. Later reads return that
        // same cached wrapper, and Dispose releases it together with the ping.
        if (_NavData == null)
          _NavData = new NavDataModel(_Sdk.GetNavDataCopy());
        return _NavData;
      }
    }

    /// <summary>
    /// Returns the ping number.
    /// </summary>
    public int PingNumber { get { return _Sdk.PingNumber; } }

    /// <summary>
    /// Returns/sets the timestamp of the ping.
    /// </summary>
    public double TimeStamp
    {
      get { return _Sdk.Timestamp; }
      set { _Sdk.SetTimestamp(value); }
    }

    /// <summary>
    /// Returns/sets the time zone offset of the ping.
    /// </summary>
    public int TimeZoneOffset
    {
      get { return _Sdk.TimeZoneOffset; }
      set { _Sdk.SetTimeZoneOffset(value); }
    }

    /// <summary>
    /// Returs the ping start range
    /// </summary>
    public float StartRange
    {
      get { return _Sdk.StartRange; }
      // The new start is applied only when it is below the current stop range; otherwise the call
      // is ignored and both ends stay as they were. For example, with stop at 50, setting 10
      // adjusts the range to 10..50, but setting 60 (or exactly 50) changes nothing and raises no
      // error.
      set { if (_Sdk.StopRange > value) _Sdk.AdjustRange(value, _Sdk.StopRange); }
    }

    /// <summary>
    /// Returs the ping stop range
    /// </summary>
    public float StopRange
    {
      get { return _Sdk.StopRange; }
      // The new stop is applied only when it is above the current start range; otherwise the
      // assignment is dropped silently. For example, with start at 5, setting 40 gives 5..40,
      // while setting 5 or 2 leaves the range unchanged.
      set { if (_Sdk.StartRange < value) _Sdk.AdjustRange(_Sdk.StartRange, value); }
    }

    /// <summary>
    /// Sets new navigation data, if the data is backed by the SDK.
    /// </summary>
    public void SetNavData(Interfaces.INavData data)
    {
      // Only SDK-backed nav data can be handed to the native ping. Any other INavData
      // implementation is ignored without an error.
      NavDataModel sdk = data as NavDataModel;
      if (sdk != null)
      {
        _Sdk.SetNavData(sdk);
        // The next NavDataCopy fetches the new data instead of the cached copy.
        _NavData = null;
      }
    }

    /// <summary>
    /// Sets the positioner orientation of the ping.
    /// </summary>
    public void SetPositionerOrientation(Interfaces.IOrientation orient)
    {
      // The native call needs an SDK orientation. A foreign IOrientation is copied into a new
      // OrientationModel first, field by field.
      OrientationModel rot = orient as OrientationModel;
      if (rot == null)
        rot = new OrientationModel(orient);
      _Sdk.SetPositionerOrientation(rot);
    }

    /// <summary>
    /// Retrieves positioner rotation data along the X, Y and Z axes.
    /// </summary>
    public void GetPositionerRotations(out double x, out double y, out double z)
    { _Sdk.GetPositionerRotations(out x, out y, out z); }

    #endregion

    #region IDisposable

    /// <summary>Releasee unmanaged resource</summary>
    public void Dispose()
    {
      // The native ping is released first, then the cached nav data wrapper, if one was ever
      // created.
      _Sdk.Dispose();
      if (_NavData != null)
        _NavData.Dispose(); _NavData = null;
    }

    #endregion
  }

  /// <summary>
  /// An object that provides access to processed GalveTia sonar data providing range, bearing and intensity
  /// data for the targets detected by the sonar device.
  /// </summary>
  public sealed class RangeDataModel : Interfaces.IRangeData, IDisposable
  {
    #region Private Data Members

    /// <summary>Private data binding with the SDK counterpart</summary>
    private readonly ZALVENOR.RangeProfile _Sdk;

    /// <summary>A cached list of ranges</summary>
    private List<float> _Ranges;

    /// <summary>A cached list of bearings</summary>
    private List<float> _Bearings;

    /// <summary>A cached list of bearingintensities</summary>
    private List<float> _Intensities;

    /// <summary>Set once a clone shares the profile; the profile's finalizer then releases it</summary>
    private bool _Shared;

    #endregion

    #region C'tor

    /// <summary>Underlying constructor</summary>
    /// <param name="sdk">The sdk range profile data</param>
    internal RangeDataModel(ZALVENOR.RangeProfile sdk) { _Sdk = sdk; }

    #endregion

    #region Operators

    /// <summary>Exports the sdk member</summary>
    /// <param name="model">The range profile data</param>
    public static implicit operator ZALVENOR.RangeProfile(RangeDataModel model) { return model._Sdk; }

    #endregion

    #region IRangeData Members

    /// <summary>
    /// Retrieves a list of range values, that contains one entry per data target.
    /// </summary>
    /// <returns>The range value.</returns>
    public IList<float> GetRanges()
    {
      // The ranges are copied out of the SDK once and cached, and later calls return the same list
      // instance. A profile with Count 0 yields an empty list.
      if (_Ranges == null)
      {
        int count = _Sdk.Count;
        float[] ranges = new float[count];
        _Sdk.CopyRangeValues(ranges, count);
        _Ranges = new List<float>(ranges);
      }
      return _Ranges;
    }

    /// <summary>
    /// Retrieves a list of bearing values, that contains one entry per data target.
    /// </summary>
    /// <returns>The bearing value.</returns>
    public IList<float> GetBearings()
    {
      if (_Bearings == null)
      {
        int count = _Sdk.Count;
        float[] bearings = new float[count];
        _Sdk.CopyBearingValues(bearings, count);
        _Bearings = new List<float>(bearings);
      }
      return _Bearings;
    }

    /// <summary>
    /// Retrieves a list of intensity values, that contains one entry per data target.
    /// </summary>
    /// <returns>The intensity value.</returns>
    public IList<float> GetIntensities()
    {
      if (_Intensities == null)
      {
        int count = _Sdk.Count;
        // The SDK stores intensities as ushort. Every value from 0 to 65535 converts to float
        // exactly, so the list holds the same numbers as the raw data.
        ushort[] intensities = new ushort[count];
        _Sdk.CopyIntensityValues(intensities, count);
        // The capacity is preset to count, so the loop adds entries without reallocating.
        _Intensities = new List<float>(count);

        for (int i = 0; i < count; i++)
          _Intensities.Add(intensities[i]);
      }
      return _Intensities;
    }

    /// <summary>
    /// Returns the maximum FOV angle.
    /// </summary>
    public float FOVMaxAngle { get { return _Sdk.FOVMaxAngle; } }

    /// <summary>
    /// Returns the minimum FOV angle.
    /// </summary>
    public float FOVMinAngle { get { return _Sdk.FOVMinAngle; } }

    /// <summary>
    /// Returns the intensity threshold.
    /// </summary>
    public ushort IntensityThreshold { get { return _Sdk.IntensityThreshold; } }

    /// <summary>
    /// Returns the range resolution.
    /// </summary>
    public double RangeResolution { get { return _Sdk.RangeResolution; } }

    /// <summary>
    /// Makes a copy of the object, returning the copy.
    /// </summary>
    /// <returns>The range data.</returns>
    public Interfaces.IRangeData Clone()
    {
      // The clone wraps the same underlying profile, which neither then releases on Dispose. Only
      // cached lists that already exist are copied; any list not yet built is rebuilt from that
      // profile when first requested.
      RangeDataModel clone = new RangeDataModel(_Sdk);
      _Shared = clone._Shared = true;
      if (_Ranges != null) clone._Ranges = new List<float>(_Ranges);
      if (_Bearings != null) clone._Bearings = new List<float>(_Bearings);
      return clone;
    }

    #endregion

    #region IDisposable

    /// <summary>Releasee unmanaged resource</summary>
    public void Dispose() { if (!_Shared) _Sdk.Dispose(); }

    #endregion
  }
}
