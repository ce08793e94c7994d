/*
 * Wraps a native navigation record so that each field is read as a Checked value that is either a
 * real reading or invalid, rather than a bare number. Most field getters share one pattern: call
 * the matching TryGet method and return its value on success or Validation.Invalid otherwise; the
 * setters forward to the matching Set method. NavControllerModel builds these wrappers around the
 * records it returns, while Clone builds one around a new record. Merge and the implicit cast
 * reach the native record of another wrapper directly, and Dispose releases it.
 */
using System;
using GalveTia.Sonar.Interfaces;
using GalveTia.Unit;
using ZALVENOR;

namespace GalveTia.Sonar.SdkWrapper
{
	/// <summary>
	/// This class wraps the ZALVENOR.NavData instance and presents it to C#
	/// in a way that integrates nicely with C#, WPF, and FusionRecords.
	/// </summary>
	internal sealed class NavDataModel : INavData, IDisposable
	{
        /// <summary>
        /// Comes either from the parameterless constructor or from the caller of the internal one;
        /// Dispose releases it in both cases.
        /// </summary>
        private readonly NavData _Sdk;

		public NavDataModel()
		{
		    // Starts from a new, separate native record; Clone depends on this to have a target
		    // for CloneFrom.
		    _Sdk = new NavData();
		}
		
		internal NavDataModel(NavData sdk)
		{
			// Takes the record as given, so the wrapper and whoever created the record act on the
			// same native object.
			_Sdk = sdk;
		}

        #region Implicit Cast

        /// <summary>
        /// Assign to native class directly instead of wrapper class
        /// </summary>
		public static implicit operator NavData(NavDataModel model)
		{
            // Returns the wrapped record itself, not a copy, so changes made through the native
            // object show up in this wrapper's properties.
            return model._Sdk;
        }

        #endregion

        #region INavData Members

        public void Clear()
        {
            _Sdk.Clear();
        }

        public int ClearStaleFields(double timeout)
        {
            // The timeout is passed through and the SDK's integer result is returned unchanged.
            return _Sdk.ClearStaleFields(timeout);
        }

        public INavData Clone()
        {
            // The copy gets its own native record, filled by CloneFrom from this one, so the
            // result is a different NavDataModel object.
            var model = new NavDataModel();
            model._Sdk.CloneFrom(_Sdk);
            return model;
        }

        public Checked<float> AccelerationX
        {
            get
            {
                float result;
                // TryGetAccelerationX reports whether the field holds a value; when it does not,
                // the getter returns Validation.Invalid, which becomes an invalid Checked<float>,
                // so a missing reading can be told apart from a real zero. Every Checked property
                // below follows this pattern.
                if (_Sdk.TryGetAccelerationX(out result))
                    return result;
                return Validation.Invalid;
            }
            // The Checked value is converted to float on the way to SetAccelerationX; the other
            // setters convert the same way.
            set { _Sdk.SetAccelerationX(value); }
        }

        public Checked<float> AccelerationY
        {
            get
            {
                float result;
                if (_Sdk.TryGetAccelerationY(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetAccelerationY(value); }
        }

        public Checked<float> AccelerationZ
        {
            get
            {
                float result;
                if (_Sdk.TryGetAccelerationZ(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetAccelerationZ(value); }
        }

        public Checked<float> Altitude
        {
            get
            {
                float result;
                if (_Sdk.TryGetAltitude(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetAltitude(value); }
        }

        public Checked<float> CourseOverGround
        {
            get
            {
                float result;
                if (_Sdk.TryGetCourseOverGround(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetCourseOverGround(value); }
        }

        public Checked<float> Depth
        {
            get
            {
                float result;
                if (_Sdk.TryGetDepth(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetDepth(value); }
        }

        public Checked<float> Heading
        {
            get
            {
                float result;
                if (_Sdk.TryGetHeading(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetHeading(value); }
        }

        public Checked<float> HeadingVelocity
        {
            get
            {
                float result;
                if (_Sdk.TryGetHeadingVelocity(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetHeadingVelocity(value); }
        }

        public Checked<float> Heave
        {
            get
            {
                float result;
                if (_Sdk.TryGetHeave(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetHeave(value); }
        }

        public Checked<float> Height
        {
            get
            {
                float result;
                if (_Sdk.TryGetHeight(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetHeight(value); }
        }

        public Checked<float> HorizontalPrecisionError
        {
            get
            {
                float result;
                if (_Sdk.TryGetHorizontalPrecisionError(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetHorizontalPrecisionError(value); }
        }

        public bool DataValid
        {
            // Reflects only the native IsEmpty flag, not whether any particular field below holds
            // a value; check each Checked property for that.
            get { return !_Sdk.IsEmpty; }
        }

        public Checked<double> Latitude
        {
            get
            {
                // Latitude, Longitude and the offsets use Checked<double> with the same TryGet
                // pattern, keeping double precision for coordinates.
                double result;
                if (_Sdk.TryGetLatitude(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetLatitude(value); }
        }

        public Checked<double> Longitude
        {
            get
            {
                double result;
                if (_Sdk.TryGetLongitude(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetLongitude(value); }
        }

        public Checked<double> TimeStamp
        {
            get 
            {
                // NavTime has no TryGet form here; an SdkException from reading it is taken as a
                // missing time stamp and returned as Validation.Invalid, while other exception
                // types still propagate to the caller.
                try { return _Sdk.NavTime; }
                catch (SdkException) { return Validation.Invalid; }
            }
            set { _Sdk.SetNavTime(value); }
        }

        public Checked<double> OffsetEast
        {
            get
            {
                double result;
                if (_Sdk.TryGetOffsetEast(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetOffsetEast(value); }
        }

        public bool OffsetIsFromLatLongFlag
        {
            get
            {
                var result = 0;
                // The Try call's return value is discarded, so the getter yields result != 0
                // whatever the call reports; unlike the Checked properties, an absent flag reads
                // the same as false.
                _Sdk.TryGetOffsetIsFromLatLongFlag(out result);
                return result != 0;
            }
            // Stored as an integer, 1 for true and 0 for false, matching the != 0 test in the
            // getter.
            set { _Sdk.SetOffsetIsFromLatLongFlag(value ? 1 : 0); }
        }

        public Checked<double> OffsetNorth
        {
            get
            {
                double result;
                if (_Sdk.TryGetOffsetNorth(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetOffsetNorth(value); }
        }

        public Checked<float> PitchAngle
        {
            get
            {
                float result;
                if (_Sdk.TryGetPitchAngle(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetPitchAngle(value); }
        }

        public Checked<float> PitchRate
        {
            get
            {
                float result;
                if (_Sdk.TryGetPitchRate(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetPitchRate(value); }
        }

        public Checked<float> RollAngle
        {
            get
            {
                float result;
                if (_Sdk.TryGetRollAngle(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetRollAngle(value); }
        }

        public Checked<float> RollRate
        {
            get
            {
                float result;
                if (_Sdk.TryGetRollRate(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetRollRate(value); }
        }

        public string Source
        {
            // Source and UserNavString are plain strings with no Checked wrapper, so there is no
            // invalid state to test for.
            get { return _Sdk.Source; }
            set { _Sdk.SetSource(value); }
        }

        public Checked<float> SpeedOverGround
        {
            get
            {
                float result;
                if (_Sdk.TryGetSpeedOverGround(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetSpeedOverGround(value); }
        }

        public string UserNavString
        {
            get { return _Sdk.UserNavString; }
            set { _Sdk.SetUserNavString(value); }
        }

        public Checked<float> VerticalPrecisionError
        {
            get
            {
                float result;
                if (_Sdk.TryGetVerticalPrecisionError(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetVerticalPrecisionError(value); }
        }

        public Checked<float> YawAngle
        {
            get
            {
                float result;
                if (_Sdk.TryGetYawAngle(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetYawAngle(value); }
        }

        public Checked<float> YawRate
        {
            get
            {
                float result;
                if (_Sdk.TryGetYawRate(out result))
                    return result;
                return Validation.Invalid;
            }
            set { _Sdk.SetYawRate(value); }
        }

        public void Merge(INavData data)
        {
            // Only a NavDataModel carries a native record to merge; for null or any other INavData
            // implementation the cast yields null and the call does nothing.
            var nav = data as NavDataModel;
            if (nav != null)
                _Sdk.Merge(nav._Sdk);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
		{
            // Releases the native record, including when it came from NavControllerModel or was
            // handed out through the implicit cast.
            _Sdk.Dispose();
		}

		#endregion
    }
}
