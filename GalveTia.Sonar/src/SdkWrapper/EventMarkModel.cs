/*
 * Presents a ZALVENOR EventMark as a read-only IEventMark by forwarding each property to the
 * wrapped object, with an implicit conversion back to the EventMark.
 */
using System;
using GalveTia.Sonar.Interfaces;
using ZALVENOR;

namespace GalveTia.Sonar.SdkWrapper
{
    public sealed class EventMarkModel: IEventMark, IDisposable
    {
        readonly EventMark _Sdk;

        /// <summary>
        /// The constructor is internal, so only this assembly creates these, and it wraps an
        /// existing EventMark rather than creating one.
        /// </summary>
        internal EventMarkModel (EventMark sdk)
        {
            this._Sdk = sdk;
        }
        public static implicit operator EventMark (EventMarkModel model)
        {
            return model._Sdk;
        }

        #region Interface IEventMark Members

        public string KeyString
        {
            get { return _Sdk.KeyString; }
        }

        public int KeyStringLength
        {
            get { return _Sdk.KeyStringLength; }
        }

        public int PingNumber
        {
            get { return _Sdk.PingNumber; }
        }

        public string TextString
        {
            get { return _Sdk.TextString; }
        }

        public int TextStringLength
        {
            get { return _Sdk.TextStringLength; }
        }

        public double Timestamp
        {
            get { return _Sdk.Timestamp; }
        }
        /// <summary>
        /// This disposes the wrapped EventMark, which then must not be used through this object or
        /// through the conversion.
        /// </summary>
        public void Dispose ()
        {
            _Sdk.Dispose ();
        }

        #endregion
    }
}
