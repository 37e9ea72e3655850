using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace NetworkBrowserControl
{
    /// <summary>
    /// Test-only stand-in for the Silverlight control, which can't compile here: records the
    /// calls that DiscoveryEngine makes back into it, in order.
    /// </summary>
    public class NetworkDiscoveryControl
    {
        readonly BlockingCollection<object> m_Calls = new BlockingCollection<object>();

        public void UpdateWaitIndicator(bool refreshInProgress)
        {
            m_Calls.Add(refreshInProgress);
        }

        public void UpdateDeviceList(IEnumerable<Device> newList)
        {
            m_Calls.Add(new List<Device>(newList));
        }

        // The next call: a bool for the wait indicator, a List<Device> for the device list, or
        // null when none comes within the time.
        public object NextCall(int milliseconds)
        {
            object call;
            m_Calls.TryTake(out call, milliseconds);
            return call;
        }
    }
}
