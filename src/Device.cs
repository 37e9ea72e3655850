using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NetworkBrowserControl
{
    /// <summary>
    /// A device found on the network, and the master list of the last scan.
    /// </summary>
    public class Device
    {
        static List<Device> s_AllDevices = new List<Device>();

        public string Name { get; set; }
        public string IPAddress { get; set; }
        public string Hostname { get; set; }
        // The device's configuration web page; an empty Uri when it has none.
        public Uri ConfigURLPath { get; set; }
        public Uri Icon { get; set; }

        public string GetIPOrHostname()
        {
            return String.IsNullOrEmpty(IPAddress) ? Hostname : IPAddress;
        }

        /// <summary>
        /// Replaces the master list; called on the UI thread with each scan.
        /// </summary>
        public static void SetAllDevices(IEnumerable<Device> devices)
        {
            s_AllDevices = new List<Device>(devices);
        }

        /// <summary>
        /// A new collection at each call, so the displayed list is never the master list.
        /// </summary>
        public static ObservableCollection<Device> GetAllDevices()
        {
            return new ObservableCollection<Device>(s_AllDevices);
        }
    }
}
