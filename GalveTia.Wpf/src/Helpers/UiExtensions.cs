using System;
using System.Windows;

namespace GalveTia.Wpf.Helpers
{
    /// <summary>
    /// Runs work on the UI thread of the application.
    /// </summary>
    public static class UiExtensions
    {
        /// <summary>
        /// Queues the action on the UI thread and returns at once.
        /// </summary>
        public static void ScheduleOnUiThread(this Action a)
        {
            Application.Current.Dispatcher.BeginInvoke(a);
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public static void InvokeOnUiThread(this Action a)
        {
            Application.Current.Dispatcher.Invoke(a);
        }

        public static T InvokeOnUiThread<T>(this Func<T> f)
        {
            return Application.Current.Dispatcher.Invoke(f);
        }
    }
}
