using System;
using System.Windows;

namespace LanvaZo.Framework.Helpers
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// Runs the action at once when called on the UI thread, otherwise queues it there.
        /// </summary>
        public static void BeginInvokeOnUIThread(Action action)
        {
            if (Deployment.Current.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Always queues the action on the UI thread, so it runs after the work already queued.
        /// </summary>
        public static void BeginInvokeOnUIThreadAtEndOfQueue(Action action)
        {
            Deployment.Current.Dispatcher.BeginInvoke(action);
        }
    }
}
