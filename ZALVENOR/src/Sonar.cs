/*
 * Wraps one native sonar object from the zalvenor4 library and exposes its settings, device
 * queries and data stores as .NET members. Most members follow one pattern: throw
 * ObjectDisposedException after disposal, convert any string arguments with
 * InteropHelpers.StringToUtf8Ptr, call the matching NativeMethods entry through _handle, hold this
 * object alive with GC.KeepAlive until the call returns, and turn a non-zero status into an
 * SdkException carrying that status. Values come back through out parameters, zero-filled byte
 * buffers for text, or raw pointers that are wrapped in Ping, Head, NavData, Orientation,
 * EventMark or NetworkSettings objects. The native object, including one wrapped through the
 * internal constructor, is passed to BVTSonar_Destroy once, by Dispose or by the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALVENOR
{
    /// <summary>
    /// Sonar interface.
    /// </summary>
    public class Sonar : IDisposable
    {
        /// <summary>
        /// Pairs the native pointer with this wrapper. Passing a HandleRef to an extern call keeps
        /// this object from being collected while the call runs, so the finalizer cannot destroy
        /// the native object underneath it. Each native call except BVTSonar_Create takes this
        /// value as its first argument.
        /// </summary>
        private readonly HandleRef _handle;
        /// <summary>
        /// Set once the native object has been handed to BVTSonar_Destroy. From then on, each
        /// public method and property except Dispose throws ObjectDisposedException instead of
        /// using the pointer.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Sonar()
        {
            // The pointer is wrapped exactly as returned; BVTSonar_Create gives no status, so
            // there is nothing here to check.
            var ptr = NativeMethods.BVTSonar_Create();
            _handle = new HandleRef(this, ptr);
        }

        /// <summary>
        /// Wraps a pointer obtained elsewhere instead of creating one. The wrapper then owns it
        /// just as it would one it created: disposing or finalizing this object passes the pointer
        /// to BVTSonar_Destroy.
        /// </summary>
        internal Sonar(IntPtr p)
        {
            _handle = new HandleRef(this, p);
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~Sonar()
        {
            // Runs only if Dispose was never called, because Dispose suppresses finalization.
            // Passing false still goes through the same release path, so the native object is
            // destroyed here too.
            Dispose(false);
        }

        /// <summary>
        /// Repeated calls do nothing after the first, because the guard in Dispose(bool) returns
        /// early once _disposed is set.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After explicit release the finalizer has no work left, so the object is taken off
            // the finalization queue.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Makes release idempotent. Every call after the first, whether it comes from Dispose
            // or the finalizer, returns here without reaching BVTSonar_Destroy.
            if (_disposed)
            {
                return;
            }

            // The flag is set before the native call. Even if BVTSonar_Destroy throws, for example
            // because the library cannot be loaded, a later Dispose or finalizer will not pass the
            // same pointer again.
            _disposed = true;
            // The disposing argument does not change what happens, so the native destroy runs on
            // explicit disposal and on finalization alike. The pointer BVTSonar_Destroy returns is
            // discarded.
            NativeMethods.BVTSonar_Destroy(_handle);
        }

        /// <summary>
        /// Connect to a device or a file.
        /// </summary>
        /// <param name="type">Sonar type (SIS, SIS2, Clarity_UDP_250, File).</param>
        /// <param name="type_params">Sonar type parameters (IP address or file name).</param>
        public void Open(string type, string type_params)
        {
            // This is the same disposal guard used by every public member below; in all of them
            // the exception message names BVTSonar.
            if(_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            // Both strings become UTF-8 byte arrays, which the extern declaration accepts as
            // byte[]. The native side therefore reads their bytes directly for the length of the
            // call.
            var result = NativeMethods.BVTSonar_Open(_handle, InteropHelpers.StringToUtf8Ptr(type), InteropHelpers.StringToUtf8Ptr(type_params));
            // Keeps this object reachable until the native call has returned, so finalization
            // cannot destroy the native object while Open is still using it. The same line follows
            // each native call in the class.
            GC.KeepAlive(this);

            // Zero is the only success value. Any other status, positive or negative, is wrapped
            // in an SdkException, so the caller never sees a raw failure code as a return value.
            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Create a file containing the data from 'src'.
        /// </summary>
        /// <param name="file_name">File name.</param>
        /// <param name="src">Source of the data.</param>
        /// <param name="create_params">File create paramters.</param>
        public void CreateFile(string file_name, Sonar src, string create_params)
        {
            if(_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            // Arguments are evaluated left to right. A null src therefore throws
            // NullReferenceException at src.Handle after file_name is converted but before any
            // native call. During the call, src stays reachable through its own HandleRef
            // argument.
            var result = NativeMethods.BVTSonar_CreateFile(_handle, InteropHelpers.StringToUtf8Ptr(file_name), src.Handle, InteropHelpers.StringToUtf8Ptr(create_params));
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Gets the serial number of the sonar referenced by 'obj'.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                if(_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                // The array is zero-filled on allocation, and the native side is told it may use
                // 255 bytes. As long as the native code keeps within that size, the 256th byte
                // stays zero, so even the longest text is followed by a terminating zero.
                var buf = new byte[256];
                var size = 255;
                var result = NativeMethods.BVTSonar_GetSerialNumber(_handle, buf, size);
                GC.KeepAlive(this);

                if(result != 0)
                {
                    throw new SdkException(result);
                }

                // A failing status throws before this line, so the buffer is decoded only after a
                // successful call. The bytes are turned into a string by
                // InteropHelpers.Utf8ToString.
                return InteropHelpers.Utf8ToString(buf);
            }
        }

        /// <summary>
        /// Gets the firmware version of the sonar referenced by 'obj'.
        /// </summary>
        public string FirmwareRevision
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                var buf = new byte[256];
                var size = 255;
                // Uses the same 256-byte buffer with a 255-byte limit as SerialNumber, for the
                // same reason.
                var result = NativeMethods.BVTSonar_GetFirmwareRevision(_handle, buf, size);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return InteropHelpers.Utf8ToString(buf);
            }
        }

        /// <summary>
        /// Returns 'true' if the object was created from a file.
        /// </summary>
        public bool IsFile
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                int is_file;
                
                // The native flag arrives as an int through the out parameter; it is only tested
                // below, never returned raw.
                var result = NativeMethods.BVTSonar_IsFile(_handle, out is_file);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                // Any positive value counts as true: 1 gives true, while 0 and negative values
                // such as -1 give false. Every boolean property below applies this same test.
                return is_file > 0;
            }
        }

        /// <summary>
        /// Returns 'true' if the object was connected to a physical sonar.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                int is_connected;

                var result = NativeMethods.BVTSonar_IsConnected(_handle, out is_connected);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return is_connected > 0;
            }
        }

        /// <summary>
        /// Does the device or file support multicast
        /// </summary>
        public bool SupportsMulticast
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                int is_multicast;

                var result = NativeMethods.BVTSonar_SupportsMulticast(_handle, out is_multicast);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return is_multicast > 0;
            }
        }

        /// <summary>
        /// Revert to factory settings.
        /// </summary>
        public void RevertFactorySettings()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }
            
            // The native call returns only a status. The getters in this class never cache values,
            // so reading them after the reset queries the native object again.
            var result = NativeMethods.BVTSonar_RevertFactorySettings(_handle);
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Gets an estimate of the size of the file with all of the pings at their current settings.
        /// </summary>
        public int FileSize
        {
            get 
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }
                
                int result; 
                // The value is returned exactly as the native call wrote it into the out
                // parameter; no conversion is applied here.
                var error = NativeMethods.BVTSonar_GetFileSize(_handle, out result);
                GC.KeepAlive(this);

                if (error != 0)
                {
                    throw new SdkException(error);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the current number of time indexed pings in the sonar object.
        /// </summary>
        public int TimeIndexedPingCount
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }
                
                int result;
                // Each access asks the native object again. Valid indexes for GetTimeIndexedPing
                // run from zero to one less than this count; with a count of 10, that is 0 through
                // 9.
                var error = NativeMethods.BVTSonar_GetTimeIndexedPingCount(_handle, out result);
                GC.KeepAlive(this);

                if (error != 0)
                {
                    throw new SdkException(error);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets a time indexed ping object.
        /// </summary>
        /// <param name="ping_num">The ping number between 0 and the TimeIndexedPingCount() - 1.</param>
        public Ping GetTimeIndexedPing(int ping_num)
        {
            // new IntPtr() is IntPtr.Zero; on success the native call overwrites it through the
            // ref parameter. Allocating it before the disposal guard makes no difference to the
            // outcome.
            var p = new IntPtr();
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }
            
            // ping_num goes to the native call without any range check here. An index the native
            // side rejects shows up only as a non-zero status, which becomes an SdkException.
            var error = NativeMethods.BVTSonar_GetTimeIndexedPing(_handle, ping_num, ref p);
            GC.KeepAlive(this);

            if (error != 0)
            {
                throw new SdkException(error);
            }

            // Only the raw pointer is passed, so the resulting Ping holds no reference to this
            // Sonar.
            return new Ping(p);
        }

        /// <summary>
        /// Gets a head object.
        /// </summary>
        /// <param name="head_num">The head number between 0 and the HeadCount() - 1.</param>
        public Head GetHead(int head_num)
        {
            var p = new IntPtr();
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }
            
            var result = NativeMethods.BVTSonar_GetHead(_handle, head_num, ref p);
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }

            // Unlike the Ping, NavData, Orientation and EventMark wrappers built in this class,
            // the Head receives this Sonar along with its pointer.
            return new Head(this, p);
        }

        /// <summary>
        /// Gets the number of heads associated with the sonar
        /// </summary>
        public int HeadCount
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }
                
                int head_count;
                
                var result = NativeMethods.BVTSonar_GetHeadCount(_handle, out head_count);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                // This is the upper bound for GetHead's head_num: with 2 heads, the valid numbers
                // are 0 and 1.
                return head_count;
            }
        }

        /// <summary>
        /// Gets the model name of the sonar.
        /// </summary>
        public string SonarModelName
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }
                
                var buf = new byte[256];
                var size = 255;
                // Same buffer sizing as SerialNumber: 256 zeroed bytes, with 255 offered to the
                // native call.
                var result = NativeMethods.BVTSonar_GetSonarModelName(_handle, buf, size);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return InteropHelpers.Utf8ToString(buf);
            }
        }

        /// <summary>
        /// Gets the user selected name of the sonar.
        /// </summary>
        public string SonarName
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }
                
                var buf = new byte[256];
                var size = 255;
                // The name is read from the native object on every access, so it reflects the
                // latest SetSonarName.
                var result = NativeMethods.BVTSonar_GetSonarName(_handle, buf, size);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return InteropHelpers.Utf8ToString(buf);
            }
        }

        /// <summary>
        /// Sets the name of the sonar.
        /// </summary>
        public void SetSonarName(string name)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }
            
            // The new name is sent as a UTF-8 byte array. This wrapper keeps no copy; SonarName
            // reads the value back from the native object.
            var result = NativeMethods.BVTSonar_SetSonarName(_handle, InteropHelpers.StringToUtf8Ptr(name));
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }
        }
         
        /// <summary>
        /// Gets the temperature of the sonar.
        /// </summary>
        public float GetTemperature()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }
            
            float temperature;
            // Unlike TryGetTemperature, a failing status here becomes an SdkException and the out
            // value is discarded.
            var result = NativeMethods.BVTSonar_GetTemperature(_handle, out temperature);
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }

            return temperature;
        }


        /// <summary>
        /// Attempts to get the temperature of the sonar without throwing an Exception on failure.
        /// </summary>
        public bool TryGetTemperature(out float temperature)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            // This uses the same native call as GetTemperature. Disposal still throws
            // ObjectDisposedException, because only the native status is turned into a return
            // value.
            var result = NativeMethods.BVTSonar_GetTemperature(_handle, out temperature);
            GC.KeepAlive(this);

            if (result != 0)
            {
                // The out parameter may already hold a value the native call wrote, so it is
                // reset. A failed read therefore always returns false with temperature 0.
                temperature = 0; 
                return false;
            }

            return true;
        }

        /// <summary>
        /// Puts a nav data object into the nav data store for the specified sonar object.
        /// </summary>
        /// <param name="nav_data">The nav data object to insert.</param>
        public void PutNavData(NavData nav_data)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }
            
            // Only the NavData's handle crosses to the native side. A null nav_data throws
            // NullReferenceException here, before any native call.
            var result = NativeMethods.BVTSonar_PutNavData(_handle, nav_data.Handle);
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Gets the current number of navigation data records.
        /// </summary>
        public int NavDataCount
        {
            get 
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                int count;
                // Read fresh on each access. It bounds GetNavDataCopy's index from zero to this
                // count minus one.
                var result = NativeMethods.BVTSonar_GetNavDataCount(_handle, out count);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return count;
            }
        }

        /// <summary>
        /// Gets a copy of a nav data object.
        /// </summary>
        /// <param name="index">The nav data index.</param>
        public NavData GetNavDataCopy(int index)
        {
            var p = new IntPtr();
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            // index goes to the native call unchecked; an out-of-range value can only surface as a
            // non-zero status.
            var result = NativeMethods.BVTSonar_GetNavDataCopy(_handle, index, ref p);
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }

            // Each call builds a new NavData around the returned pointer, so two calls with the
            // same index give two separate wrappers.
            return new NavData(p);
        }

        /// <summary>
        /// Puts an orientation object into the orientation data store for the specified sonar object.
        /// </summary>
        /// <param name="orient">The orientation object to insert.</param>
        public void PutOrientation(Orientation orient)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            // As with PutNavData, only the handle is passed, and a null orient throws before the
            // native call.
            var result = NativeMethods.BVTSonar_PutOrientation(_handle, orient.Handle);
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Gets the current number of orientation records.
        /// </summary>
        public int OrientationCount
        {
            get 
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                int count;
                // Bounds GetOrientationCopy's index: with a count of 3, the valid indexes are 0, 1
                // and 2.
                var result = NativeMethods.BVTSonar_GetOrientationCount(_handle, out count);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return count;
            }
        }

        /// <summary>
        /// Gets a copy of an orientation object.
        /// </summary>
        /// <param name="index">The orientation index.</param>
        public Orientation GetOrientationCopy(int index)
        {
            var p = new IntPtr();
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            // index is not range-checked here; the native status alone decides whether the call
            // succeeds.
            var result = NativeMethods.BVTSonar_GetOrientationCopy(_handle, index, ref p);
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }

            // A new Orientation wrapper is created around the returned pointer on every call.
            return new Orientation(p);
        }

        /// <summary>
        /// Puts an event mark object into the event mark list.
        /// </summary>
        /// <param name="key">Event mark key.</param>
        /// <param name="text">Event mark text.</param>
        public void PutEventMark(string key, string text)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            // key and text are converted separately, each into its own UTF-8 byte array for the
            // call.
            var result = NativeMethods.BVTSonar_PutEventMark(_handle, InteropHelpers.StringToUtf8Ptr(key), InteropHelpers.StringToUtf8Ptr(text));
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Gets the current number of event mark records.
        /// </summary>
        public int EventMarkCount
        {
            get 
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                int count;
                // Bounds GetEventMarkCopy's index, from zero to this count minus one.
                var result = NativeMethods.BVTSonar_GetEventMarkCount(_handle, out count);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return count;
            }
        }

        /// <summary>
        /// Gets a copy of an event mark object.
        /// </summary>
        /// <param name="index">The event_mark index.</param>
        public EventMark GetEventMarkCopy(int index)
        {
            var p = new IntPtr();
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            var result = NativeMethods.BVTSonar_GetEventMarkCopy(_handle, index, ref p);
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }

            // A new EventMark wrapper is created around the returned pointer on every call.
            return new EventMark(p);
        }

        /// <summary>
        /// Gets the network settings for the sonar.
        /// </summary>
        public NetworkSettings NetworkSettings
        {
            get
            {
                var p = new IntPtr();
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }
                
                // The settings are fetched anew on every read of this property, each time into a
                // new NetworkSettings wrapper.
                var result = NativeMethods.BVTSonar_GetNetworkSettings(_handle, ref p);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return new NetworkSettings(p);
            }
        }

        /// <summary>
        /// Accepts any NetworkSettings wrapper, such as one returned by the NetworkSettings getter,
        /// and passes only its handle. A null settings throws NullReferenceException before the
        /// native call.
        /// </summary>
        public void SetNetworkSettings(NetworkSettings settings)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            var result = NativeMethods.BVTSonar_SetNetworkSettings(_handle, settings.Handle);
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Setting this option to true will result in the SDK not using the
        /// acoustic timestamps when reading a file or when the sonar connection,
        /// and will instead use the local system clock.
        /// </summary>
        public void SetTimestampsUseLocalClock(bool enable)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            // The bool crosses as an int, 1 for true and 0 for false. TimestampsUseLocalClock
            // reads it back and treats any value above zero as true.
            var result = NativeMethods.BVTSonar_SetTimestampsUseLocalClock(_handle, enable ? 1 : 0);
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Gets a flag indicating whether the SDK is using the local clock instead of the acoustic ping timestamps.
        /// </summary>
        public bool TimestampsUseLocalClock
        {
            get
            {
                if(_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                int is_enabled;

                var result = NativeMethods.BVTSonar_GetTimestampsUseLocalClock(_handle, out is_enabled);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return is_enabled > 0;
            }
        }

        /// <summary>
        /// Dumps the contents of the sonar to a file.
        /// </summary>
        public void DumpToFile(string file)
        {
            if(_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            // The path is converted to a UTF-8 byte array like every other string argument in this
            // class.
            var result = NativeMethods.BVTSonar_DumpToFile(_handle, InteropHelpers.StringToUtf8Ptr(file));
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Returns true if the underlying sonar device supports target tracking.
        /// </summary>
        public bool SupportsTargetTracking
        {
            get 
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                int supported;

                var result = NativeMethods.BVTSonar_SupportsTargetTracking(_handle, out supported);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return supported > 0;
            }
        }

        /// <summary>
        /// Returns true if the underlying sonar device supports setting the acoustic source level via the public API.
        /// </summary>
        public bool SupportsSourceLevelControl
        {
            get
            {
                if(_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                int supported;

                var result = NativeMethods.BVTSonar_SupportsSourceLevelControl(_handle, out supported);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return supported > 0;
            }
        }

        /// <summary>
        /// Sets the acoustic source level.
        /// </summary>
        public void SetSourceLevel(float level)
        {
            if(_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            // The level is passed through as a float with no range check here. A value the device
            // does not accept can only show up as a non-zero status.
            var result = NativeMethods.BVTSonar_SetSourceLevel(_handle, level);
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Gets the acoustic source level.
        /// </summary>
        public float SourceLevel
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                float level;

                var result = NativeMethods.BVTSonar_GetSourceLevel(_handle, out level);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return level;
            }
        }

        /// <summary>
        /// Enables or disables automatic source level selection.
        /// </summary>
        public void EnableAutoSourceLevel(bool enable)
        {
            if(_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            // Same bool-to-int mapping as SetTimestampsUseLocalClock: 1 enables and 0 disables.
            var result = NativeMethods.BVTSonar_EnableAutoSourceLevel(_handle, enable ? 1 : 0);
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Returns true if automatic source level selection is enabled.
        /// </summary>
        public bool IsAutoSourceLevelEnabled
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                int enabled;

                var result = NativeMethods.BVTSonar_IsAutoSourceLevelEnabled(_handle, out enabled);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return enabled > 0;
            }
        }

        /// <summary>
        /// Returns true if the underlying sonar device supports triggering from an external hardware source.
        /// </summary>
        public bool SupportsExternalHardwareTrigger
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                int supported;

                var result = NativeMethods.BVTSonar_SupportsExternalHardwareTrigger(_handle, out supported);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return supported > 0;
            }
        }

        /// <summary>
        /// Enables the sonar to flip meters upon receipt of an external hardware trigger signal
        /// </summary>
        public void EnableExternalHardwareTrigger(int delay)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            // delay is passed unchanged as an int; this wrapper applies no conversion or range
            // check.
            var result = NativeMethods.BVTSonar_EnableExternalHardwareTrigger(_handle, delay);
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Disables the sonar from flipping meters upon receipt of an external hardware trigger signal
        /// </summary>
        public void DisableExternalHardwareTrigger()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            var result = NativeMethods.BVTSonar_DisableExternalHardwareTrigger(_handle);
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Sets the event on which the sonar outputs an external hardware trigger signal
        /// </summary>
        public void EnableExternalHardwareTriggerOutput(TriggerOutputEvent triggerEvent)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("BVTSonar");
            }

            // The enum crosses as its underlying int value; ExternalHardwareTriggerOutputEvent
            // casts the native int back.
            var result = NativeMethods.BVTSonar_EnableExternalHardwareTriggerOutput(_handle, (int)triggerEvent);
            GC.KeepAlive(this);

            if (result != 0)
            {
                throw new SdkException(result);
            }
        }

        /// <summary>
        /// Gets whether an external hardware trigger will flip meters
        /// </summary>
        public bool ExternalHardwareTriggerEnabled
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }
                int enabled;

                var result = NativeMethods.BVTSonar_GetExternalHardwareTriggerEnabled(_handle, out enabled);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                return enabled > 0;
            }
        }

        /// <summary>
        /// Gets whether an external hardware trigger input or output is configured
        /// </summary>
        public bool ExternalHardwareTriggerDirection
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                int is_input;

                var result = NativeMethods.BVTSonar_GetExternalHardwareTriggerDirection(_handle, out is_input);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                // Returns true when the native is_input value is positive, and false for zero or
                // less.
                return is_input > 0;
            }
        }

        /// <summary>
        /// Gets the delay between trigger input and ping in ms
        /// </summary>
        public int ExternalHardwareTriggerInputDelay
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                int delay_in_ms;

                var result = NativeMethods.BVTSonar_GetExternalHardwareTriggerInputDelay(_handle, out delay_in_ms);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                // The value is returned exactly as the native call wrote it; no unit conversion is
                // applied here.
                return delay_in_ms;
            }
        }

        /// <summary>
        /// Gets the event on which the sonar outputs an external hardware trigger signal
        /// </summary>
        public TriggerOutputEvent ExternalHardwareTriggerOutputEvent
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("BVTSonar");
                }

                int triggerEvent;

                var result = NativeMethods.BVTSonar_GetExternalHardwareTriggerOutputEvent(_handle, out triggerEvent);
                GC.KeepAlive(this);

                if (result != 0)
                {
                    throw new SdkException(result);
                }

                // The cast does not validate the number. A value TriggerOutputEvent does not
                // define comes back as an undefined enum value instead of causing an exception.
                return (TriggerOutputEvent)triggerEvent;
            }
        }

        /// <summary>
        /// Lets other wrappers in the assembly pass this sonar to native calls; CreateFile reads
        /// src.Handle this way. It returns the handle even after disposal, when the pointer has
        /// already gone to BVTSonar_Destroy.
        /// </summary>
        internal HandleRef Handle
        {
            get { return _handle; }
        }

        /// <summary>
        /// Entry points into the zalvenor4 library, all using cdecl. Apart from Create and Destroy,
        /// each returns an int status where 0 means success.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// Returns the new object's pointer instead of a status, so the public constructor has
            /// no failure code to inspect.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr BVTSonar_Create();

            /// <summary>
            /// Takes a HandleRef so the wrapper stays reachable for the whole call, even when
            /// reached from the finalizer path. Dispose(bool) ignores the IntPtr it returns.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr BVTSonar_Destroy(HandleRef obj);

            /// <summary>
            /// byte[] parameters are marshalled as pointers to the array's bytes; this is how the
            /// results of InteropHelpers.StringToUtf8Ptr reach native code.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_Open(HandleRef obj, byte[] type, byte[] type_params);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_CreateFile(HandleRef obj, byte[] file_name, HandleRef src, byte[] create_params);

            /// <summary>
            /// buffer_size is the number of bytes the native side may fill. The wrapper passes 255
            /// for a 256-byte array.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetSerialNumber(HandleRef obj, byte[] buffer, int buffer_size);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetFirmwareRevision(HandleRef obj, byte[] buffer, int buffer_size);

            /// <summary>
            /// The out int filled here, like those of the other flag entries, is read as true only
            /// when positive.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_IsFile(HandleRef obj, out int is_file);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_IsConnected(HandleRef obj, out int is_connected);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_SupportsMulticast(HandleRef obj, out int is_multicast);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_RevertFactorySettings(HandleRef obj);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetFileSize(HandleRef obj, out int fileSize);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetTimeIndexedPingCount(HandleRef obj, out int count);

            /// <summary>
            /// The ref IntPtr starts as zero in the wrapper, and the native side writes the pointer
            /// of the requested object into it.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetTimeIndexedPing(HandleRef obj, int ping_num, ref IntPtr ping);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetHead(HandleRef obj, int head_num, ref IntPtr head);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetHeadCount(HandleRef obj, out int head_count);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetSonarModelName(HandleRef obj, byte[] buffer, int buffer_size);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetSonarName(HandleRef obj, byte[] buffer, int buffer_size);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_SetSonarName(HandleRef obj, byte[] name);

            /// <summary>
            /// Shared by GetTemperature and TryGetTemperature, which differ only in how they report
            /// a non-zero status.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetTemperature(HandleRef obj, out float temperature);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_PutNavData(HandleRef obj, HandleRef nav_data);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetNavDataCount(HandleRef obj, out int count);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetNavDataCopy(HandleRef obj, int index, ref IntPtr nav_data);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_PutOrientation(HandleRef obj, HandleRef orient);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetOrientationCount(HandleRef obj, out int count);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetOrientationCopy(HandleRef obj, int index, ref IntPtr orient);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_PutEventMark(HandleRef obj, byte[] key, byte[] text);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetEventMarkCount(HandleRef obj, out int count);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetEventMarkCopy(HandleRef obj, int index, ref IntPtr em);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetNetworkSettings(HandleRef obj, ref IntPtr settings);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_SetNetworkSettings(HandleRef obj, HandleRef settings);

            /// <summary>
            /// enable receives 1 or 0, mapped from the wrapper's bool.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_SetTimestampsUseLocalClock(HandleRef obj, int enable);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetTimestampsUseLocalClock(HandleRef obj, out int is_enabled);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_DumpToFile(HandleRef obj, byte[] file);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_SupportsTargetTracking(HandleRef obj, out int supported);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_SupportsSourceLevelControl(HandleRef obj, out int supported);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_SetSourceLevel(HandleRef obj, float level);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetSourceLevel(HandleRef obj, out float level);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_EnableAutoSourceLevel(HandleRef obj, int enable);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_IsAutoSourceLevelEnabled(HandleRef obj, out int enabled);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_SupportsExternalHardwareTrigger(HandleRef obj, out int supported);

            /// <summary>
            /// delay is the int given to EnableExternalHardwareTrigger, passed through unchanged.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_EnableExternalHardwareTrigger(HandleRef obj, int delay);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_DisableExternalHardwareTrigger(HandleRef obj);

            /// <summary>
            /// triggerEvent carries the underlying int value of a TriggerOutputEvent.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_EnableExternalHardwareTriggerOutput(HandleRef obj, int triggerEvent);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetExternalHardwareTriggerEnabled(HandleRef obj, out int enabled);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetExternalHardwareTriggerDirection(HandleRef obj, out int is_input);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetExternalHardwareTriggerInputDelay(HandleRef obj, out int delay_in_ms);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTSonar_GetExternalHardwareTriggerOutputEvent(HandleRef obj, out int triggerEvent);
        }
    }
}
