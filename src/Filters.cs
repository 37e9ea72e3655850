using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NetworkBrowserControl
{
    /// <summary>
    /// The search box and "configuration web pages only" filters of the displayed device list.
    /// </summary>
    public static class Filters
    {
        /// <summary>
        /// Refills displayedList, in the master list's order, with the devices whose name, IP
        /// address or hostname contains filter (which the caller passes in lower case).
        /// </summary>
        public static void TextFilter(string filter, IEnumerable<Device> allDevices, ObservableCollection<Device> displayedList)
        {
            if (displayedList == null)
                return;
            displayedList.Clear();
            foreach (Device device in allDevices)
            {
                if (String.IsNullOrEmpty(filter) || Matches(device.Name, filter)
                    || Matches(device.IPAddress, filter) || Matches(device.Hostname, filter))
                    displayedList.Add(device);
            }
        }

        /// <summary>
        /// Removes each device that has no configuration web page.
        /// </summary>
        public static void WebConfigurable(ObservableCollection<Device> displayedList)
        {
            if (displayedList == null)
                return;
            for (int i = displayedList.Count - 1; i >= 0; i--)
            {
                Uri page = displayedList[i].ConfigURLPath;
                if (page == null || String.IsNullOrEmpty(page.OriginalString))
                    displayedList.RemoveAt(i);
            }
        }

        static bool Matches(string value, string filter)
        {
            return value != null && value.ToLower().Contains(filter);
        }
    }
}
