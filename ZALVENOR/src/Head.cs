/*
 * Wraps a native sonar head handle from the zalvenor4 library in a disposable managed object. Most
 * members follow one pattern: refuse to run once the object is disposed, call the matching native
 * function with the stored HandleRef, keep the object alive until that call returns, and turn any
 * status other than ErrorCode.Success into an SdkException that carries the code. Pings and
 * orientations that come back as raw pointers are wrapped in Ping and Orientation objects, and
 * each ping gets this head as its owner. The native head is destroyed once, by Dispose or by the
 * finalizer, and members that reach the native library then throw ObjectDisposedException.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALVENOR
{
    ///<summary>
    ///A class to represent a Head
    ///</summary>
    public class Head : IDisposable
    {

        #region DLL Declarations and Wrappers
        //This region contains the C function declarations and C# wrappers
        //In general, we will not be exposing these functions publically, but be
        //using them to implement our class.

        private static class NativeMethods {
            /// <summary>
            /// Every import uses the Cdecl calling convention and takes the head as a HandleRef,
            /// which keeps the managed wrapper reachable while the call runs. Apart from this one
            /// and BVTHead_GetPoleLandmarkBearing, each import returns an Int32 status that the
            /// wrappers compare with ErrorCode.Success. This destroy call is made only from
            /// Dispose(bool), after the disposed flag has been set.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr BVTHead_Destroy(HandleRef obj);

            /// <summary>
            /// The id is written through the out pointer, and the wrapper returns it only when the
            /// status is Success.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetHeadID(HandleRef obj, out Int32 headId);

            /// <summary>
            /// [Out] makes the marshaler copy the bytes the native side wrote back into the managed
            /// array. buffer_size tells the native side how many bytes it may fill.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetHeadName(HandleRef obj, [Out] byte[] buffer, Int32 buffer_size);

            /// <summary>
            /// The name arrives as a byte array already encoded by InteropHelpers.StringToUtf8Ptr.
            /// With no [Out] attribute it is passed in only, and nothing is copied back.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetHeadName(HandleRef obj, byte[] name);

            /// <summary>
            /// Sets both ends of the range in one call. SetStartRange and SetStopRange below each
            /// change a single end.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetRange(HandleRef obj, float start, float stop);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetStartRange(HandleRef obj, out float start);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetStopRange(HandleRef obj, out float stop);
            /// <summary>
            /// These two report the limits of the head's range. The wrappers return them as they
            /// are and never check SetRange arguments against them.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetMinimumRange(HandleRef obj, out float range);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetMaximumRange(HandleRef obj, out float range);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetStartRange(HandleRef obj, float start);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetStopRange(HandleRef obj, float stop);
            /// <summary>
            /// The threshold is an Int32 value. Turning it on or off is a separate call,
            /// BVTHead_EnableClippingThreshold.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetClippingThreshold(HandleRef obj, Int32 threshold);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetClippingThreshold(HandleRef obj, out Int32 threshold);
            /// <summary>
            /// Booleans cross this boundary as Int32. The managed setters for clipping, power
            /// management and alternate ping mode always send 1 for true and 0 for false.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_EnableClippingThreshold(HandleRef obj, Int32 enable);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetFluidType(HandleRef obj, out Int32 fluidType);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetFluidType(HandleRef obj, Int32 fluid);
            /// <summary>
            /// Sound speed travels as a whole number in both directions, so the managed API offers
            /// no fractional speeds.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetSoundSpeed(HandleRef obj, out Int32 speed);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetSoundSpeed(HandleRef obj, Int32 speed);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetGainAdjustment(HandleRef obj, out float gain);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetGainAdjustment(HandleRef obj, float gain);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetTVGSlope(HandleRef obj, out float slope);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetTVGSlope(HandleRef obj, float tvg);
            /// <summary>
            /// Reads back as Int32. The managed getter maps it to bool with a greater-than-zero
            /// test.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetDynamicPowerManagement(HandleRef obj, out Int32 is_enabled);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetDynamicPowerManagement(HandleRef obj, Int32 enable);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SupportsAlternatePingMode(HandleRef obj, out Int32 is_supported);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetAlternatePingModeEnabled(HandleRef obj, Int32 enabled);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetAlternatePingModeEnabled(HandleRef obj, out Int32 enabled);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetCenterFreq(HandleRef obj, out Int32 frequency);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetPingCount(HandleRef obj, out Int32 count);
            /// <summary>
            /// The ref IntPtr lets the native side write the address of the ping it creates into a
            /// variable the caller owns. The wrapper starts that variable at zero and wraps it only
            /// after a Success status.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetPing(HandleRef obj, Int32 ping_num, ref IntPtr ping);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetPingMetadataOnly(HandleRef obj, Int32 ping_num, ref IntPtr ping);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetPingMulticast(HandleRef obj, Int32 ping_num, ref IntPtr ping);
            /// <summary>
            /// Unlike the three ping readers above, this one takes no ping number. It only hands
            /// back a pointer through the ref argument.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_ListenForPingMulticast(HandleRef obj, ref IntPtr ping);
            /// <summary>
            /// Takes a second HandleRef belonging to a Ping wrapper, so both managed objects stay
            /// reachable for the length of the call.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_PutPing(HandleRef obj, HandleRef source_ping);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetPingInterval(HandleRef obj, Int32 milliseconds);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetPingInterval(HandleRef obj, out Int32 milliseconds);
            /// <summary>
            /// The imaging calls from here down to the calibration pair are wrapped by members
            /// marked Obsolete.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetImageRes(HandleRef obj, Int32 res);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetRangeResolution(HandleRef obj, float resolution_in_meters);
            /// <summary>
            /// Parameter order here is height, then width.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetImageReqSize(HandleRef obj, Int32 height, Int32 width);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetXYImageSizeRequested(HandleRef obj, out Int32 height, out Int32 width);
            /// <summary>
            /// Parameter order here is width, then height, the reverse of BVTHead_SetImageReqSize
            /// above. The wrappers keep each order as declared.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetXYImageSize(HandleRef obj, Int32 width, Int32 height);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetRThetaImageWidth(HandleRef obj, Int32 width);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetImageType(HandleRef obj, Int32 type);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetImageFilterFlags(HandleRef obj, out Int32 flags);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetImageFilterFlags(HandleRef obj, Int32 flags);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetImageProcessingMethod(HandleRef obj, out Int32 method);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetImageCalibrationA(HandleRef obj, out Int32 cal_value_a);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetImageCalibrationA(HandleRef obj, Int32 cal_value_a);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetImageCalibrationB(HandleRef obj, out Int32 cal_value_b);
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetImageCalibrationB(HandleRef obj, Int32 cal_value_b);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetTxEnable(HandleRef obj, Int32 enableTx);

            /// <summary>
            /// The orientation travels as its wrapper's HandleRef, read from Orientation.Handle.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetMountingOrientation(HandleRef obj, HandleRef orient);

            /// <summary>
            /// The native side writes a new orientation pointer into the ref argument. The wrapper
            /// builds an Orientation from that pointer alone.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetMountingOrientationCopy(HandleRef obj, ref IntPtr orient);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetAuxMountingOrientation(HandleRef obj, HandleRef orient);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetAuxMountingOrientationCopy(HandleRef obj, ref IntPtr orient);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetTransducerCount(HandleRef obj, out Int32 count);

            /// <summary>
            /// transducer_index is forwarded as given. Its valid range is decided on the native
            /// side, and callers can read TransducerCount.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetTransducerOrientationCopy(HandleRef obj, Int32 transducer_index, ref IntPtr orient);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetMountType(HandleRef obj, Int32 type);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetMountType(HandleRef obj, out Int32 type);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetMountSide(HandleRef obj, Int32 side);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetMountSide(HandleRef obj, out Int32 side);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetMRUTimeOffset(HandleRef obj, Int32 milliseconds);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetMRUTimeOffset(HandleRef obj, out Int32 milliseconds);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetPoleGPSBearing(HandleRef obj, float bearing, float distance);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetPoleGPSBearing(HandleRef obj, out float bearing, out float distance);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetPoleLandmarkBearing(HandleRef obj, float bearing);

            /// <summary>
            /// Returns the bearing itself rather than a status code. It is the only getter declared
            /// this way.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern float BVTHead_GetPoleLandmarkBearing(HandleRef obj);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetHeadingOffset(HandleRef obj, float offset);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetHeadingOffset(HandleRef obj, out float offset);

            /// <summary>
            /// Manufacturer and model are passed as two separate byte arrays encoded before the
            /// call, with the elbow offset as a plain float.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetPanTiltAttributes(HandleRef obj, byte[] manufacturer, byte[] model, float elbowOffset);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetPanTiltManufacturer(HandleRef obj, [Out] byte[] manufacturer, Int32 buffer_length);

            /// <summary>
            /// The length is reported on its own. The matching string getter does not call this
            /// first.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetPanTiltManufacturerLength(HandleRef obj, out Int32 buffer_length);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetPanTiltModel(HandleRef obj, [Out] byte[] model, Int32 buffer_length);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetPanTiltModelLength(HandleRef obj, out Int32 buffer_length);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetPanTiltElbowOffset(HandleRef obj, out float offset);

            /// <summary>
            /// All five values come back through out pointers in one call. verticalInverted is an
            /// Int32, not a bool.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_GetPanTiltMountOffsets(HandleRef obj, out float tiltElbowVerticalOffset, out float tiltElbowHorizontalOffset, out float panRotationOffset, out float tiltRotationOffset, out Int32 verticalInverted);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 BVTHead_SetPanTiltMountOffsets(HandleRef obj, float tiltElbowVerticalOffset, float tiltElbowHorizontalOffset, float panRotationOffset, float tiltRotationOffset, Int32 verticalInverted);
        }

        #endregion

        #region Instance Variables

        /// <summary>
        /// Pairs this wrapper with the native head pointer. A constructor sets it once, and it is
        /// passed to every native call. HandleRef keeps this object reachable while a call that
        /// uses it runs.
        /// </summary>
        private readonly HandleRef _handle;
        /// <summary>
        /// Set on the first Dispose, before the native destroy, so a second Dispose or the
        /// finalizer returns early. The public members check it before they touch the handle.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// Holds the owning Sonar when the two-argument constructor is used and stays null
        /// otherwise. It is read only by the Sonar property, and disposal never touches it.
        /// </summary>
        private readonly Sonar _parent = null;

        #endregion

        #region Construction and Disposal

        //Responsible for disposing this class
        protected virtual void Dispose(bool disposing)
        {
            // The disposing argument does not change the work done. The explicit path and the
            // finalizer path both go on to release the native head.
            if(_disposed)
            {
                return;
            }

            // The flag is set before the native call, so even if the destroy throws, no later call
            // tries to destroy the same pointer again.
            _disposed = true;
            NativeMethods.BVTHead_Destroy(_handle);
        }

        //Responsible for ensuring dispose is called
        ~Head()
        {
            // Runs only when Dispose was never called, because Dispose suppresses finalization.
            // The native head is then released on the finalizer thread.
            Dispose(false);
        }

        //Explicit call to dispose...i.e. calling scope knows that class should be destroyed
        public void Dispose()
        {
            Dispose(true);
            // Suppression comes after the destroy, so the finalizer is skipped for a head that has
            // already been released.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The wrapper takes charge of the pointer: disposing it calls BVTHead_Destroy on p. The
        /// parent is only recorded.
        /// </summary>
        internal Head(Sonar parent, IntPtr p) 
        {
            _handle = new HandleRef(this, p);
            _parent = parent;
        }

        /// <summary>
        /// Builds a head with no parent, so the Sonar property returns null for it.
        /// </summary>
        internal Head(IntPtr p)
        {
            _handle = new HandleRef(this, p);
        }

        #endregion

        #region Public Interface

        public Int32 HeadID
        {
            get { 
                // Every native-backed member repeats this check, so a disposed wrapper never
                // passes a destroyed pointer to the library. The object name given to the
                // exception is "BVTHead".
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 headID;
				Int32 result;

                result = NativeMethods.BVTHead_GetHeadID(_handle, out headID);
                // Keeps this object reachable until the native call has returned, so the finalizer
                // cannot run Dispose and destroy the head while the call is still using it.
                GC.KeepAlive(this);

                // The out value is returned only on Success. Any other code becomes an
                // SdkException built from that code, and the out value is dropped.
                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return headID;
                }
            }
        }

        public string HeadName
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

                
                // The array has 256 bytes, but the native side is told 255, and new arrays start
                // zeroed. If the call stays within its given size, the last byte stays zero and
                // the text always has a terminator. For example, a 10-byte name fills bytes 0 to
                // 9, and bytes 10 to 255 stay zero.
                byte[] buffer = new byte[256];
                // The ushort constant widens to Int32 without loss when passed as buffer_size.
                const ushort size = 255;
                Int32 result;

                result = NativeMethods.BVTHead_GetHeadName(_handle, buffer, size);
                GC.KeepAlive(this);

                if (result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                }
                else
                {
                    // The raw UTF-8 bytes, terminator included, are handed to
                    // InteropHelpers.Utf8ToString to build the managed string.
                    return InteropHelpers.Utf8ToString(buffer);
                }
            }
        }

        public void SetHeadName(string name)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // The managed string is encoded by InteropHelpers.StringToUtf8Ptr before the call, so
            // the native side receives bytes rather than a .NET string.
            Int32 result = NativeMethods.BVTHead_SetHeadName(_handle, InteropHelpers.StringToUtf8Ptr(name));
            GC.KeepAlive(this);

            if(result != (int)ErrorCode.Success)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Both ends are sent as given, with no check here against MinimumRange, MaximumRange or
        /// each other. A rejection from the native side comes back as a non-success status and is
        /// raised as an SdkException.
        /// </summary>
        public void SetRange(float start, float stop)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            Int32 result = NativeMethods.BVTHead_SetRange(_handle, start, stop);
            GC.KeepAlive(this);

            if(result != (int)ErrorCode.Success)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Reads back the current start of the range as a float.
        /// </summary>
        public float StartRange
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				float range;
				Int32 result;

                result = NativeMethods.BVTHead_GetStartRange(_handle, out range);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return range;
                }
            }
        }

        /// <summary>
        /// Reads back the current stop of the range, the other end from StartRange.
        /// </summary>
        public float StopRange
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				float range;
				Int32 result;

                result = NativeMethods.BVTHead_GetStopRange(_handle, out range);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return range;
                }
            }
        }

        /// <summary>
        /// The lower limit for range values, passed through unchanged.
        /// </summary>
        public float MinimumRange
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				float range;
				Int32 result;

                result = NativeMethods.BVTHead_GetMinimumRange(_handle, out range);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return range;
                }
            }
        }

        /// <summary>
        /// The upper limit for range values, paired with MinimumRange.
        /// </summary>
        public float MaximumRange
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				float range;
				Int32 result;

                result = NativeMethods.BVTHead_GetMaximumRange(_handle, out range);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return range;
                }
            }
        }

        /// <summary>
        /// Sets one end of the range at a time. SetRange does both in one native call.
        /// </summary>
        public void SetStartRange(float start)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            Int32 result = NativeMethods.BVTHead_SetStartRange(_handle, start);
            GC.KeepAlive(this);

            if(result != (int)ErrorCode.Success)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// The stop-end counterpart of SetStartRange.
        /// </summary>
        public void SetStopRange(float stop)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            Int32 result = NativeMethods.BVTHead_SetStopRange(_handle, stop);
            GC.KeepAlive(this);

            if(result != (int)ErrorCode.Success)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Marked Obsolete, so callers get a compiler warning, but the value is still forwarded to
        /// the native head.
        /// </summary>
        [Obsolete("This method is obsolete.")]
        public void SetClippingThreshold(Int32 threshold)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            Int32 result = NativeMethods.BVTHead_SetClippingThreshold(_handle, threshold);
            GC.KeepAlive(this);

            if(result != (int)ErrorCode.Success)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Unlike its setter, this getter is not marked Obsolete.
        /// </summary>
        public Int32 ClippingThreshold
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 threshold;
				Int32 result;

                result = NativeMethods.BVTHead_GetClippingThreshold(_handle, out threshold);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return threshold;
                }
            }
        }

        public void EnableClippingThreshold(bool enable)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // true becomes 1 and false becomes 0.
            Int32 result = NativeMethods.BVTHead_EnableClippingThreshold(_handle, enable ? 1 : 0);
            GC.KeepAlive(this);

            if(result != (int)ErrorCode.Success)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Returned as the raw Int32 code, whereas SetFluidType takes a FluidType enum. A caller
        /// who wants the enum must cast the result.
        /// </summary>
        public Int32 FluidType
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 fluidType;
				Int32 result;

                result = NativeMethods.BVTHead_GetFluidType(_handle, out fluidType);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return fluidType;
                }
            }
        }

        public void SetFluidType(FluidType fluid)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // The enum is cast to its underlying int, so any FluidType value, named or not, is
            // sent unchanged.
            Int32 result = NativeMethods.BVTHead_SetFluidType(_handle, (int)fluid);
            GC.KeepAlive(this);

            if(result != (int)ErrorCode.Success)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Sound speed as an Int32.
        /// </summary>
        public Int32 SoundSpeed
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 soundSpeed;
				Int32 result;

                result = NativeMethods.BVTHead_GetSoundSpeed(_handle, out soundSpeed);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return soundSpeed;
                }
            }
        }

        /// <summary>
        /// The speed is forwarded with no range check here. Limits, if any, show up as an
        /// SdkException.
        /// </summary>
        public void SetSoundSpeed(Int32 speed)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            Int32 result = NativeMethods.BVTHead_SetSoundSpeed(_handle, speed);
            GC.KeepAlive(this);

            if(result != (int)ErrorCode.Success)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Gain adjustment as a float, read straight from the native head.
        /// </summary>
        public float GainAdjustment
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				float gain;
				Int32 result;

                result = NativeMethods.BVTHead_GetGainAdjustment(_handle, out gain);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return gain;
                }
            }
        }

        /// <summary>
        /// Forwarded unchanged. GainAdjustment reads the stored value back.
        /// </summary>
        public void SetGainAdjustment(float gain)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            Int32 result = NativeMethods.BVTHead_SetGainAdjustment(_handle, gain);
            GC.KeepAlive(this);

            if(result != (int)ErrorCode.Success)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// TVG slope as a float.
        /// </summary>
        public float TVGSlope
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				float tvg;
				Int32 result;

                result = NativeMethods.BVTHead_GetTVGSlope(_handle, out tvg);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return tvg;
                }
            }
        }

        /// <summary>
        /// Forwarded unchanged. TVGSlope reads the stored value back.
        /// </summary>
        public void SetTVGSlope(float tvg)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            Int32 result = NativeMethods.BVTHead_SetTVGSlope(_handle, tvg);
            GC.KeepAlive(this);

            if(result != (int)ErrorCode.Success)
            {
                throw new SdkException(result);
            }
        }

        public bool DynamicPowerManagement
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 isEnabled;
				Int32 result;

                result = NativeMethods.BVTHead_GetDynamicPowerManagement(_handle, out isEnabled);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    // A greater-than-zero test maps 1 to true and 0 to false. A negative value
                    // would also read as false.
                    return (isEnabled > 0);
                }
            }
        }

        public void SetDynamicPowerManagement(bool enable)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // true becomes 1 and false becomes 0.
            Int32 result = NativeMethods.BVTHead_SetDynamicPowerManagement(_handle, enable ? 1 : 0);
            GC.KeepAlive(this);

            if(result != (int)ErrorCode.Success)
            {
                throw new SdkException(result);
            }
        }

        public bool SupportsAlternatePingMode
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 isSupported;
				Int32 result;

                result = NativeMethods.BVTHead_SupportsAlternatePingMode(_handle, out isSupported);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    // A value of 1 gives true and 0 gives false. Callers can check this before
                    // calling SetAlternatePingModeEnabled.
                    return (isSupported > 0);
                }
            }
        }

        public void SetAlternatePingModeEnabled(bool enabled)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // The request is sent whatever SupportsAlternatePingMode reports. A refusal from the
            // native side comes back as an SdkException.
            Int32 result = NativeMethods.BVTHead_SetAlternatePingModeEnabled(_handle, enabled ? 1 : 0);
            GC.KeepAlive(this);

            if(result != (int)ErrorCode.Success)
            {
                throw new SdkException(result);
            }
        }

        public bool AlternatePingModeEnabled
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 enabled;
				Int32 result;

                result = NativeMethods.BVTHead_GetAlternatePingModeEnabled(_handle, out enabled);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    // Same greater-than-zero mapping as DynamicPowerManagement.
                    return (enabled > 0);
                }
            }
        }

        /// <summary>
        /// Center frequency as an Int32 from the native head.
        /// </summary>
        public Int32 CenterFreq
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 frequency;
				Int32 result;

                result = NativeMethods.BVTHead_GetCenterFreq(_handle, out frequency);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return frequency;
                }
            }
        }

        /// <summary>
        /// The number of pings the native head reports. GetPing and GetPingMetadataOnly take a ping
        /// number whose valid range is decided on the native side.
        /// </summary>
        public Int32 PingCount
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 count;
				Int32 result;

                result = NativeMethods.BVTHead_GetPingCount(_handle, out count);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return count;
                }
            }
        }

        public Ping GetPing(Int32 ping_num)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // Starts at zero. It holds a usable pointer only after the native call reports
            // Success.
            IntPtr ppPing = new IntPtr();
            Int32 ret = NativeMethods.BVTHead_GetPing(_handle, ping_num, ref ppPing);
            GC.KeepAlive(this);

            // Throwing before the wrap means no Ping is ever built around a pointer the native
            // side did not fill.
            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
            
            // The Ping gets this head along with the new pointer.
            return new Ping(this, ppPing);
            
        }

        /// <summary>
        /// Same flow as GetPing, but it goes through the native metadata-only reader.
        /// </summary>
        public Ping GetPingMetadataOnly(Int32 ping_num)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            IntPtr ppPing = new IntPtr();
            Int32 ret = NativeMethods.BVTHead_GetPingMetadataOnly(_handle, ping_num, ref ppPing);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
            
            return new Ping(this, ppPing);
        }

        /// <summary>
        /// Same flow as GetPing, through the native multicast reader.
        /// </summary>
        public Ping GetPingMulticast(Int32 ping_num)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            IntPtr ppPing = new IntPtr();
            Int32 ret = NativeMethods.BVTHead_GetPingMulticast(_handle, ping_num, ref ppPing);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
            
            return new Ping(this,ppPing);
        }

        /// <summary>
        /// Takes no ping number. The pointer filled by the native call is wrapped exactly as in
        /// GetPing.
        /// </summary>
        public Ping ListenForPingMulticast()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            IntPtr ppPing = new IntPtr();
            Int32 ret = NativeMethods.BVTHead_ListenForPingMulticast(_handle, ref ppPing);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
            
            return new Ping(this,ppPing);
        }

        public void PutPing(Ping source_ping)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // source_ping.Handle is read before the call, so a null source_ping raises
            // NullReferenceException here and never reaches the native side.
            Int32 ret = NativeMethods.BVTHead_PutPing(_handle, source_ping.Handle);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        /// The interval is given in milliseconds as an Int32 and forwarded unchanged.
        /// </summary>
        public void SetPingInterval(Int32 milliseconds)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            Int32 ret = NativeMethods.BVTHead_SetPingInterval(_handle, milliseconds);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        /// Reads back the interval in milliseconds.
        /// </summary>
        public Int32 PingInterval
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 milliseconds;
				Int32 result;

                result = NativeMethods.BVTHead_GetPingInterval(_handle, out milliseconds);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return milliseconds;
                }
            }
        }

        //Imaging (This API is obsolete)

        [Obsolete("This method is obsolete.")]
        public void SetImageRes(ImageRes res)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // The ImageRes enum is cast to int for the native call.
            Int32 ret = NativeMethods.BVTHead_SetImageRes(_handle, (int)res);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        [Obsolete("This method is obsolete.")]
        public void SetRangeResolution(float resolution_in_meters)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // The resolution in meters is forwarded as a float.
            Int32 ret = NativeMethods.BVTHead_SetRangeResolution(_handle, resolution_in_meters);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        [Obsolete("This method is obsolete.")]
        public void SetImageReqSize(Int32 height, Int32 width)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // Argument order is height then width, the reverse of SetXYImageSize. For example,
            // SetImageReqSize(480, 640) sends height 480 and width 640.
            Int32 ret = NativeMethods.BVTHead_SetImageReqSize(_handle, height, width);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        [Obsolete("This method is obsolete.")]
        public void GetXYImageSizeRequested(out Int32 height, out Int32 width)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // The native call writes both out parameters directly in the order height, width.
            Int32 ret = NativeMethods.BVTHead_GetXYImageSizeRequested(_handle, out height, out width);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        [Obsolete("This method is obsolete.")]
        public void SetXYImageSize(Int32 width, Int32 height)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // Argument order is width then height. SetXYImageSize(640, 480) sends width 640 and
            // height 480.
            Int32 ret = NativeMethods.BVTHead_SetXYImageSize(_handle, width, height);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        [Obsolete("This method is obsolete.")]
        public void SetRThetaImageWidth(Int32 width)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // Only the width is set here.
            Int32 ret = NativeMethods.BVTHead_SetRThetaImageWidth(_handle, width);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        [Obsolete("This method is obsolete.")]
        public void SetImageType(ImageType type)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // The ImageType enum is cast to int for the native call.
            Int32 ret = NativeMethods.BVTHead_SetImageType(_handle, (int)type);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        [Obsolete("This property is obsolete.")]
        public ImageFilterFlags ImageFilterFlags
        {
            get 
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

                Int32 flags;
                Int32 ret = NativeMethods.BVTHead_GetImageFilterFlags(_handle, out flags);
                GC.KeepAlive(this);

                if(ret != (int)ErrorCode.Success)
                {
                    throw new SdkException(ret);
                }

                // The raw Int32 is cast with no range check, so bits that match no named member
                // still come through in the returned value.
                return (ImageFilterFlags)flags; 
            }
        }

        [Obsolete("This method is obsolete.")]
        public void SetImageFilterFlags(ImageFilterFlags flags)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // The enum's underlying value, with every bit set, is sent as one Int32.
            Int32 ret = NativeMethods.BVTHead_SetImageFilterFlags(_handle, (int)flags);
            GC.KeepAlive(this);

            if (ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }

        }

        [Obsolete("This property is obsolete.")]
        public ImageProcessingMethod ImageProcessingMethod
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 method;
				Int32 result;

                result = NativeMethods.BVTHead_GetImageProcessingMethod(_handle, out method);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    // Read-only here. The raw code is cast to ImageProcessingMethod with no
                    // validation.
                    return (ImageProcessingMethod)method;
                }
            }
        }

        [Obsolete("This property is obsolete.")]
        public Int32 ImageCalibrationA
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 cal_value_a;
				Int32 result;

                // Calibration value A as an Int32.
                result = NativeMethods.BVTHead_GetImageCalibrationA(_handle, out cal_value_a);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return cal_value_a;
                }
            }
        }

        [Obsolete("This method is obsolete.")]
        public void SetImageCalibrationA(Int32 cal_value_a)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // Forwarded unchanged. ImageCalibrationA reads the stored value back.
            Int32 ret = NativeMethods.BVTHead_SetImageCalibrationA(_handle, cal_value_a);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        [Obsolete("This property is obsolete.")]
        public Int32 ImageCalibrationB
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 cal_value_b;
				Int32 result;

                // Calibration value B as an Int32.
                result = NativeMethods.BVTHead_GetImageCalibrationB(_handle, out cal_value_b);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return cal_value_b;
                }
            }
        }

        [Obsolete("This method is obsolete.")]
        public void SetImageCalibrationB(Int32 cal_value_b)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // Forwarded unchanged. ImageCalibrationB reads the stored value back.
            Int32 ret = NativeMethods.BVTHead_SetImageCalibrationB(_handle, cal_value_b);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        public void SetTxEnable(Int32 enableTx)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // Takes an Int32 rather than a bool and passes it through as given. Unlike the boolean
            // setters, values other than 0 and 1 reach the native side unchanged.
            Int32 ret = NativeMethods.BVTHead_SetTxEnable(_handle, enableTx);
            GC.KeepAlive(this);

            if (ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        //Orientation and Mounting properties
        public void SetMountingOrientation(Orientation orient)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // orient.Handle is read before the call, so a null orientation raises
            // NullReferenceException here.
            Int32 ret = NativeMethods.BVTHead_SetMountingOrientation(_handle, orient.Handle);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        public Orientation GetMountingOrientationCopy()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // Starts at zero and is filled by the native call.
            IntPtr ppOrientation = new IntPtr();
            Int32 ret = NativeMethods.BVTHead_GetMountingOrientationCopy(_handle, ref ppOrientation);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }

            // The Orientation is built from the pointer alone. Nothing links it back to this head
            // in managed code.
            return new Orientation(ppOrientation);
        }

        public void SetAuxMountingOrientation(Orientation orient)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // Same flow as SetMountingOrientation, for the auxiliary orientation. A null orient
            // also fails here.
            Int32 ret = NativeMethods.BVTHead_SetAuxMountingOrientation(_handle, orient.Handle);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        public Orientation GetAuxMountingOrientationCopy()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            IntPtr ppOrientation = new IntPtr();
            Int32 ret = NativeMethods.BVTHead_GetAuxMountingOrientationCopy(_handle, ref ppOrientation);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }

            // Built from the pointer alone, like the main mounting orientation.
            return new Orientation(ppOrientation);
        }

        /// <summary>
        /// The number of transducers the native head reports. It gives callers the count they need
        /// when choosing an index for GetTransducerOrientationCopy.
        /// </summary>
        public Int32 TransducerCount
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }
				
				Int32 count;
				Int32 result;

                result = NativeMethods.BVTHead_GetTransducerCount(_handle, out count);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return count;
                }
            }
        }

        public Orientation GetTransducerOrientationCopy(Int32 transducer_index)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            IntPtr ppOrientation = new IntPtr();
            // The index is forwarded unchecked. An index the native side rejects comes back as an
            // SdkException.
            Int32 ret = NativeMethods.BVTHead_GetTransducerOrientationCopy(_handle, transducer_index, ref ppOrientation);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }

            return new Orientation(ppOrientation);
        }

        public void SetMountType(MountType type)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // The MountType enum is cast to int for the native call.
            Int32 ret = NativeMethods.BVTHead_SetMountType(_handle, (int)type);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        public MountType MountType
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 type;
				Int32 result;

                result = NativeMethods.BVTHead_GetMountType(_handle, out type);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    // The raw code is cast to MountType with no range check.
                    return (MountType)type;
                }
            }
        }

        public void SetMountSide(MountSide side)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // The MountSide enum is cast to int for the native call.
            Int32 ret = NativeMethods.BVTHead_SetMountSide(_handle, (int)side);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        public MountSide MountSide
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 side;
				Int32 result;

                result = NativeMethods.BVTHead_GetMountSide(_handle, out side);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    // The raw code is cast to MountSide with no range check.
                    return (MountSide)side;
                }
            }
        }

        public void SetMRUTimeOffset(Int32 milliseconds)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // The offset is given in milliseconds as an Int32 and forwarded unchanged.
            Int32 ret = NativeMethods.BVTHead_SetMRUTimeOffset(_handle, milliseconds);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        public Int32 MRUTimeOffset
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 milliseconds;
				Int32 result;

                result = NativeMethods.BVTHead_GetMRUTimeOffset(_handle, out milliseconds);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    // Reads back the offset in milliseconds.
                    return milliseconds;
                }
            }
        }

        public void SetPoleGPSBearing(float bearing, float distance)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // Bearing and distance are sent together in one call.
            Int32 ret = NativeMethods.BVTHead_SetPoleGPSBearing(_handle, bearing, distance);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        public void GetPoleGPSBearing(out float bearing, out float distance)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // Both out values are filled by a single native call and are meaningful only if it
            // reports Success.
            Int32 ret = NativeMethods.BVTHead_GetPoleGPSBearing(_handle, out bearing, out distance);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        public void SetPoleLandmarkBearing(float bearing)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // The bearing is forwarded as a float.
            Int32 ret = NativeMethods.BVTHead_SetPoleLandmarkBearing(_handle, bearing);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        public float PoleLandmarkBearing
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

                // The native function returns the bearing itself rather than a status. This getter
                // therefore has no SdkException path and returns the value as reported.
                return NativeMethods.BVTHead_GetPoleLandmarkBearing(_handle);
            }
        }

        public void SetHeadingOffset(float offset)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // The offset is forwarded as a float.
            Int32 ret = NativeMethods.BVTHead_SetHeadingOffset(_handle, offset);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        public float HeadingOffset
        {
            get { 
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				float offset;
				Int32 result;

                // Reads back the stored offset as a float.
                result = NativeMethods.BVTHead_GetHeadingOffset(_handle, out offset);
                GC.KeepAlive(this);

                if(result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                } else {
                    return offset;
                }
            }
        }

        public void SetPanTiltAttributes(string manufacturer, string model, float elbowOffset)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }

            // Both strings are encoded before the native call. The elbow offset set here can be
            // read back through PanTiltElbowOffset.
            Int32 ret = NativeMethods.BVTHead_SetPanTiltAttributes(_handle, InteropHelpers.StringToUtf8Ptr(manufacturer), InteropHelpers.StringToUtf8Ptr(model), elbowOffset);
            GC.KeepAlive(this);

            if(ret != (int)ErrorCode.Success)
            {
                throw new SdkException(ret);
            }
        }

        public string PanTiltManufacturer
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

                // Same buffer scheme as HeadName: 256 zeroed bytes with 255 offered to the native
                // side, so the final byte stays a terminator as long as the call stays within that
                // size.
                byte[] buffer = new byte[256];
                const ushort size = 255;
                Int32 result;

                result = NativeMethods.BVTHead_GetPanTiltManufacturer(_handle, buffer, size);
                GC.KeepAlive(this);

                if (result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                }
                else
                {
                    // Decoded from UTF-8 by InteropHelpers.Utf8ToString.
                    return InteropHelpers.Utf8ToString(buffer);
                }
            }
        }

        public Int32 PanTiltManufacturerLength
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 length;
				Int32 result;
                // Reported separately. The PanTiltManufacturer getter does not use it and always
                // supplies its own 256-byte buffer.
                result = NativeMethods.BVTHead_GetPanTiltManufacturerLength(_handle, out length);
                GC.KeepAlive(this);

                if (result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                }
                else
                {
                    return length;
                }
            }
        }

        public string PanTiltModel
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }
                
                // Same 256-byte buffer with 255 offered, as in HeadName and PanTiltManufacturer.
                byte[] buffer = new byte[256];
                const ushort size = 255;
                Int32 result;

                result = NativeMethods.BVTHead_GetPanTiltModel(_handle, buffer, size);
                GC.KeepAlive(this);

                if (result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                }
                else
                {
                    return InteropHelpers.Utf8ToString(buffer);
                }
            }
        }

        public Int32 PanTiltModelLength
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				Int32 length;
				Int32 result;

                // Reported separately. The PanTiltModel getter does not read this length first.
                result = NativeMethods.BVTHead_GetPanTiltModelLength(_handle, out length);
                GC.KeepAlive(this);

                if (result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                }
                else
                {
                    return length;
                }
            }
        }

        public float PanTiltElbowOffset
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTHead");
                }

				float offset;
				Int32 result;

                // Returns the elbow offset as a float. The value is also set through
                // SetPanTiltAttributes.
                result = NativeMethods.BVTHead_GetPanTiltElbowOffset(_handle, out offset);
                GC.KeepAlive(this);

                if (result != (int)ErrorCode.Success)
                {
                    throw new SdkException(result);
                }
                else
                {
                    return offset;
                }
            }
        }

        public void GetPanTiltMountOffsets(out float tiltElbowVerticalOffset, out float tiltElbowHorizontalOffset, out float panRotationOffset, out float tiltRotationOffset, out Int32 verticalInverted)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }
            Int32 result;

            // All five outputs come from one native call. verticalInverted stays an Int32 instead
            // of being mapped to bool.
            result = NativeMethods.BVTHead_GetPanTiltMountOffsets(_handle, out tiltElbowVerticalOffset, out tiltElbowHorizontalOffset, out panRotationOffset, out tiltRotationOffset, out verticalInverted);
            GC.KeepAlive(this);

            if (result != (int)ErrorCode.Success)
            {
                throw new SdkException(result);
            }
        }

        public void SetPanTiltMountOffsets(float tiltElbowVerticalOffset, float tiltElbowHorizontalOffset, float panRotationOffset, float tiltRotationOffset, Int32 verticalInverted)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTHead");
            }
            Int32 result;

            // All five values are sent in one call. verticalInverted is forwarded as given, not
            // normalized to 0 or 1.
            result = NativeMethods.BVTHead_SetPanTiltMountOffsets(_handle, tiltElbowVerticalOffset, tiltElbowHorizontalOffset, panRotationOffset, tiltRotationOffset, verticalInverted);
            GC.KeepAlive(this);

            if (result != (int)ErrorCode.Success)
            {
                throw new SdkException(result);
            }
        }

        #endregion

        #region Internal SDK use only
        /// <summary>
        /// Gives other SDK wrappers this head's HandleRef for their own native calls, in the same
        /// way PutPing reads a Ping's Handle.
        /// </summary>
        internal HandleRef Handle
        {
            get { return _handle; }
        }

        /// <summary>
        /// Returns the parent given to the two-argument constructor, or null for heads created
        /// through the pointer-only constructor.
        /// </summary>
        public Sonar Sonar { get { return _parent; } }

        #endregion
    }
}
