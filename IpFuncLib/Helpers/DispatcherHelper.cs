using System;
using System.Windows.Threading;

namespace IpFuncLib.Helpers
{
    /// <summary>
    /// Runs work on the UI thread from any thread.
    /// </summary>
    public static class DispatcherHelper
    {
        /// <summary>
        /// The dispatcher of the thread that called <see cref="Initialize"/>.
        /// </summary>
        public static Dispatcher UIDispatcher { get; private set; }

        /// <summary>
        /// Remembers the calling (UI) thread's dispatcher.
        /// </summary>
        public static void Initialize()
        {
            UIDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Runs the action at once on the UI thread (or when not initialized), else queues it
        /// there with BeginInvoke.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (UIDispatcher == null || UIDispatcher.CheckAccess())
                action();
            else
                UIDispatcher.BeginInvoke(action);
        }
    }
}
