using System;
using Microsoft.Devices;
using Microsoft.Phone.Net.NetworkInformation;

namespace LanvaZo.Framework
{
    public class NetworkStatusProvider : INetworkStatusProvider
    {
        /// <summary>
        /// Gets a value indicating whether network communications are
        /// available.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // The emulator always counts as connected, whatever the host network reports.
                return Microsoft.Devices.Environment.DeviceType == DeviceType.Emulator ||
                    System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected to Wi-Fi.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is connected to Wi-Fi; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnectedToWifi
        {
            get
            {
                // Wired Ethernet counts as Wi-Fi as well, because a phone tethered to a PC reports
                // Ethernet.
                return NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                    NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected to 
        /// Zune.
        /// </summary>
        /// <value><c>true</c> if this instance is connected to Zune; 
        /// otherwise, <c>false</c>.</value>
        public bool IsConnectedToZune
        {
            // Ethernet on a real device without an attached debugger is taken to mean the PC sync
            // link; debugging also uses that link, so it is excluded.
            get
            {
                return Microsoft.Devices.Environment.DeviceType != DeviceType.Emulator &&
                    !System.Diagnostics.Debugger.IsAttached &&
                    NetworkInterface.NetworkInterfaceType == 
                    NetworkInterfaceType.Ethernet;
            }
        }
    }
}
