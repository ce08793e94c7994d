/*
 * Adapts a native navigation controller to the INavController interface by forwarding each member
 * straight to the wrapped instance, with no locking, validation or caching of its own. Navigation
 * results come back wrapped in new NavDataModel objects so callers only deal in INavData, and
 * Dispose releases the wrapped controller.
 */
using System;
using GalveTia.Sonar.Interfaces;
using ZALVENOR;

namespace GalveTia.Sonar.SdkWrapper
{
	/// <summary>
	/// Wrapper for the SDK NavController object. It provides native integration with C# and WPF.
	/// </summary>
	public sealed class NavControllerModel : INavController, IDisposable
	{
		/// <summary>
		/// Set once by the internal constructor and never replaced, so every call in this class
		/// reaches the same native controller.
		/// </summary>
		private readonly NavController _Sdk;

		internal NavControllerModel(NavController sdk)
		{
			_Sdk = sdk;
		}

        #region Implicit Cast

        /// <summary>
        /// Assign to native class directly instead of wrapper class
        /// </summary>
		public static implicit operator NavController(NavControllerModel model)
		{
			// Hands out the wrapped controller itself, so native code and this wrapper act on one
			// object, and disposing the wrapper disposes what this returned.
			return model._Sdk;
		}

        #endregion

        #region INavController Members

        public void disableAllMessages()
        {
            _Sdk.disableAllMessages();
        }

        public void enableAllMessages()
        {
            _Sdk.enableAllMessages();
        }

        public void enableChecksumTest(bool enable_checksum)
        {
            _Sdk.enableChecksumTest(enable_checksum);
        }

        public void enableMessage(int message_type)
        {
            _Sdk.enableMessage(message_type);
        }

        public INavData getNavData
        {
            // Each read builds a new NavDataModel around what the controller returns, so two reads
            // give two distinct wrapper objects.
            get { return new NavDataModel(_Sdk.getNavData); }
        }

        public INavData getNewMessage()
        {
            return new NavDataModel(_Sdk.getNewMessage());
        }

        public void Initialize(string port, uint BPS, int databits, int parity, int stopbits, int flowcontrol)
        {
            _Sdk.Initialize(port, BPS, databits, parity, stopbits, flowcontrol);
        }

        public bool isChecksumTestEnabled
        {
            get { return _Sdk.isChecksumTestEnabled; }
        }

        public bool isMessageEnabled(int message_type)
        {
            return _Sdk.isMessageEnabled(message_type);
        }

        public uint newMessageCount
        {
            get { return _Sdk.newMessageCount; }
        }

        public bool parseNMEA(string nmeaStr)
        {
            return _Sdk.parseNMEA(nmeaStr);
        }

        public void Start()
        {
            _Sdk.Start();
        }

        public void Stop()
        {
            _Sdk.Stop();
        }

        public int WaitTimeout
        {
            get
            {
                // The getter and setter map onto the controller's separate getWaitTimeout property
                // and setWaitTimeout method; no range check is done here.
                return _Sdk.getWaitTimeout;
            }
            set
            {
                _Sdk.setWaitTimeout( value);
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
		{
            _Sdk.Dispose();
		}
		
		#endregion
	}
}
