/*
 * Carries a native return code as an exception. It looks up the code's name and description
 * through Error when it is built and reports them as its message, and it saves and restores those
 * three values for serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ZALVENOR
{
    [Serializable()]
    public class SdkException : InvalidOperationException
    {
        public SdkException(int returnCode)
            : base()
        {
            _returnCode = returnCode;
            // Both strings are fetched from native code here, so reading Message later needs no
            // native call.
            _errorName = Error.GetName(returnCode);
            _errorMessage = Error.GetString(returnCode);
        }
        /// <summary>
        /// Reads back the three values under the same keys GetObjectData writes, so the key strings
        /// must stay identical in both places.
        /// </summary>
        public SdkException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _returnCode = info.GetInt32("_returnCode");
            _errorName = info.GetString("_errorName");
            _errorMessage = info.GetString("_errorMessage");
        }
        public int ReturnCode
        {
            get { return _returnCode; }
        }
        public override String Message
        {
            // The base message is not used; for a name N and description D the text is "N: D".
            get { return String.Format("{0}: {1}", _errorName, _errorMessage); }
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_returnCode", _returnCode);
            info.AddValue("_errorName", _errorName);
            info.AddValue("_errorMessage", _errorMessage);
        }

        private readonly int _returnCode;
        private readonly String _errorName;
        private readonly String _errorMessage;
    }
}
