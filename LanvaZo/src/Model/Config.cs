/*
 * Holds the settings the app keeps in one shared instance. The properties are filled from server
 * replies, while the fields carry fixed client values and device details read when an instance is
 * created. The whole object is saved to isolated storage after a successful login.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using Microsoft.Phone.Info;


namespace LanvaZo.Model
{
    public class Config
    {
        public int Ret { get; set; }
        public string Txt { get; set; }
        public string SessionId { get; set; }
        public string HeartbeatSpan { get; set; }
        public string TabId { get; set; }
        public string MsgsTamp { get; set; }
        public string Hisstamp { get; set; }
        public string Download { get; set; }
        public string Upgradeprompt { get; set; }
        public string Imsgstamp { get; set; }
        public long Smsregsinamblogstamp { get; set; }
        public string MsgsCacheid { get; set; }
        public string CityId { get; set; }
        public string Cellid { get; set; }
        public string NextSpan { get; set; }
        public string PictureVer { get; set; }


        //Create once
        public bool PreGet = true;
        public string RequestUrl = "http://api.example/";
        public string  Vid ="1.0";
        public string Pid = "2.8";
        public string Pkgid ="pid=C205";
        public string DeviceName = DeviceExtendedProperties.GetValue("DeviceName").ToString();
        /// <summary>
        /// Encodes the device id bytes as Base64 so they can travel as text in the request strings.
        /// </summary>
        public string DeviceUniqueId = Convert.ToBase64String(DeviceExtendedProperties.GetValue("DeviceUniqueId") as byte[]);
    }
}
