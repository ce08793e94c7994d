using System;
using System.Runtime.InteropServices;

namespace ZALVENOR {
    /**
     * @brief Abstract base class for the representation of navigation and time data.
     *
     * Navigation data is always associated with a specific timestamp, which is represented in this class as a double precision
     * floating point value containing seconds since January 1, 1970, 00:00 Universal Time ("Unix time").
     *
     * Unless used for synthetic sonar data testing, the timestamp should represent the computer time as close as possible to when the
     * data was actually gathered.  The computer time is typically derived during the sonar data handling process
     * (which uses the system clock), but can also be taken from a GPS receiver or nav/comms system where the clock
     * has been synchronized with GPS time.
	 *
	 * Each navigation field of this class has an associated timestamp field. When a navigation field is set by the upper level
	 * data collector to a value less than BVT_INVALIDTIME or attempts to be set to NaN, the timestamp will be set to BVT_INVALIDTIME.
	 * The getter functions for this class will return values even when the associated timestamp is invalid, as the navigation system may want
	 * to read out the value even if it is expired.
	 *
	 * To determine if one of these function has been set before attempting to read, the timestamp must be read and compared
	 * to the value of BVT_INVALIDTIME. If the value of the timestamp in question is less than BVT_INVALIDTIME, the value has been
	 * set and not expired. BVT_INVALIDTIME has a value of -9999, for more information see the NavUtils::IsTimeValid() definition.
     */
    public class NavData : IDisposable
    {
        /// <summary>
        /// Fixed at construction and never replaced. Every public member passes it to the native
        /// side, and disposal hands it to BVTNavData_Destroy at most once.
        /// </summary>
        readonly HandleRef _handle;
        /// <summary>
        /// Every public member checks this first and throws ObjectDisposedException once it is set,
        /// so no native call is made with a destroyed handle.
        /// </summary>
        bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZALVENOR.NavData"/> class.
        /// </summary>
        public NavData()
        {
            // The native call allocates the object this wrapper now owns. It is released only
            // through Dispose or the finalizer.
            IntPtr ret = NativeMethods.BVTNavData_Create();
            // HandleRef ties the pointer to this wrapper, so the wrapper stays reachable while a
            // native call that received the handle is running.
            _handle = new HandleRef(this, ret);
        }

        /// <summary>
        /// Wraps a native pointer created elsewhere and takes ownership of it. Dispose and the
        /// finalizer both pass it to BVTNavData_Destroy, so whoever supplied it must not release it
        /// separately or keep using it after this wrapper is disposed.
        /// </summary>
        internal NavData(IntPtr p)
        {
            _handle = new HandleRef(this, p);
        }

        /// <summary>
        /// Runs only when Dispose was never called, and releases the native object from the
        /// finalizer thread.
        /// </summary>
        ~NavData() { Dispose(false); }

        /// <summary>
        /// Dispose the object and free the native resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Once the native object has been destroyed, the finalizer has nothing left to do, so
            // it is taken off the finalization queue.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The explicit path and the finalizer path behave the same way. The wrapper holds no
        /// managed resources of its own, only the native object, so disposing is never consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Makes disposal idempotent: a second Dispose call, or the finalizer after an explicit
            // Dispose, returns without touching the handle.
            if (_disposed) return;

            // The flag is raised before the native destroy call, so even if that call throws, a
            // later Dispose or the finalizer will not try to destroy the object again.
            _disposed = true;

            // The pointer this call returns is discarded.
            NativeMethods.BVTNavData_Destroy(_handle);
        }

        /** 
         * @brief Copies navigation state from another interface of the same type
         * @deprecated "This method is obsolete" 
         * @param[in] navdata_to_clone another iface of the same type
         * @return BVT_SUCCESS on success
		 * @fn BVTReturnCode BVTNavData::clone (BVTNavData* navdata_to_clone)
		 */
        [Obsolete("This method is obsolete.")]
        public void Clone(NavData navdata_to_clone)
        {
            // Deprecated, with the same behaviour as CloneFrom: copies the argument's state into
            // this object. Only this object's disposal is checked. The argument's handle is read
            // through Handle, which does no check, so the argument must be a live, non-null
            // NavData.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            // Only this wrapper is kept alive after the call, so the caller's own reference keeps
            // the argument alive until the call returns.
            int ret = NativeMethods.BVTNavData_Clone(_handle, navdata_to_clone.Handle);

            // Keeps this wrapper reachable until the native call has returned, so the finalizer
            // cannot destroy the native object partway through the call. Every native call in this
            // class is followed by the same step.
            GC.KeepAlive(this);

            // Any nonzero return code counts as a native failure and is raised together with that
            // code. Zero is the only success value the wrappers accept.
            if (ret != 0)
                throw new SdkException(ret);
        }

        /**
         * @brief Copies navigation state from another iface of the same type
         * @param[in] navdata_to_clone another iface of the same type
         * @return BVT_SUCCESS on success
		 * @fn BVTReturnCode BVTNavData::cloneFrom (BVTNavData* navdata_to_clone)
		 */
        public void CloneFrom(NavData navdata_to_clone)
        {
            // Copies the argument's navigation state into this object. Data flows from
            // navdata_to_clone into this object, never the other way.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            // Only this object's disposal is checked before the call. The argument must be a live,
            // non-null NavData whose native object has not been destroyed.
            int ret = NativeMethods.BVTNavData_CloneFrom(_handle, navdata_to_clone.Handle);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Clears all values in this object.
        /// </summary>
        /**
         * @brief Clear all values in this object.
		 * @fn BVTReturnCode BVTNavData::clear ()
		 */
        public void Clear()
        {
            // Resets the native object's fields. The wrapper stays usable afterwards; only Dispose
            // makes it unusable.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_Clear(_handle);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /** 
         * @brief Check to see if any navigation fields are populated.
         * @return True if no nav fields have been populated.
		 * @fn bool BVTNavData::isEmpty ()
		 */
        public bool IsEmpty
        {
            // Each read is a native call, so the answer reflects the state at that moment. There
            // is no caching in the wrapper.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                int is_empty;
                int ret = NativeMethods.BVTNavData_IsEmpty(_handle, out is_empty);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                // The native side answers with an int. Only a positive value counts as empty, so 0
                // and any negative value both read as not empty.
                return is_empty > 0;
            }
        }

        /// <summary>
        /// Merge the navigation values from another NavData object.
        /// </summary>
        /// <param name="other">Other.</param>
        /**
         * @brief Merge the navigation values of another BVTNAVDATA object with this object.
         * @param[in] other The other navigation data object.
         * @return BVT_SUCCESS on success
		 * @fn BVTReturnCode BVTNavData::merge (BVTNavData* other)
		 */
        public void Merge(NavData other)
        {
            // Combines the other object's fields into this one; the other object is only read. Its
            // disposal state is not checked here, so it must be a live, non-null NavData.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            // The merge happens entirely on the native side, so which value wins when both objects
            // hold the same field is decided there.
            int ret = NativeMethods.BVTNavData_Merge(_handle, other.Handle);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Clears any navigation field that has not been updated since the given timestamp.
        /// </summary>
        /// <remarks>
        /// if a field has been updated multiple times since the given timestamp, only
        /// the latest value read is used to determine if the field is [stale|ancient]
        /// </remarks>
        /// <returns>The count of fields cleared.</returns>
        /// <param name="timestamp">Reference time.</param>
        /**
         * @brief Calls GetTimestamp on each field and clears any field whose timestamp differs from the given timestamparameter
         * @param[in] timestamp the timestamp
         * @return number of cleared fields
		 * @fn BVTReturnCode BVTNavData::clearStaleFields (double timestamp, int* cleared_field_count)
		 */
        public int ClearStaleFields(double timestamp)
        {
            // The reference timestamp uses the same units as the field timestamps: seconds since
            // the Unix epoch as a double.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int navfields_ancient;
            // The count comes back through the out parameter. The status code decides whether it
            // is returned or an exception is thrown instead.
            int ret = NativeMethods.BVTNavData_ClearStaleFields(_handle, timestamp, out navfields_ancient);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);

            // Returned only after a successful call. A failing call throws, so a count from a
            // failed call never reaches the caller.
            return navfields_ancient;
        }

        /// <summary>
        /// Gets the timespan spanned (in seconds) by the set nav data fields.
        /// </summary>
        /// <param name="start">Start time in seconds since the Unix epoch.</param>
        /// <param name="stop">Stop time in seconds since the Unix epoch.</param>
        /**
         * @brief Finds the first and last time spanned by the nav fields with BVT_VALIDTIMESTAMP timestamps
         * @param[in, out] start The start time
         * @param[in, out] stop The stop time
		 * @fn BVTReturnCode BVTNavData::getTimespan (double* start, double* stop)
		 */
        public void GetTimespan(out double start, out double stop)
        {
            // Fills start and stop in seconds since the Unix epoch. Both are assigned by the
            // native call, but when it fails the exception is thrown and the caller never sees
            // them.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetTimespan(_handle, out start, out stop);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Degrees north latitude, negative values are south latitude.
        /// </summary>
        /// <exception cref="SdkException">Thrown if the latitude is invalid or a SDK  error occurred.</exception>
        /**
         * @brief Gets the latitude from the object..
         * @param[in, out] degrees The latitude in degrees
         * @return BVT_SUCCESS if valid data is returned for the argument degrees, BVT_FAILURE otherwise.
		 * @fn BVTReturnCode BVTNavData::getLatitude (double* degrees)
		 */
        public double Latitude
        {
            // Throwing accessor: any nonzero return raises SdkException. TryGetLatitude calls the
            // same native getter but turns that return into false.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double degrees;
                // The value is read even if its timestamp marks it as expired. Freshness is judged
                // through LatitudeTimestamp, not here.
                int ret = NativeMethods.BVTNavData_GetLatitude(_handle, out degrees);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                // Decimal degrees as a double. Positive is north and negative is south.
                return degrees;
            }
        }

        /// <summary>
        /// Tries the get the latitude, if available.
        /// </summary>
        /// <returns><c>true</c>, if latitude was able to be read, <c>false</c> otherwise.</returns>
        /// <param name="degrees">Degrees north latitude, negative values are south latitude.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetLatitude(out double degrees)
        {
            // Only disposal throws here. Every nonzero return, whatever its cause, gives false
            // instead of an exception.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetLatitude(_handle, out degrees);

            GC.KeepAlive(this);

            if (ret != 0) {
                // The out value is reset on failure so the caller does not get whatever the native
                // call left there. 0 is a real latitude (the equator), so only the return value
                // tells whether the read succeeded.
                degrees = 0d;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the latitude field.
        /// </summary>
        /// <value>The latitude timestamp, or BVT_INVALIDDATA if the field has never been set.</value>
        /// <exception cref="SdkException">Thrown if a SDK  error occurred.</exception>
        public double LatitudeTimestamp
        {
            // Returned as it is stored, even when it marks the field as unset or expired. Callers
            // compare it against BVT_INVALIDTIME themselves before trusting Latitude.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetLatitudeTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the latitude.
        /// </summary>
        /// <param name="degrees">Latitude in decimal degrees, positive is north of the equator, negative is south.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting the same value that already exists does not raise this exception.</exception>
        public void SetLatitude(double degrees)
        {
            // Stores the latitude in the native object. Any nonzero return throws, and NaN or
            // out-of-range input is passed through unchanged for the native side to judge.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetLatitude(_handle, degrees);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Degrees east longitude, negative values are west longitude.
        /// </summary>
        /// <exception cref="SdkException">Thrown if the longitude value is invalid or a SDK  error occurred.</exception>
        public double Longitude
        {
            // Throws SdkException on any nonzero return. TryGetLongitude reads the same native
            // getter without throwing.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double degrees;
                int ret = NativeMethods.BVTNavData_GetLongitude(_handle, out degrees);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                // Decimal degrees as a double. Positive is east and negative is west.
                return degrees;
            }
        }

        /// <summary>
        /// Tries to get the longitude.
        /// </summary>
        /// <returns><c>true</c> if valid data is returned in the out parameter, <c>false</c> otherwise.</returns>
        /// <param name="degrees">Degrees east longitude, negative values are west longitude.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetLongitude(out double degrees)
        {
            // Only disposal throws. A failed read returns false and resets the out value.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetLongitude(_handle, out degrees);

            GC.KeepAlive(this);

            if (ret != 0) {
                // 0 is a real longitude (the prime meridian), so check the return value rather
                // than the out value.
                degrees = 0d;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp value for longitude.
        /// </summary>
        /// <value>The timestamp value, or BVT_INVALIDDATA if the field has never been set.</value>
        /// <exception cref="SdkException">Thrown if a SDK  error occurred.</exception>
        public double LongitudeTimestamp
        {
            // Returned unchanged even when the field is unset or expired. Compare it with
            // BVT_INVALIDTIME before trusting Longitude.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetLongitudeTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the longitude.
        /// </summary>
        /// <param name="degrees">Degrees east longitude, negative values are west longitude.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting the same value that already exists does not raise this exception.</exception>
        public void SetLongitude(double degrees)
        {
            // Only the longitude is sent. Latitude has its own setter and its own timestamp.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetLongitude(_handle, degrees);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the horizontal precision error in meters.
        /// </summary>
        /// <exception cref="SdkException">Thrown if the error value is invalid or a SDK  error occurred.</exception>
        public float HorizontalPrecisionError
        {
            // Meters, as a float. Any nonzero return throws.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                float error_meters;
                int ret = NativeMethods.BVTNavData_GetHorizontalPrecisionError(_handle, out error_meters);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return error_meters;
            }
        }

        /// <summary>
        /// Tries to get the horizontal precision error.
        /// </summary>
        /// <returns><c>true</c> if the returned error value is valid, <c>false</c> otherwise.</returns>
        /// <param name="error_meters">Out horizontal precision error in meters.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetHorizontalPrecisionError(out float error_meters)
        {
            // Same native getter as HorizontalPrecisionError. Failure gives false rather than an
            // exception.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetHorizontalPrecisionError(_handle, out error_meters);

            GC.KeepAlive(this);

            if (ret != 0) {
                // A stored error of 0 reads the same as this reset value, so the return value is
                // the only reliable signal.
                error_meters = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the value of the horizontal precision error.
        /// </summary>
        /// <value>The timestamp of the error value, or BVT_INVALIDDATA if the field has never been set successfully.</value>
        /// <exception cref="SdkException">Thrown if a SDK  error occurred.</exception>
        public double HorizontalPrecisionErrorTimestamp
        {
            // Returned as stored. An invalid marker is not turned into an exception.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetHorizontalPrecisionErrorTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the horizontal precision error.
        /// </summary>
        /// <param name="error_meters">Horizontal precision error in meters.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting the same value that already exists does not raise this exception.</exception>
        public void SetHorizontalPrecisionError(float error_meters)
        {
            // Passed to the native side as a float in meters. No range check is made here.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetHorizontalPrecisionError(_handle, error_meters);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the height in meters above the geoid.
        /// </summary>
        /// <exception cref="SdkException">Thrown if the height value is invalid or a SDK  error occurred.</exception>
        public float Height
        {
            // Meters above the geoid, as a float. This is a separate field from Depth, which is
            // measured below the water surface, and Altitude, which is measured above the sea
            // floor.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float meters_above_geoid;
                int ret = NativeMethods.BVTNavData_GetHeight (_handle, out meters_above_geoid);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return meters_above_geoid;
            }
        }

        /// <summary>
        /// Tries to get the height above the geoid.
        /// </summary>
        /// <returns><c>true</c> if the returned value is valid, <c>false</c> otherwise.</returns>
        /// <param name="meters_above_geoid">The height</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetHeight(out float meters_above_geoid)
        {
            // Same native getter as Height. Only disposal throws.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetHeight (_handle, out meters_above_geoid);

            GC.KeepAlive (this);

            if (ret != 0) {
                // Reset to 0 on failure. A height of exactly 0 is a valid stored value, so rely on
                // the return value.
                meters_above_geoid = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the value of the height above geoid.
        /// </summary>
        /// <value>The timestamp of the height above geoid value, or BVT_INVALIDDATA if the field has never been set successfully.</value>
        /// <exception cref="SdkException">Thrown if a SDK  error occurred.</exception>
        public double HeightTimestamp
        {
            // Returned as stored. Callers compare it against BVT_INVALIDTIME to decide whether
            // Height is current.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetHeightTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the height above geoid.
        /// </summary>
        /// <param name="meters_above_geoid">The height above geoid in meters.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting the same value that already exists does not raise this exception.</exception>
        public void SetHeight (float meters_above_geoid)
        {
            // Sent to the native side unchanged, with no range or NaN check in the wrapper.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetHeight(_handle, meters_above_geoid);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the vertical precision error in meters.
        /// </summary>
        /// <exception cref="SdkException">Thrown if the error value is invalid or a SDK  error occurred.</exception>
        public float VerticalPrecisionError
        {
            // Meters, as a float. Any nonzero return throws.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                float error_meters;
                int ret = NativeMethods.BVTNavData_GetVerticalPrecisionError(_handle, out error_meters);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return error_meters;
            }
        }

        /// <summary>
        /// Tries to get the vertical precision error.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the returned value is valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="error_meters">Error meters.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetVerticalPrecisionError(out float error_meters)
        {
            // Same native getter as VerticalPrecisionError. Failure gives false.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetVerticalPrecisionError(_handle, out error_meters);

            GC.KeepAlive(this);

            if (ret != 0) {
                // Reset to 0 on failure, which is indistinguishable from a stored 0. Test the
                // return value.
                error_meters = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp of the vertical precision error field value.
        /// </summary>
        /// <value>The timestamp of the vertical error value, or BVT_INVALIDDATA if the field has never been set successfully.</value>
        /// <exception cref="SdkException">Thrown if a SDK  error occurred.</exception>
        public double VerticalPrecisionErrorTimestamp
        {
            // Returned as stored, even when it marks the field as unset.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetVerticalPrecisionErrorTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the vertical precision error.
        /// </summary>
        /// <param name="error_meters">Vertical precision error in meters.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting the same value that already exists does not raise this exception.</exception>
        public void SetVerticalPrecisionError(float error_meters)
        {
            // Forwarded unchanged. Any nonzero return throws.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetVerticalPrecisionError(_handle, error_meters);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the depth in meters below the surface of the water.
        /// </summary>
        /// <exception cref="SdkException">Thrown if the depth value is invalid or a SDK  error occurred.</exception>
        public float Depth
        {
            // Meters below the water surface, as a float. Any nonzero return throws.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float meters_below_surface;
                int ret = NativeMethods.BVTNavData_GetDepth (_handle, out meters_below_surface);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return meters_below_surface;
            }
        }

        /// <summary>
        /// Tries to get the current Depth.
        /// </summary>
        /// <returns><code lang="cs">true</code> if valid data was read, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="meters_below_surface">Meters below surface.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetDepth(out float meters_below_surface)
        {
            // Same native getter as Depth. Only disposal throws.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetDepth (_handle, out meters_below_surface);

            GC.KeepAlive (this);

            if (ret != 0) {
                // A depth of 0 at the surface reads the same as this reset value. Rely on the
                // return value.
                meters_below_surface = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the depth value.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field has either never been set, or has set to an invalid value.</value>
        public double DepthTimestamp
        {
            // Returned as stored. The caller decides whether the depth is still current.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetDepthTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the depth in meters below the surface.
        /// </summary>
        /// <param name="meters_below_surface">Meters below surface.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetDepth(float meters_below_surface)
        {
            // Forwarded unchanged as meters below the surface.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetDepth(_handle, meters_below_surface);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the vehicle's altitude (height above the sea floor).
        /// </summary>
        /// <value>The altitude in meters.</value>
        /// <exception cref="SdkException">Thrown if the altitude is invalid or a SDK  error occurred.</exception>
        public float Altitude
        {
            // Meters above the sea floor, as a float. Any nonzero return throws.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float meters_above_bottom;
                int ret = NativeMethods.BVTNavData_GetAltitude (_handle, out meters_above_bottom);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return meters_above_bottom;
            }
        }

        /// <summary>
        /// Tries to get the current altitude.
        /// </summary>
        /// <returns><code lang="cs">true</code> if valid data was read, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="meters_above_bottom">Meters above bottom.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetAltitude(out float meters_above_bottom)
        {
            // Same native getter as Altitude. Failure gives false.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetAltitude (_handle, out meters_above_bottom);

            GC.KeepAlive (this);

            if (ret != 0) {
                // Reset to 0 on failure. An altitude of 0 on the bottom is a real reading, so use
                // the return value.
                meters_above_bottom = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the altitude value.
        /// </summary>
        /// <value>BVT_INVALIDDATA if the field is not set, or not set to a valid number, BVT_VALIDTIMESTAMP otherwise.</value>
        public double AltitudeTimestamp
        {
            // Returned as stored, with no check against BVT_INVALIDTIME in the wrapper.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetAltitudeTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the vehicle's altitude (height above the sea floor).
        /// </summary>
        /// <param name="meters_above_bottom">Meters above bottom.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetAltitude(float meters_above_bottom)
        {
            // Forwarded unchanged as meters above the bottom.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetAltitude (_handle, meters_above_bottom);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the vehicle's heading in degrees relative to true north.
        /// </summary>
        /// <exception cref="SdkException">Thrown if the heading is invalid or a SDK  error occurred.</exception>
        public float Heading
        {
            // Degrees relative to true north, as a float. Any nonzero return throws.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float degrees_true;
                int ret = NativeMethods.BVTNavData_GetHeading (_handle, out degrees_true);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return degrees_true;
            }
        }

        /// <summary>
        /// Tries to get the current heading.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the read data is valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="degrees_true">Degrees true.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetHeading(out float degrees_true)
        {
            // Same native getter as Heading. Only disposal throws.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetHeading (_handle, out degrees_true);

            GC.KeepAlive (this);

            if (ret != 0) {
                // 0 is due north, a real heading, so only the return value tells whether the read
                // succeeded.
                degrees_true = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the heading value.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field has either never been set, or has set to an invalid value.</value>
        public double HeadingTimestamp
        {
            // Returned as stored, even for an unset or expired heading.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetHeadingTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the vehicle's heading in degrees relative to true north.
        /// </summary>
        /// <param name="degrees_true">Heading in degrees relative to true north.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetHeading(float degrees_true)
        {
            // Forwarded unchanged. No wrapping into 0–360 happens in the wrapper.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetHeading (_handle, degrees_true);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the vehicle's horizontal velocity in meters per second.
        /// </summary>
        /// <exception cref="SdkException">Thrown if the heading velocity is invalid or a SDK  error occurred.</exception>
        public float HeadingVelocity
        {
            // Meters per second, as a float. This is its own field, separate from SpeedOverGround,
            // with its own timestamp.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float meters_per_second;
                int ret = NativeMethods.BVTNavData_GetHeadingVelocity (_handle, out meters_per_second);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return meters_per_second;
            }
        }

        /// <summary>
        /// Tries to get the heading velocity.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the read data was valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="meters_per_second">Velocity in meters per second.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetHeadingVelocity(out float meters_per_second)
        {
            // Same native getter as HeadingVelocity. Failure gives false.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetHeadingVelocity (_handle, out meters_per_second);

            GC.KeepAlive (this);

            if (ret != 0) {
                // A stationary vehicle reads 0 too. Check the return value.
                meters_per_second = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the heading velocity.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the value is not set or is set to an invalid number.</value>
        public double HeadingVelocityTimestamp
        {
            // Returned as stored. The wrapper does not interpret it.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetHeadingVelocityTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the vehicle's horizontal velocity in meters per second.
        /// </summary>
        /// <param name="meters_per_second">Velocity in meters per second.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetHeadingVelocity(float meters_per_second)
        {
            // Forwarded unchanged as meters per second.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetHeadingVelocity (_handle, meters_per_second);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the vehicle's course over ground, in degrees relative to true north
        /// </summary>
        /// <exception cref="SdkException">Thrown if the course over ground is invalid or a SDK  error occurred.</exception>
        public float CourseOverGround
        {
            // Degrees relative to true north, as a float. This is a separate field from Heading,
            // with its own timestamp.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float degrees_true;
                int ret = NativeMethods.BVTNavData_GetCourseOverGround (_handle, out degrees_true);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return degrees_true;
            }
        }

        /// <summary>
        /// Tries to read the course over ground in degrees relative to true north.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the read value is valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="degrees_true">Course over ground in degrees relative to true north.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetCourseOverGround(out float degrees_true)
        {
            // Same native getter as CourseOverGround. Only disposal throws.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetCourseOverGround (_handle, out degrees_true);

            GC.KeepAlive (this);

            if (ret != 0) {
                // 0 is a real course (due north), so the return value is the only signal of
                // success.
                degrees_true = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the course over ground.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field is not set, or set to a non-valid value.</value>
        public double CourseOverGroundTimestamp
        {
            // Returned as stored. Callers judge freshness themselves.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetCourseOverGroundTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the course over ground in degrees relative to true north.
        /// </summary>
        /// <param name="degrees_true">Course over ground in degrees relative to true north.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetCourseOverGround(float degrees_true)
        {
            // Forwarded unchanged. Setting course leaves Heading untouched, since each has its own
            // setter.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetCourseOverGround (_handle, degrees_true);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the vehicle's speed over ground in meters per second.
        /// </summary>
        /// <exception cref="SdkException">Thrown if the speed is invalid or a SDK  error occurred.</exception>
        public float SpeedOverGround
        {
            // Meters per second, as a float. Any nonzero return throws.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float meters_per_second;
                int ret = NativeMethods.BVTNavData_GetSpeedOverGround (_handle, out meters_per_second);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return meters_per_second;
            }
        }

        /// <summary>
        /// Tries to get the speed over ground.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the data read was valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="meters_per_second">Speed in meters per second.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetSpeedOverGround(out float meters_per_second)
        {
            // Same native getter as SpeedOverGround. Failure gives false.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetSpeedOverGround (_handle, out meters_per_second);

            GC.KeepAlive (this);

            if (ret != 0) {
                // Reset to 0 on failure, which reads the same as a stopped vehicle.
                meters_per_second = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the speed over ground.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field is not set or is set to an  non-valid value.</value>
        public double SpeedOverGroundTimestamp
        {
            // Returned as stored, even when it marks the field as unset.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetSpeedOverGroundTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the vehicle's speed over ground in meters per second.
        /// </summary>
        /// <param name="meters_per_second">Speed in meters per second.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetSpeedOverGround(float meters_per_second)
        {
            // Forwarded unchanged as meters per second.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetSpeedOverGround (_handle, meters_per_second);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the vehicle's pitch angle in decimal degrees where up is negative.
        /// </summary>
        /// <exception cref="SdkException">Thrown if the pitch angle is invalid or a SDK  error occurred.</exception>
        public float PitchAngle
        {
            // Decimal degrees, as a float. Any nonzero return throws.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float degrees_bow_up;
                int ret = NativeMethods.BVTNavData_GetPitchAngle (_handle, out degrees_bow_up);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return degrees_bow_up;
            }
        }

        /// <summary>
        /// Tries to get the pitch angle in decimal degrees where up is negative.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the read data was valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="degrees_bow_up">Degrees where bow is up the nav object is positive, bow down is negative.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetPitchAngle(out float degrees_bow_up)
        {
            // Same native getter as PitchAngle. Only disposal throws.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetPitchAngle (_handle, out degrees_bow_up);

            GC.KeepAlive (this);

            if (ret != 0) {
                // Level trim reads 0 as well, so use the return value.
                degrees_bow_up = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the pitch angle.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field is not set or is set to a non-valid value.</value>
        public double PitchAngleTimestamp
        {
            // Returned as stored. It is not checked against BVT_INVALIDTIME here.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetPitchAngleTimestamp(_handle, out timestamp);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the vehicle's pitch angle in decimal degrees where up is negative.
        /// </summary>
        /// <param name="degrees_bow_up">Degrees where bow is up the nav object is positive, bow down is negative.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetPitchAngle(float degrees_bow_up)
        {
            // Forwarded unchanged. No sign or range adjustment happens in the wrapper.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetPitchAngle (_handle, degrees_bow_up);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets The vehicle's roll angle in decimal degrees where the starboard side is up.
        /// </summary>
        /// <exception cref="SdkException">Thrown if the roll angle is invalid or a SDK  error occurred.</exception>
        public float RollAngle
        {
            // Decimal degrees, as a float. Any nonzero return throws.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float degrees_port_up;
                int ret = NativeMethods.BVTNavData_GetRollAngle (_handle, out degrees_port_up);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return degrees_port_up;
            }
        }

        /// <summary>
        /// Tries to get the roll angle, with the starboard side up.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the read data was valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="degrees_port_up">Degrees starboard side is up is positive, port side is up is negative.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetRollAngle(out float degrees_port_up)
        {
            // Same native getter as RollAngle. Failure gives false.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetRollAngle (_handle, out degrees_port_up);

            GC.KeepAlive (this);

            if (ret != 0) {
                // An upright vehicle reads 0 too. Check the return value.
                degrees_port_up = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the roll angle field.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field is not set or is set to a non-valid value.</value>
        public double RollAngleTimestamp
        {
            // Returned as stored. The caller decides whether RollAngle is current.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetRollAngleTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the vehicle's roll angle in decimal degrees where the starboard side is up.
        /// </summary>
        /// <param name="degrees_port_up">Degrees starboard side is up is positive, port side is up is negative.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetRollAngle(float degrees_port_up)
        {
            // Forwarded unchanged. Any nonzero return throws.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetRollAngle (_handle, degrees_port_up);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the vehicle's yaw angle in decimal degrees where the bow is pointing towards the starboard side.
        /// </summary>
        /// <exception cref="SdkException">Thrown if the yaw angle is invalid or a SDK  error occurred.</exception>
        public float YawAngle
        {
            // Decimal degrees, as a float. This is separate from Heading, with its own timestamp.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float degrees_bow_to_starboard;
                int ret = NativeMethods.BVTNavData_GetYawAngle (_handle, out degrees_bow_to_starboard);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return degrees_bow_to_starboard;

            }
        }

        /// <summary>
        /// Tries to get the vehicle's yaw angle in decimal degrees where the bow is pointing towards the starboard side.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the read data was valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="degrees_bow_to_starboard">Degrees, where if the bow is pointing towards the starboard side, the value is positive.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetYawAngle(out float degrees_bow_to_starboard)
        {
            // Same native getter as YawAngle. Only disposal throws.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetYawAngle (_handle, out degrees_bow_to_starboard);

            GC.KeepAlive (this);

            if (ret != 0) {
                // Reset to 0 on failure, which is also a real yaw. Rely on the return value.
                degrees_bow_to_starboard = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the yaw angle field.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field has never been set or is set to a invalid value.</value>
        public double YawAngleTimestamp
        {
            // Returned as stored, even for an unset field.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetYawAngleTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the vehicle's yaw angle in decimal degrees where the bow is pointing towards the starboard side
        /// </summary>
        /// <param name="degrees_bow_to_starboard">Degrees, where if the bow is pointing towards the starboard side, the value is positive.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetYawAngle(float degrees_bow_to_starboard)
        {
            // Forwarded unchanged. Any nonzero return throws.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetYawAngle (_handle, degrees_bow_to_starboard);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the vehicle's pitch angle rate in positive degrees per second when the bow is pitching towards the water.
        /// </summary>
        public float PitchRate
        {
            // Degrees per second, as a float. Any nonzero return throws.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float degrees_per_second;
                int ret = NativeMethods.BVTNavData_GetPitchRate (_handle, out degrees_per_second);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return degrees_per_second;

            }
        }

        /// <summary>
        /// Tries to get the pitch rate in positive degrees per second when the bow is pitching towards the water.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the read data was valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="degrees_per_second">Degrees per second.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetPitchRate(out float degrees_per_second)
        {
            // Same native getter as PitchRate. Failure gives false.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetPitchRate (_handle, out degrees_per_second);

            GC.KeepAlive (this);

            if (ret != 0) {
                degrees_per_second = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the pitch rate.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field has never been set or set to an invalid value.</value>
        public double PitchRateTimestamp
        {
            // Returned as stored. It is separate from the PitchAngle timestamp.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetPitchRateTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the vehicle's pitch angle rate in positive degrees per second when the bow is pitching towards the water.
        /// </summary>
        /// <param name="degrees_per_second">Degrees per second.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetPitchRate(float degrees_per_second)
        {
            // Forwarded unchanged as degrees per second.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetPitchRate (_handle, degrees_per_second);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the vehicle's roll rate in positive degrees per second when the starboard side is coming up.
        /// </summary>
        public float RollRate
        {
            // Degrees per second, as a float. Any nonzero return throws.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float degrees_per_second;
                int ret = NativeMethods.BVTNavData_GetRollRate (_handle, out degrees_per_second);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return degrees_per_second;
            }
        }
        /// <summary>
        /// Tries to get the vehicle's roll rate in positive degrees per second when the starboard side is coming up.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the read data was valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="degrees_per_second">Degrees per second.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetRollRate(out float degrees_per_second)
        {
            // Same native getter as RollRate. Only disposal throws.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetRollRate (_handle, out degrees_per_second);

            GC.KeepAlive (this);

            if (ret != 0) {
                degrees_per_second = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the roll rate field.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field has never been set or is set to a invalid value.</value>
        public double RollRateTimestamp
        {
            // Returned as stored, with no validity check here.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetRollRateTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the vehicle's roll rate in positive degrees per second when the starboard side is coming up.
        /// </summary>
        /// <param name="degrees_per_second">Degrees per second.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetRollRate(float degrees_per_second)
        {
            // Forwarded unchanged as degrees per second.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetRollRate (_handle, degrees_per_second);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }
        /// <summary>
        /// Gets the vehicle's yaw angle rate in positive degrees per second when the bow is pointing towards the starboard side.
        /// </summary>
        public float YawRate
        {
            // Degrees per second, as a float. Any nonzero return throws.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float degrees_per_second;
                int ret = NativeMethods.BVTNavData_GetYawRate (_handle, out degrees_per_second);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return degrees_per_second;
            }
        }
        /// <summary>
        /// Tries to get the vehicle's yaw angle rate in positive degrees per secondwhen the bow is pointing towards the starboard side.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the read data was valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="degrees_per_second">Degrees per second.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetYawRate(out float degrees_per_second)
        {
            // Same native getter as YawRate. Failure gives false.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetYawRate (_handle, out degrees_per_second);

            GC.KeepAlive (this);

            if (ret != 0) {
                degrees_per_second = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the yaw rate.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field has never been set or is set to a invalid value.</value>
        public double YawRateTimestamp
        {
            // Returned as stored. It is separate from the YawAngle timestamp.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetYawRateTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the vehicle's yaw angle rate in positive degrees per secondwhen the bow is pointing towards the starboard side.
        /// </summary>
        /// <param name="degrees_per_second">Degrees per second.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetYawRate(float degrees_per_second)
        {
            // Forwarded unchanged as degrees per second.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetYawRate (_handle, degrees_per_second);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }
        /// <summary>
        /// Gets the vehicle's X (red) accelerometer in positive milligravity when the vehicle is accelerating towards the starboard side.
        /// </summary>
        public float AccelerationX
        {
            // Milligravity, as a float. Each axis is its own field with its own timestamp.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float accel_mg;
                int ret = NativeMethods.BVTNavData_GetAccelerationX (_handle, out accel_mg);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return accel_mg;
            }
        }
        /// <summary>
        /// Tries to get the vehicle's X (red) accelerometer in positive milligravity when the vehicle is accelerating towards the starboard side.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the read data was valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="accel_mg">Milligravity.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetAccelerationX(out float accel_mg)
        {
            // Same native getter as AccelerationX. Only disposal throws.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetAccelerationX (_handle, out accel_mg);

            GC.KeepAlive (this);

            if (ret != 0) {
                accel_mg = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the X accellerometer.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field has never been set or is set to a invalid value.</value>
        public double AccelerationXTimestamp
        {
            // Returned as stored. It covers the X axis only.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetAccelerationXTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the vehicle's X (red) accelerometer in positive milligravity when the vehicle is accelerating towards the starboard side.
        /// </summary>
        /// <param name="accel_mg">Milligravity.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetAccelerationX(float accel_mg)
        {
            // Only the X axis is set. Y and Z keep their own values and timestamps.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetAccelerationX (_handle, accel_mg);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the vehicle's Y (green) accelerometer in positive milligravity when the vehicle is accelerating towards the port side.
        /// </summary>
        public float AccelerationY
        {
            // Milligravity, as a float. Any nonzero return throws.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float accel_mg;
                int ret = NativeMethods.BVTNavData_GetAccelerationY (_handle, out accel_mg);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return accel_mg;
            }
        }
        /// <summary>
        /// Tries to get the vehicle's Y (green) accelerometer in positive milligravity when the vehicle is accelerating towards the port side.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the read data was valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="accel_mg">Milligravity.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetAccelerationY(out float accel_mg)
        {
            // Same native getter as AccelerationY. Failure gives false.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetAccelerationY (_handle, out accel_mg);

            GC.KeepAlive (this);

            if (ret != 0) {
                accel_mg = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the Y accellerometer.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field has never been set or is set to a invalid value.</value>
        public double AccelerationYTimestamp
        {
            // Returned as stored. It covers the Y axis only.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetAccelerationYTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the vehicle's Y (green) accelerometer in positive milligravity when the vehicle is accelerating towards the port side.
        /// </summary>
        /// <param name="accel_mg">Milligravity.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetAccelerationY(float accel_mg)
        {
            // Only the Y axis is set.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetAccelerationY (_handle, accel_mg);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }
        /// <summary>
        /// Gets the vehicle's Z (blue) accelerometer in positive milligravity when the vehicle is accelerating towards the surface.
        /// </summary>
        public float AccelerationZ
        {
            // Milligravity, as a float. Any nonzero return throws.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                float accel_mg;
                int ret = NativeMethods.BVTNavData_GetAccelerationZ (_handle, out accel_mg);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return accel_mg;
            }
        }
        /// <summary>
        /// Tries to get the vehicle's Z (blue) accelerometer in positive milligravity when the vehicle is accelerating towards the surface.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the read data was valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="accel_mg">Milligravity.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetAccelerationZ(out float accel_mg)
        {
            // Same native getter as AccelerationZ. Only disposal throws.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetAccelerationZ (_handle, out accel_mg);

            GC.KeepAlive (this);

            if (ret != 0) {
                accel_mg = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the Z accellerometer.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field has never been set or is set to a invalid value.</value>
        public double AccelerationZTimestamp
        {
            // Returned as stored. It covers the Z axis only.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetAccelerationZTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the vehicle's Z (blue) accelerometer in positive milligravity when the vehicle is accelerating towards the surface.
        /// </summary>
        /// <param name="accel_mg">Milligravity.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetAccelerationZ(float accel_mg)
        {
            // Only the Z axis is set.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetAccelerationZ (_handle, accel_mg);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }
        /// <summary>
        /// Gets the sonar offset North in meters.
        /// </summary>
        public double OffsetNorth
        {
            // A double, like Latitude and Longitude, since OffsetIsFromLatLongFlag can make the
            // offsets degrees rather than meters.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                double meters;
                int ret = NativeMethods.BVTNavData_GetOffsetNorth (_handle, out meters);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return meters;
            }
        }
        /// <summary>
        /// Tries to get the sonar offset north in meters.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the read data was valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="meters">Meters.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetOffsetNorth(out double meters)
        {
            // Same native getter as OffsetNorth. Failure gives false.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetOffsetNorth (_handle, out meters);

            GC.KeepAlive (this);

            if (ret != 0) {
                // A zero offset is a valid setting, so only the return value shows whether the
                // read succeeded.
                meters = 0d;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp of the sonar offset in meters north field
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field has never been set or is set to a invalid value.</value>
        public double OffsetNorthTimestamp
        {
            // Returned as stored, even when it marks the field as unset.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetOffsetNorthTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the sonar offset North in meters.
        /// </summary>
        /// <param name="meters">Meters.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetOffsetNorth(double meters)
        {
            // Forwarded unchanged. The unit it is read in depends on OffsetIsFromLatLongFlag,
            // which is set separately.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetOffsetNorth(_handle, meters);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }
        /// <summary>
        /// Gets the sonar offset East in meters
        /// </summary>
        public double OffsetEast
        {
            // A double, for the same reason as OffsetNorth. Any nonzero return throws.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                double meters;
                int ret = NativeMethods.BVTNavData_GetOffsetEast (_handle, out meters);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return meters;
            }
        }
        /// <summary>
        /// Tries to get the sonar offset in meters east.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the read data was valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="meters">Meters.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetOffsetEast(out double meters)
        {
            // Same native getter as OffsetEast. Only disposal throws.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetOffsetEast (_handle, out meters);

            GC.KeepAlive (this);

            if (ret != 0) {
                meters = 0d;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp of the sonar offset the east field
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field has never been set or is set to a invalid value.</value>
        public double OffsetEastTimestamp
        {
            // Returned as stored. It is separate from the OffsetNorth timestamp.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetOffsetEastTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the sonar offset East in meters
        /// </summary>
        /// <param name="meters">Meters.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetOffsetEast(double meters)
        {
            // Forwarded unchanged. Its unit follows OffsetIsFromLatLongFlag.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetOffsetEast (_handle, meters);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }
        /// <summary>
        /// Gets the flag determining whether <code lang="cs">OffsetNorth</code> and <code lang="cs">OffsetEast</code> are in degrees latitude and longitude.
        /// </summary>
		/// <exception cref="SdkException">Thrown if the offset setting cannot be read.</exception>
        public int OffsetIsFromLatLongFlag
        {
            // Returned as the raw int the native side stores, not converted to bool. Any nonzero
            // int should be treated as set.
            get {
                if (_disposed)
                    throw new ObjectDisposedException ("BVTNavData");

                int is_true;
                int ret = NativeMethods.BVTNavData_GetOffsetIsFromLatLongFlag (_handle, out is_true);

                GC.KeepAlive (this);

                if (ret != 0)
                    throw new SdkException (ret);

                return is_true;
            }
        }
        /// <summary>
        /// Tries to get the lat-long set flag.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the read data is valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="is_true">Is true.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetOffsetIsFromLatLongFlag(out int is_true)
        {
            // Same native getter as OffsetIsFromLatLongFlag. Failure gives false.
            if (_disposed)
                throw new ObjectDisposedException ("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetOffsetIsFromLatLongFlag (_handle, out is_true);

            GC.KeepAlive (this);

            if (ret != 0) {
                // 0 also means the flag is off, so read is_true only when the method returns true.
                is_true = 0;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for lat-long set flag.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field has never been set or is set to a invalid value.</value>
        public double OffsetIsFromLatLongFlagTimestamp
        {
            // Returned as stored. It is separate from the offset timestamps.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetOffsetIsFromLatLongFlagTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the flag determining whether <code lang="cs">OffsetNorth</code> and <code lang="cs">OffsetEast</code> are in degrees latitude and longitude.
        /// </summary>
        /// <param name="is_true">Is true.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public void SetOffsetIsFromLatLongFlag(int is_true)
        {
            // Any int is forwarded. The wrapper does not normalise it to 0 or 1.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetOffsetIsFromLatLongFlag (_handle, is_true);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }
        /// <summary>
        /// Gets the user nav string.
        /// </summary>
        /// <value>The user nav string.</value>
        public string UserNavString
        {
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                // A new buffer on every read, so text left from an earlier call can never leak
                // into this one.
                byte[] navString = new byte[256];
                // Telling the native side it has 255 bytes, one fewer than the 256 allocated,
                // leaves the last byte alone. A new array starts zeroed, so if the native call
                // keeps to the stated size, a terminating zero is still there for the UTF-8 decode
                // even when all 255 bytes are filled.
                int bufferLength = navString.Length - 1;
                // The reply can hold at most 255 bytes of text. Longer text cannot come back whole
                // through this buffer.
                int ret = NativeMethods.BVTNavData_GetUserNavString(_handle, navString, bufferLength);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                // Decodes the buffer as UTF-8, the same encoding SetUserNavString uses when
                // storing, so text round-trips through the native object unchanged.
                return InteropHelpers.Utf8ToString(navString);
            }
        }
        /// <summary>
        /// Gets the timestamp for the user nav string.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field has never been set or is set to a invalid value.</value>
        public double UserNavStringTimestamp
        {
            // Returned as stored. It is compared against BVT_INVALIDTIME by the caller.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetUserNavStringTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }
        /// <summary>
        /// Sets the user nav string.
        /// </summary>
        /// <param name="string_in">String in.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetUserNavString(string string_in)
        {
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            // The string is converted to UTF-8 bytes before the call, and those bytes are what the
            // native side stores. The getter decodes them back with the matching UTF-8 helper.
            int ret = NativeMethods.BVTNavData_SetUserNavString(_handle, InteropHelpers.StringToUtf8Ptr(string_in));

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the returned value of the source.
        /// </summary>
        /// <value>The source.</value>
        public string Source
        {
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                byte[] source_string = new byte[256];
                // Same sizing rule as the user nav string: 255 of the 256 bytes are offered, so
                // the final zero byte stays as a terminator.
                int source_string_length = source_string.Length - 1;
                // At most 255 bytes of the source text come back here, whatever SourceLength
                // reports.
                int ret = NativeMethods.BVTNavData_GetSource(_handle, source_string, source_string_length);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                // Decoded as UTF-8 to match SetSource.
                return InteropHelpers.Utf8ToString(source_string);
            }
        }

        /// <summary>
        /// Gets the length of the source.
        /// </summary>
        /// <value>The length of the source.</value>
        /// <exception cref="SdkException">Thrown if the source string length wasn't able to be read.</exception>
        public int SourceLength
        {
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                int source_string_length;

                // Reported by the native side as is. Source always reads through its fixed
                // 255-byte window, whatever this value says.
                int ret = NativeMethods.BVTNavData_GetSourceLength(_handle, out source_string_length);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return source_string_length;
            }
        }

        /// <summary>
        /// Gets the timestamp for the source.
        /// </summary>
        /// <value>The timestamp.</value>
        /// <exception cref="SdkException">Thrown if the source timestamp was not able to be read.</exception>
        public double SourceTimestamp
        {
            // Returned as stored. An unset marker is not turned into an exception.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetSourceTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the source.
        /// </summary>
        /// <param name="source_string">Source string.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetSource(string source_string)
        {
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            // Converted to UTF-8 bytes before the call. Source decodes the stored bytes the same
            // way, reading at most 255 of them.
            int ret = NativeMethods.BVTNavData_SetSource(_handle, InteropHelpers.StringToUtf8Ptr(source_string));

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the UTM longitude zone.
        /// </summary>
        /// <value>The UTM longitude zone.</value>
        public string UTMLongitudeZone
        {
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                byte[] zone = new byte[256];
                // Offers 255 of the 256 bytes, keeping the zeroed final byte as a terminator for
                // the decode below.
                int bufLength = zone.Length - 1;
                int ret = NativeMethods.BVTNavData_GetUTMLongitudeZone(_handle, zone, bufLength);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                // Decoded as UTF-8 to match SetUTMLongitudeZone.
                return InteropHelpers.Utf8ToString(zone);
            }
        }

        /// <summary>
        /// Gets the UTM longitude zone timestamp.
        /// </summary>
        /// <value>The UTM longitude zone timestamp.</value>
        public double UTMLongitudeZoneTimestamp
        {
            // Returned as stored. The caller decides whether the zone text is current.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetUTMLongitudeZoneTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the UTM longitude zone.
        /// </summary>
        /// <param name="zone_string">Zone string.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetUTMLongitudeZone(string zone_string)
        {
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            // Converted to UTF-8 bytes before the call. UTMLongitudeZone reads it back through a
            // 255-byte buffer.
            int ret = NativeMethods.BVTNavData_SetUTMLongitudeZone(_handle, InteropHelpers.StringToUtf8Ptr(zone_string));

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Sets the heave.
        /// </summary>
        /// <param name="heave_in_meters">Heave in meters.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetHeave(float heave_in_meters)
        {
            // Meters, as a float, forwarded unchanged. Any nonzero return throws.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetHeave(_handle, heave_in_meters);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        /// <summary>
        /// Gets the timestamp for the heave.
        /// </summary>
        /// <value>The heave timestamp.</value>
        public double HeaveTimestamp
        {
            // Returned as stored. It is separate from the Depth and Height timestamps.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetHeaveTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Gets the heave in meters.
        /// </summary>
        /// <value>The heave.</value>
        /// <exception cref="SdkException">Thrown if the heave value was not able to be read.</exception>
        public float Heave
        {
            // Meters, as a float. Any nonzero return throws.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                float heave_in_meters;
                int ret = NativeMethods.BVTNavData_GetHeave(_handle, out heave_in_meters);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return heave_in_meters;
            }
        }

        /// <summary>
        /// Tries to get the heave in meters.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the heave data was valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="heave_in_meters">Heave in meters.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetHeave(out float heave_in_meters)
        {
            // Same native getter as Heave. Only disposal throws.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetHeave(_handle, out heave_in_meters);

            GC.KeepAlive(this);

            if (ret != 0) {
                // Zero heave is a real reading, so rely on the return value.
                heave_in_meters = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the nav time.
        /// </summary>
        /// <value>The nav time.</value>
        /// <remarks>
        /// contains a value from some navigation or timing source that represents the propagation roundtrip
        /// time for an acoustic wave made using comms; or in the case of an acoustic ping-response sequence, the
        /// time between when a PING command was generated and when the response arrived; also can be a reference time, can be clockmaster source.
        /// </remarks>
        public double NavTime
        {
            // Seconds, as a double. The value is itself a time, and its own timestamp is read
            // separately through NavTimeTimestamp.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double seconds;
                int ret = NativeMethods.BVTNavData_GetNavTime(_handle, out seconds);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return seconds;
            }
        }

        /// <summary>
        /// Tries to get the nav time.
        /// </summary>
        /// <returns><code lang="cs">true</code> if the nav time value was valid, <code lang="cs">false</code> otherwise.</returns>
        /// <param name="seconds">Seconds.</param>
        /// <exception cref="SdkException">A SDK error occurred.</exception>
        public bool TryGetNavTime(out double seconds)
        {
            // Same native getter as NavTime. Failure gives false.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_GetNavTime(_handle, out seconds);

            GC.KeepAlive(this);

            if (ret != 0) {
                // Reset to 0 on failure. Only the return value distinguishes this from a stored 0.
                seconds = 0d;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the timestamp for the nav time.
        /// </summary>
        /// <value>The timestamp, or BVT_INVALIDDATA if the field has never been set or is set to an non-valid value.</value>
        public double NavTimeTimestamp
        {
            // Returned as stored. It is distinct from the NavTime value itself.
            get {
                if (_disposed)
                    throw new ObjectDisposedException("BVTNavData");

                double timestamp;
                int ret = NativeMethods.BVTNavData_GetNavTimeTimestamp(_handle, out timestamp);

                GC.KeepAlive(this);

                if (ret != 0)
                    throw new SdkException(ret);

                return timestamp;
            }
        }

        /// <summary>
        /// Sets the nav time.
        /// </summary>
        /// <param name="sec">Seconds.</param>
        /// <exception cref="SdkException">A SDK error occurred. Setting an already set value does not throw.</exception>
        public void SetNavTime(double sec)
        {
            // Forwarded unchanged in seconds. Any nonzero return throws.
            if (_disposed)
                throw new ObjectDisposedException("BVTNavData");

            int ret = NativeMethods.BVTNavData_SetNavTime(_handle, sec);

            GC.KeepAlive(this);

            if (ret != 0)
                throw new SdkException(ret);
        }

        #region Native Methods

        /// <summary>
        /// Exposes the wrapped handle to other NavData instances for Clone, CloneFrom and Merge. It
        /// does not check _disposed, so reading it from a disposed wrapper yields a destroyed
        /// handle.
        /// </summary>
        internal HandleRef Handle
        {
            get { return _handle; }
        }

        /// <summary>
        /// Raw entry points into the zalvenor4 library, all using the Cdecl convention. Each int
        /// return is a status code where 0 means success, which is how every wrapper above
        /// interprets it.
        /// </summary>
        static class NativeMethods
        {
			//! @fn BVTNavData()
            //!  Constructor
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr BVTNavData_Create();

            /// <summary>
            /// Declared to return a pointer, which Dispose ignores.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr BVTNavData_Destroy(HandleRef obj);

            /// <summary>
            /// Used only by the deprecated Clone.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_Clone(HandleRef obj, HandleRef navdata_to_clone);
            /// <summary>
            /// Same parameter shape as BVTNavData_Clone; CloneFrom uses this one.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_CloneFrom(HandleRef obj, HandleRef navdata_to_clone);

			//! @fn BVTReturnCode clear ()
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_Clear(HandleRef obj);
			//! @fn bool isEmpty ()
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_IsEmpty(HandleRef obj, out int empty);
			//! @fn BVTReturnCode merge (BVTNavData *other)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_Merge(HandleRef obj, HandleRef other);
			//! @fn BVTReturnCode clearStaleFields (double timestamp, int *cleared_field_count)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_ClearStaleFields(HandleRef obj, double timestamp, out int remainingFieldCount);
			//! @fn BVTReturnCode getTimespan (double *start, double *stop)

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetTimespan(HandleRef obj, out double start, out double stop);

			//! @fn BVTReturnCode getLatitude (double* degrees)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetLatitude(HandleRef obj, out double degrees);
			//! @fn BVTReturnCode getLatitudeTimestamp (double *degrees)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetLatitudeTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setLatitude (double latitude)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetLatitude(HandleRef obj, double degrees);
			//! @fn BVTReturnCode getLongitude (double *degrees)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetLongitude(HandleRef obj, out double degrees);
			//! @fn BVTReturnCode getLongitudeTimestamp (double *timestamp)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetLongitudeTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setLongitude (double longitude)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetLongitude(HandleRef obj, double degrees);

			//! @fn BVTReturnCode getHorizontalPrecisionError (float *hpe_meters)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetHorizontalPrecisionError(HandleRef obj, out float error_meters);
			//! @fn BVTReturnCode getHorizontalPrecisionErrorTimestamp (double *timestamp)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetHorizontalPrecisionErrorTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setHorizontalPrecisionError (float hpe_meter)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetHorizontalPrecisionError(HandleRef obj, float error_meters);

			//! @fn BVTReturnCode getHeight (float *height)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetHeight(HandleRef obj, out float meters_above_geoid);
			//! @fn BVTReturnCode getHightTimestamp (double *timestamp)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetHeightTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setHeight (float height)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetHeight(HandleRef obj, float meters_above_geoid);

			//! @fn BVTReturnCode getVerticalPrecisionError (float *vpe_meters)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetVerticalPrecisionError(HandleRef obj, out float error_meters);
			//! @fn BVTReturnCode getVerticalPrecisionErrorTimestamp (double *timestampl)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetVerticalPrecisionErrorTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setVerticalPrecisionError (float vpe_meters)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetVerticalPrecisionError(HandleRef obj, float error_meters);

			//! @fn BVTReturnCode getDepth (float *depth)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetDepth(HandleRef obj, out float meters_below_surface);
			//! @fn BVTReturnCode getDepthTimestamp (double *timestamp)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetDepthTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setDepth (float depth)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetDepth(HandleRef obj, float meters_below_surface);

			//! @fn BVTReturnCode getAltitude (float *altitude)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetAltitude(HandleRef obj, out float meters_above_bottom);
			//! @fn BVTReturnCode getAltitudeTimestamp (double *altitude)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetAltitudeTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setAltitude (float altitude)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetAltitude(HandleRef obj, float meters_above_bottom);

			//! @fn BVTReturnCode getHeading (float *heading)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetHeading(HandleRef obj, out float degrees_true);
			//! @fn BVTReturnCode getHeadingTimestamp (double *heading)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetHeadingTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setHeading (float heading)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetHeading(HandleRef obj, float degrees_true);

			//! @fn BVTReturnCode getHeadingVelocity (float *heading_velocity)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetHeadingVelocity(HandleRef obj, out float meters_per_second);
			//! @fn BVTReturnCode getHeadingVelocityTimestamp (double *heading_velocity)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetHeadingVelocityTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setHeadingVelocity (float heading_velocity)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetHeadingVelocity(HandleRef obj, float meters_per_second);

			//! @fn BVTReturnCode getCourseOverGround (float *heading)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetCourseOverGround(HandleRef obj, out float degrees_true);
			//! @fn BVTReturnCode getCourseOverGroundTimestamp (double *heading)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetCourseOverGroundTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setCourseOverGround (float heading)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetCourseOverGround(HandleRef obj, float degrees_true);

			//! @fn BVTReturnCode getSpeedOverGround (float *speed)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetSpeedOverGround(HandleRef obj, out float meters_per_second);
			//! @fn BVTReturnCode getSpeedOverGroundTimestamp (double *speed)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetSpeedOverGroundTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setSpeedOverGround (float speed)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetSpeedOverGround(HandleRef obj, float meters_per_second);

			//! @fn BVTReturnCode getPitchAngle (float *pitch_angle)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetPitchAngle(HandleRef obj, out float degrees_bow_up);
			//! @fn BVTReturnCode getPitchAngleTimestamp (double *pitch_angle)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetPitchAngleTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setPitchAngle (float pitch_angle)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetPitchAngle(HandleRef obj, float degrees_bow_up);

			//! @fn BVTReturnCode getRollAngle (float *roll_angle)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetRollAngle(HandleRef obj, out float degrees_port_up);
			//! @fn BVTReturnCode getRollAngleTimestamp (double *roll_angle)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetRollAngleTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setRollAngle (float roll_angle)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetRollAngle(HandleRef obj, float degrees_port_up);

			//! @fn BVTReturnCode getYawAngle (float *yaw_angle)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetYawAngle(HandleRef obj, out float degrees_bow_to_starboard);
			//! @fn BVTReturnCode getYawAngleTimestamp (double *yaw_angle)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetYawAngleTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setYawAngle (float yaw_angle)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetYawAngle(HandleRef obj, float degrees_bow_to_starboard);

			//! @fn BVTReturnCode getPitchRate (float *pitch_rate)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetPitchRate(HandleRef obj, out float degrees_per_second);
			//! @fn BVTReturnCode getPitchRateTimestamp (double *pitch_rate)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetPitchRateTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setPitchRate (float pitch_rate)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetPitchRate(HandleRef obj, float degrees_per_second);

			//! @fn BVTReturnCode getRollRate (float *roll_rate)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetRollRate(HandleRef obj, out float degrees_per_second);
			//! @fn BVTReturnCode getRollRateTimestamp (double *roll_rate)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetRollRateTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setRollRate (float roll_rate)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetRollRate(HandleRef obj, float degrees_per_second);

			//! @fn BVTReturnCode getYawRate (float *yaw_rate)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetYawRate(HandleRef obj, out float degrees_per_second);
			//! @fn BVTReturnCode getYawRateTimestamp (double *yaw_rate)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetYawRateTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setYawRate (float yaw_rate)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetYawRate(HandleRef obj, float degrees_per_second);

			//! @fn BVTReturnCode getAccelerationX (float *x_accel)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetAccelerationX(HandleRef obj, out float accel_mg);
			//! @fn BVTReturnCode getAccelerationXTimestamp (double *x_accel)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetAccelerationXTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setAccelerationX (float x_accel)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetAccelerationX(HandleRef obj, float accel_mg);

			//! @fn BVTReturnCode getAccelerationY (float *y_accel)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetAccelerationY(HandleRef obj, out float accel_mg);
			//! @fn BVTReturnCode getAccelerationYTimestamp (double *y_accel)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetAccelerationYTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setAccelerationY (float y_accel)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetAccelerationY(HandleRef obj, float accel_mg);

			//! @fn BVTReturnCode getAccelerationZ (float *z_accel)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetAccelerationZ(HandleRef obj, out float accel_mg);
			//! @fn BVTReturnCode getAccelerationZTimestamp (double *z_accel)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetAccelerationZTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setAccelerationZ (float z_accel)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetAccelerationZ(HandleRef obj, float accel_mg);

			//! @fn BVTReturnCode getOffsetNorth (double *offset)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetOffsetNorth(HandleRef obj, out double meters);
			//! @fn BVTReturnCode getOffsetNorthTimestamp (double *offset)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetOffsetNorthTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setOffsetNorth (double offset)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetOffsetNorth(HandleRef obj, double meters);

			//! @fn BVTReturnCode  getOffsetEast (double *offset)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetOffsetEast(HandleRef obj, out double meters);
			//! @fn BVTReturnCode getOffsetEastTimestamp (double *offset)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetOffsetEastTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setOffsetEast (double offset)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetOffsetEast(HandleRef obj, double meters);

			//! @fn BVTReturnCode getOffsetIsFromLatLongFlag (int *is_true)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetOffsetIsFromLatLongFlag(HandleRef obj, out int is_true);
			//! @fn BVTReturnCode getOffsetIsFromLatLongFlagTimestamp (double *is_true)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetOffsetIsFromLatLongFlagTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setOffsetIsFromLatLongFlag (int is_true)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetOffsetIsFromLatLongFlag(HandleRef obj, int is_true);

			//! @fn BVTReturnCode getUserNavString (char *string_out)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetUserNavString(HandleRef obj, byte[] navString, int bufferLength);
			//! @fn BVTReturnCode getUserNavStringTimestamp (double *usernavstring)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetUserNavStringTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setUserNavString (char *string_in)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetUserNavString(HandleRef obj, byte[] string_in);

			//! @fn BVTReturnCode getSource(char *pSourceString, int size)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetSource(HandleRef obj, byte[] source_string, int source_string_length);
			//! @fn BVTReturnCode getSourceLength(int *size)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetSourceLength(HandleRef obj, out int source_string_length);
			//! @fn BVTReturnCode getSourceTimestamp(double *source)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetSourceTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setSource(char *pSource)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetSource(HandleRef obj, byte[] source_string);

			//! @fn BVTReturnCode getUTMLongitudeZone (char *utmString)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetUTMLongitudeZone(HandleRef obj, byte[] zone, int bufLength);
			//! @fn BVTReturnCode getUTMLongitudeZoneTimestamp (double *utmTimestamp)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetUTMLongitudeZoneTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode setUTMLongitudeZone (char *utm_string)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetUTMLongitudeZone(HandleRef obj, byte[] zone_string);

			//! @fn BVTReturnCode setHeave (float heave)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetHeave(HandleRef obj, float heave_in_meters);
			//! @fn BVTReturnCode getHeaveTimestamp (double *timestamp)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetHeaveTimestamp(HandleRef obj, out double timestamp);
			//! @fn BVTReturnCode getHeave (float *heave)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetHeave(HandleRef obj, out float heave_in_meters);

			//! @fn BVTReturnCode getNavTime (double *nav_time)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetNavTime(HandleRef obj, out double seconds);

			//! @fn BVTReturnCode getNavTimestamp (double *nav_time)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_GetNavTimeTimestamp(HandleRef obj, out double timestamp);

			//! @fn BVTReturnCode setNavTime (double nav_time)
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int BVTNavData_SetNavTime(HandleRef obj, double sec);
        }

        #endregion
    }
}
