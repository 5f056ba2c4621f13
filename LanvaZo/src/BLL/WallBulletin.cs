using System;
using System.Windows.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using System.Windows;
using System.Collections.Generic;
using LanvaZo.Framework;

namespace LanvaZo.BLL
{
    public class WallBulletin
    {
        public static IWebClientMaker WebClientMaker;
        public static IDialogService DialogService;
        public static IIsolatedStorageHelper IsolatedStorageHelper;
        public static string PeriodicTaskName = "PeriodicAgent";
        public static string PostStr;

        /// <summary>
        /// Replaces any existing task of this name, since a scheduled task's settings can only be
        /// updated by removing and adding it again.
        /// </summary>
        public static void StartPeriodicAgent()
        {
            // Obtain a reference to the period task, if one exists
            PeriodicTask = ScheduledActionService.Find(PeriodicTaskName) as PeriodicTask;

            // If the task already exists and background agents are enabled for the
            // application, you must remove the task and then add it again to update
            // the schedule
            if (PeriodicTask != null)
            {
                RemoveAgent(PeriodicTaskName);
            }

            PeriodicTask = new PeriodicTask(PeriodicTaskName);

            // The description is required for periodic agents. This is the string that the user
            // will see in the background services Settings page on the device.
            PeriodicTask.Description = "每讯快报";


            // Place the call to Add in a try block in case the user has disabled agents.
            try
            {
                // Add throws when the user has turned off background agents for the app or the
                // device limit is reached; the failure is swallowed and PeriodicTask stays set
                // though not scheduled.
                ScheduledActionService.Add(PeriodicTask);
            }
            catch (Exception)
            {
                
            }
        }

        public static PeriodicTask PeriodicTask;

        // Remove an agent.
        private static void RemoveAgent(string name)
        {
            try
            {
                // Failures to remove are ignored so Add is still attempted.
                ScheduledActionService.Remove(name);
            }
            catch (Exception)
            {
              
            }
        }
    }
}
