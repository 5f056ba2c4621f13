/*
 * Runs a callback once after a delay on a DispatcherTimer. The timer is created, started and
 * stopped inside each call, and the caller gets no handle to cancel it.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using Microsoft.Phone.Shell;

namespace LanvaZo.Framework
{
    public static class DispatcherTimerHelper
    {
        public static void On(TimeSpan interval, Action action)
        {
            var t = new System.Windows.Threading.DispatcherTimer
            {
                Interval = interval
            };
            t.Tick += (s, args) =>
            {
                action();
                // Stopping inside the first tick is what makes this one-shot; without it the
                // action would repeat every interval.
                t.Stop();
            };
            t.Start();
        }

        public static void OnWithDispatcher(TimeSpan interval, Action action)
        {
            // The timer is created on the UI dispatcher, so its tick and the action run on the UI
            // thread even when this is called from a background thread.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
               var t = new System.Windows.Threading.DispatcherTimer
               {
                   Interval = interval
               };
                t.Tick += (s, args) =>
                {
                    action.Invoke();
                    t.Stop();
                };
                t.Start();
            });
            
        }
    }

}
