namespace GalveTia.FENBETO
{
    /// <summary>
    /// Indicates the rotation direction of the Pan or Tilt device.
    /// Invalid indicates the rotation direction is not defined.
    /// Clockwise indicates a clockwise rotation (pan from left to 
    /// right, or tilt down to up).
    /// CounterClockwise indicates a counter-clockwise rotation (pan
    /// from right to left, or tilt up to down).
    /// </summary>
    public enum PanTiltDirection
    {
        Invalid = -100,
        /// <summary>
        /// Clockwise and CounterClockwise are +1 and -1, so they can serve as a sign. Invalid is
        /// -100, outside that pair.
        /// </summary>
        Clockwise = 1,
        CounterClockwise = -1
    }

    /// <summary>
    /// Indicates the state of the Pan or Tilt device.
    /// 
    /// Invalid indicates the Pan or Tilt device is unable to determine its
    /// current state.
    /// 
    /// Connected indicates that the Pan or Tilt device is connected but has
    /// not yet begun rotating.
    /// 
    /// Disconnected indicates that the Pan or Tilt device is disconnected
    /// and no longer rotating.
    /// 
    /// Moving indicates that the Pan or Tilt device is currently rotating.
    /// 
    /// Stopped indicates that the Pan or Tilt device is connected but is
    /// not rotating. This could mean it has either been stopped intentionally
    /// or it might have reached the end of its rotation limit switches.
    /// 
    /// ErrorState indicates that the Pan or Tilt device has entered a
    /// state where it can no longer perform any operations. It is unlikely
    /// that any software issue could cause a Pan or Tilt device to go into
    /// an ErrorState, so any software implementations should return to this
    /// state only if a fatal error is detected.
    /// 
    /// SlippedOrStalled indicates that the Pan or Tilt has reached one of its
    /// absolute rotational limits, as measured from its Calibration point.
    /// </summary>
    public enum PanTiltState
    {
        /// <summary>
        /// Invalid is 0, the default value of an unset PanTiltState.
        /// </summary>
        Invalid = 0,
        Connected = 1,
        Disconnected = 2,
        Moving = 3,
        /// <summary>
        /// Moving is the only state that means the device is rotating.
        /// </summary>
        Stopped = 4,
        /// <summary>
        /// Implementations should report this only after a fatal error.
        /// </summary>
        ErrorState = 5,
        /// <summary>
        /// Differs from Stopped: it marks an absolute limit measured from calibration, not a limit
        /// switch or an intentional stop.
        /// </summary>
        SlippedOrStalled = 6
    }
}
