using System;
using System.Runtime.InteropServices;

namespace ZALVENOR
{
    /// <summary>
    /// Owns one native pan-tilt object through _handle. Every public member except Dispose throws
    /// ObjectDisposedException once the instance is disposed. Any non-zero native status becomes an
    /// SdkException that carries that status.
    /// </summary>
    public class PanTilt : IDisposable
    {
        /// <summary>
        /// Internal so that instances come from Create. The pointer is wrapped as given, with no
        /// check for IntPtr.Zero.
        /// </summary>
        internal PanTilt(IntPtr p)
        {
            // Pairing the pointer with this wrapper keeps the wrapper reachable while a native
            // call that receives the HandleRef is running.
            _handle = new HandleRef(this, p);
        }

        //allow finalization to destroy the underlying imp
        ~PanTilt()
        {
            // Skipped once Dispose() has completed, because Dispose suppresses finalization.
            Dispose(false);
        }

        //allow finalization to be suppressed
        public void Dispose()
        {
            // Destroy runs before SuppressFinalize. If it throws, the finalizer stays registered,
            // but _disposed is already true, so the finalizer returns without calling Destroy
            // again.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted. The native object is destroyed on both the Dispose
        /// path and the finalizer path, and no managed members need releasing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls are no-ops, so Dispose may be called any number of times.
            if (_disposed)
            {
                return;
            }
            // Set before the native call so that a failing or reentrant Destroy cannot lead to a
            // second Destroy on the same pointer.
            _disposed = true;
            NativeMethods.OBNOROPanTilt_Destroy(_handle);
        }

        /// <summary>
        /// Every entry point uses Cdecl. All but Destroy and Create take the native object first
        /// and return an int status, where 0 means success.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr OBNOROPanTilt_Destroy(HandleRef obj);

            /// <summary>
            /// Writes the new object's pointer into client; the status comes back as the return
            /// value.
            /// </summary>
            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_Create(ref IntPtr client);

            /// <summary>
            /// A Byte[] is passed as a pointer to its first element, so the port name reaches
            /// native code as raw bytes with no string conversion by the marshaller.
            /// </summary>
            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_Open(HandleRef obj, Byte[] comPort);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_OpenFast(HandleRef obj, Byte[] comPort);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_OpenHandle(HandleRef obj, Byte[] handle);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_Close(HandleRef obj);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_GetLineDelayMilliseconds(HandleRef obj, out int milliseconds);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_SetLineDelayMilliseconds(HandleRef obj, int milliseconds);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_EmergencyStop(HandleRef obj);

            /// <summary>
            /// Axis and direction cross the boundary as Int32, so the numeric values of the Axis
            /// and Direction enum members are what the native side receives.
            /// </summary>
            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_Stop(HandleRef obj, Int32 axis);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_GetAngle(HandleRef obj, Int32 axis, out float absoluteAngle);

            /// <summary>
            /// The five out parameters map one to one, in order, to those of the public GetAngleEx.
            /// Times are doubles and angles are floats.
            /// </summary>
            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_GetAngleEx(HandleRef obj, Int32 axis, out float absoluteAngle,
                out double currentTime, out float unfiltered, out double unfiltered_time, out Int32 stepper_count);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_GetUnfilteredAngle(HandleRef obj, Int32 axis, out float absoluteAngle);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_BeginMoving(HandleRef obj, Int32 axis, float degreesPerSecond,
                Int32 direction);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_WaitForAsyncCommand(HandleRef obj);

            /// <summary>
            /// The flag comes back as an int; the public wrapper maps it to bool.
            /// </summary>
            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_IsAsyncCommandInProgress(HandleRef obj, out int is_in_progress);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_GetSpeed(HandleRef obj, Int32 axis, out float degreesPerSecond);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_SetSpeed(HandleRef obj, Int32 axis, float degreesPerSecond);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_MoveToAngle(HandleRef obj, Int32 axis, float degrees);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_MoveToRelativeAngle(HandleRef obj, Int32 axis, float rel_degrees);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_GetRelativeAngle(HandleRef obj, Int32 axis, out float rel_degrees);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_GetHardwareCommDelayMilliseconds(HandleRef obj, out int milliseconds);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_WriteHardwareCommDelayMilliseconds(HandleRef obj, int milliseconds);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_GetHardwareUserLimits(HandleRef obj, Int32 axis, out float low,
                out float high);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_WriteHardwareUserLimits(HandleRef obj, Int32 axis, float low, float high);

            /// <summary>
            /// Both arguments are native object pointers; no managed delegate is marshalled here.
            /// </summary>
            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_RegisterCallback(HandleRef obj, HandleRef callback);

            [DllImport("zalvenor_pantilt4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROPanTilt_DeregisterCallback(HandleRef obj, HandleRef callback);
        }

        /// <summary>
        /// The pointer inside never changes after construction, even after Destroy. Only _disposed
        /// marks it unusable.
        /// </summary>
        private readonly HandleRef _handle;

        /// <summary>
        /// Set once by Dispose(bool) and never cleared.
        /// </summary>
        private bool _disposed;

        /// <summary>
        ///     Creates a new instance of PanTilt ("gimbal"), which is used to control the position and speed of two stepper
        ///     motors.
        /// </summary>
        public static PanTilt Create
        {
            // Each read of this property creates a new native object and a new wrapper, so reading
            // it twice yields two instances that each need disposing.
            get
            {
                // Stays zero until the native Create writes the new pointer.
                IntPtr pt = IntPtr.Zero;
                var res = NativeMethods.OBNOROPanTilt_Create(ref pt);
                // On failure no wrapper is constructed, so Destroy is never called for this
                // attempt.
                if (res != 0) throw new SdkException(res);

                return new PanTilt(pt);
            }
        }

        /// <summary>
        ///     Open a serial connection, throwing an error if it cannot be opened.
        /// </summary>
        /// <param name="comPort">The COM port to open.</param>
        /// <exception cref="SdkException">Thrown if the connection cannot be opened.</exception>
        public void Open(string comPort)
        {
            // Checked before touching _handle, because after Dispose its pointer refers to a
            // destroyed native object.
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // The port name is turned into a byte array by InteropHelpers.StringToUtf8Ptr before
            // the call, and the native side reads it as bytes.
            var ret = NativeMethods.OBNOROPanTilt_Open(_handle, InteropHelpers.StringToUtf8Ptr(comPort));
            // Keeps this instance reachable until the native call has returned, so the finalizer
            // cannot run Destroy on the object while it is still in use. The same call follows
            // every native call below.
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        ///     Open a serial connection, returning a boolean value indicating whether the connection was successful.
        /// </summary>
        /// <param name="comPort">The COM port to open.</param>
        /// <returns>True if the connection succeeded, or false otherwise.</returns>
        public bool TryOpen(string comPort)
        {
            // Disposal is still reported by exception; only a native failure turns into false.
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            var ret = NativeMethods.OBNOROPanTilt_Open(_handle, InteropHelpers.StringToUtf8Ptr(comPort));
            GC.KeepAlive(this);
            if (ret != 0)
            {
                // The status code is dropped here. Open surfaces it through SdkException.
                return false;
            }
            return true;
        }

        /// <summary>
        ///     Open a serial connection, using instant response instead of waiting for end-of-line characters. Throws on error.
        /// </summary>
        /// <param name="comPort">The COM port to open.</param>
        public void OpenFast(string comPort)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // Same as Open except for the native entry point; status handling is identical.
            var ret = NativeMethods.OBNOROPanTilt_OpenFast(_handle, InteropHelpers.StringToUtf8Ptr(comPort));
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        ///     Open a serial connection, using instant response instead of waiting for end-of-line characters. Returns false on
        ///     error.
        /// </summary>
        /// <param name="comPort">The COM port to open.</param>
        /// <returns>True on a successful open, false otherwise.</returns>
        public bool TryOpenFast(string comPort)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            var ret = NativeMethods.OBNOROPanTilt_OpenFast(_handle, InteropHelpers.StringToUtf8Ptr(comPort));
            GC.KeepAlive(this);
            if (ret != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///     Opens a connection using an existing handle.
        /// </summary>
        /// <param name="handle">The handle to open.</param>
        /// <exception cref="SdkException">When the handle cannot be opened.</exception>
        public void OpenHandle(byte[] handle)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // The byte array is handed over unchanged, with no encoding step, unlike the port-name
            // overloads. A null array reaches native code as a null pointer.
            var ret = NativeMethods.OBNOROPanTilt_OpenHandle(_handle, handle);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        ///     Closes an open serial connection. An error is thrown if the device is not open.
        /// </summary>
        /// <exception cref="SdkException">When the device is not open.</exception>
        public void Close()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // Close does not destroy the native object; Dispose is still needed to release it.
            var ret = NativeMethods.OBNOROPanTilt_Close(_handle);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        ///     Gets the current delay the PanTilt is waiting before transmitting a command to the hardware.
        /// </summary>
        /// <value>The delay in milliseconds.</value>
        /// <exception cref="SdkException">When the device is not open.</exception>
        public int LineDelayMilliseconds
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("OBNOROPanTilt");
                }
                int retval;
                // Reads the delay held by this library instance. HardwareCommDelayMilliseconds
                // reads the one stored in the device.
                var ret = NativeMethods.OBNOROPanTilt_GetLineDelayMilliseconds(_handle, out retval);
                GC.KeepAlive(this);
                if (ret != 0)
                {
                    throw new SdkException(ret);
                }
                return retval;
            }
        }

        /// <summary>
        ///     Sets the out-of-command line termination delay, that is, the time to wait before transmitting a serial command.
        /// </summary>
        /// <param name="milliseconds">The delay in milliseconds.</param>
        /// <exception cref="SdkException">When the device is not open.</exception>
        public void SetLineDelayMilliseconds(int milliseconds)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // There is no range check on milliseconds. Negative or large values go to native code
            // as they are, and any rejection shows up only as an SdkException.
            var ret = NativeMethods.OBNOROPanTilt_SetLineDelayMilliseconds(_handle, milliseconds);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        ///     Stops all motion as fast as possible, while attempting not to damage the device.
        /// </summary>
        public void EmergencyStop()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // Acts on both axes at once, unlike Stop, which takes an axis.
            var ret = NativeMethods.OBNOROPanTilt_EmergencyStop(_handle);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        ///     Stops all motion on the axis.
        /// </summary>
        public void Stop(Axis axis)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // An Axis value outside the defined members is not caught here and reaches native code
            // unchanged.
            var ret = NativeMethods.OBNOROPanTilt_Stop(_handle, (int)axis);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        ///     Computes and returns angles of the gimbal.
        /// </summary>
        /// <returns>
        ///     The absolute angle.
        /// </returns>
        public float GetAngle(Axis axis)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            float absoluteAngle;
            // The out value is returned only when ret is 0; on failure SdkException is thrown
            // first.
            var ret = NativeMethods.OBNOROPanTilt_GetAngle(_handle, (int)axis, out absoluteAngle);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
            return absoluteAngle;
        }

        /// <summary>
        ///     Gets the angle, the time that the angle was queried on the host computer, the unfiltered_angle, the time that the
        ///     unfiltered_angle was received, and the stepper position integer from the device.
        /// </summary>
        /// <param name="axis">The axis index being queried.</param>
        /// <param name="absoluteAngle">The angle the gimbal is currently at.</param>
        /// <param name="currentTime">The current system time in seconds.</param>
        /// <param name="unfiltered">The unfiltered value.</param>
        /// <param name="unfiltered_time">
        ///     The time the unfiltered value was received on the host computer, in seconds.
        /// </param>
        /// <param name="stepper_count">The stepper count value from the device.</param>
        public void GetAngleEx(Axis axis, out float absoluteAngle, out double currentTime, out float unfiltered, out double unfiltered_time, out int stepper_count)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // Both times are host times in seconds, so currentTime minus unfiltered_time gives the
            // age of the unfiltered reading, e.g. 12.40 - 12.35 = 0.05 s.
            var ret = NativeMethods.OBNOROPanTilt_GetAngleEx(_handle, (int)axis, out absoluteAngle, out currentTime, out unfiltered, out unfiltered_time, out stepper_count);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        ///     Gets the unfiltered angle of the given axis.
        /// </summary>
        /// <returns>
        ///     The unfiltered absolute angle.
        /// </returns>
        public float GetUnfilteredAngle(Axis axis)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            float absoluteAngle;
            // Same shape as GetAngle, but reads the value GetAngleEx returns as unfiltered.
            var ret = NativeMethods.OBNOROPanTilt_GetUnfilteredAngle(_handle, (int)axis, out absoluteAngle);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
            return absoluteAngle;
        }

        /// <summary>
        ///     Starts moving the stepper. The command does not block until the move has completed. Instead, use IsAsyncCommandInProgress or
        ///     WaitForAsyncCommand.
        /// </summary>
        public void BeginMoving(Axis axis, float degreesPerSecond, Direction direction)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // Returns once the native side accepts the command, and motion continues afterwards.
            // Poll with IsAsyncCommandInProgress or block with WaitForAsyncCommand.
            var ret = NativeMethods.OBNOROPanTilt_BeginMoving(_handle, (int)axis, degreesPerSecond, (int)direction);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        ///     Waits for an asynchronous command to complete.
        /// </summary>
        public void WaitForAsyncCommand()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // Blocks the calling thread inside native code until the pending command finishes; no
            // timeout can be given.
            var ret = NativeMethods.OBNOROPanTilt_WaitForAsyncCommand(_handle);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        ///     Polls to see if an asynchronous operation is ongoing.
        /// </summary>
        /// <returns>Whether an asynchronous operation is in progress.</returns>
        public bool IsAsyncCommandInProgress()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            int is_in_progress;
            var ret = NativeMethods.OBNOROPanTilt_IsAsyncCommandInProgress(_handle, out is_in_progress);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
            // Any positive flag means in progress. Zero and negative values both give false, e.g.
            // 1 gives true, while 0 and -1 give false.
            return is_in_progress > 0;
        }

        /// <summary>
        ///     Gets the speed in degrees per second for the axis.
        /// </summary>
        /// <returns>
        ///     The speed in degrees per second.
        /// </returns>
        public float GetSpeed(Axis axis)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            float degreesPerSecond;
            var ret = NativeMethods.OBNOROPanTilt_GetSpeed(_handle, (int)axis, out degreesPerSecond);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
            return degreesPerSecond;
        }

        /// <summary>
        ///     Sets the speed in degrees per second for the axis.
        /// </summary>
        /// <param name="axis">The axis to operate on</param>
        /// <param name="degreesPerSecond">The speed in degrees per second.</param>
        public void SetSpeed(Axis axis, float degreesPerSecond)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // degreesPerSecond goes through unchecked. NaN, zero or negative values are left to
            // the native side.
            var ret = NativeMethods.OBNOROPanTilt_SetSpeed(_handle, (int)axis, degreesPerSecond);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        ///     Sets the angle in degrees for the axis.
        /// </summary>
        /// <param name="axis">The axis to operate on</param>
        /// <param name="degrees">The angle in degrees.</param>
        public void MoveToAngle(Axis axis, float degrees)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // The target is absolute, while MoveToRelativeAngle takes an offset instead. At 30
            // degrees, MoveToAngle(axis, 40) and MoveToRelativeAngle(axis, 10) name the same
            // target.
            var ret = NativeMethods.OBNOROPanTilt_MoveToAngle(_handle, (int)axis, degrees);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        ///     Sets the angle in degrees relative to the current angle for the axis.
        /// </summary>
        /// <param name="axis">The axis to operate on</param>
        /// <param name="rel_degrees">The angle in degrees relative to the current angle.</param>
        public void MoveToRelativeAngle(Axis axis, float rel_degrees)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            var ret = NativeMethods.OBNOROPanTilt_MoveToRelativeAngle(_handle, (int)axis, rel_degrees);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        ///     Gets the relative angle in degrees for the axis.
        /// </summary>
        /// <returns>
        ///     The relative angle in degrees for the axis.
        /// </returns>
        public float GetRelativeAngle(Axis axis)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            float rel_degrees;
            var ret = NativeMethods.OBNOROPanTilt_GetRelativeAngle(_handle, (int)axis, out rel_degrees);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
            return rel_degrees;
        }

        /// <summary>
        ///     Gets the communication delay stored in the hardware.
        /// </summary>
        /// <value>The delay in milliseconds.</value>
        public int HardwareCommDelayMilliseconds
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("OBNOROPanTilt");
                }
                int milliseconds;
                // Read-only here; writing goes through WriteHardwareCommDelayMilliseconds.
                var ret = NativeMethods.OBNOROPanTilt_GetHardwareCommDelayMilliseconds(_handle, out milliseconds);
                GC.KeepAlive(this);
                if (ret != 0)
                {
                    throw new SdkException(ret);
                }
                return milliseconds;
            }
        }

        /// <summary>
        /// Writes the communication delay into the PT4 electronics module.
        /// </summary>
        /// <param name="milliseconds">The delay in milliseconds.</param>
        public void WriteHardwareCommDelayMilliseconds(int milliseconds)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // Writes the value into the device, unlike SetLineDelayMilliseconds, which sets the
            // library's delay.
            var ret = NativeMethods.OBNOROPanTilt_WriteHardwareCommDelayMilliseconds(_handle, milliseconds);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        /// Returns the user defined limits on given gimbal axis.
        /// </summary>
        public void GetHardwareUserLimits(Axis axis, out float low, out float high)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // low and high are filled by the native call and are returned only when it reports 0.
            var ret = NativeMethods.OBNOROPanTilt_GetHardwareUserLimits(_handle, (int)axis, out low, out high);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        /// Write the user defined limits on given gimbal axis.
        /// </summary>
        public void WriteHardwareUserLimits(Axis axis, float low, float high)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // low and high are forwarded as given; no check here that low is below high.
            var ret = NativeMethods.OBNOROPanTilt_WriteHardwareUserLimits(_handle, (int)axis, low, high);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        /// Register an implementation of this callback
        /// to get callbacks on certain points, like when the device is
        /// ready for other operations to be performed.
        /// </summary>
        /// <param name="callback">The PanTiltCallback to be registered with the gimbal.</param>
        public void RegisterCallback(PanTiltCallback callback)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // callback.Handle is read before the call, so a null callback fails with
            // NullReferenceException rather than SdkException. HandleRef keeps the managed
            // callback reachable only for the duration of this call.
            var ret = NativeMethods.OBNOROPanTilt_RegisterCallback(_handle, callback.Handle);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        /// Deregister a previously registered PanTiltCallback.
        /// </summary>
        /// <param name="callback">The callback to deregister.</param>
        public void DeregisterCallback(PanTiltCallback callback)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("OBNOROPanTilt");
            }
            // Only the callback's native pointer is passed, so that pointer, not the managed
            // instance, identifies the registration.
            var ret = NativeMethods.OBNOROPanTilt_DeregisterCallback(_handle, callback.Handle);
            GC.KeepAlive(this);
            if (ret != 0)
            {
                throw new SdkException(ret);
            }
        }

        /// <summary>
        /// Visible within the assembly so PanTiltCallback.Ready can pass this object's native
        /// pointer.
        /// </summary>
        internal HandleRef Handle
        {
            get
            {
                return _handle;
            }
        }
    }
}
