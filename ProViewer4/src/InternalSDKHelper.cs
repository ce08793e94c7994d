using System;
using System.Reflection;

namespace ProViewer4
{
    /// <summary>
    /// Calls methods that only the internal build of the SDK has (FPGA registers, dump parsing)
    /// by name, so that the program also runs with the public SDK; there it tells the user that
    /// the method is absent.
    /// </summary>
    public static class InternalSDKHelper
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// True when the SDK's Sonar has the internal methods.
        /// </summary>
        public static bool IsInternalSDKPresent
        {
            get { return typeof(ZALVENOR.Sonar).GetMethod("ReadFPGARegister", AnyInstance) != null; }
        }

        public static void ExecuteInternalMethod(string method, object target, object[] args, Action done)
        {
            object result;
            if (TryInvoke(method, target, args, out result))
            {
                done();
            }
        }

        public static void ExecuteInternalMethod<T>(string method, object target, object[] args, Action<T> done)
        {
            object result;
            if (TryInvoke(method, target, args, out result))
            {
                done((T)result);
            }
        }

        private static bool TryInvoke(string method, object target, object[] args, out object result)
        {
            result = null;
            var info = target.GetType().GetMethod(method, AnyInstance);
            if (info == null)
            {
                App.The.Interlocution.NotifyUserOfError(string.Format("{0} is part of the internal SDK, which is not installed.", method));
                return false;
            }
            result = info.Invoke(target, args);
            return true;
        }
    }
}
