using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace NetworkBrowserControl
{
    /// <summary>
    /// Reads the device list from the web server that served the host page, on the control's
    /// background thread, once at start and again on each Refresh.
    /// </summary>
    public class DiscoveryEngine
    {
        readonly NetworkDiscoveryControl m_Control;
        readonly Uri m_DeviceListUri;
        readonly AutoResetEvent m_RefreshEvent = new AutoResetEvent(false);

        public DiscoveryEngine(NetworkDiscoveryControl control, Uri documentUri, BrowserMode mode)
        {
            m_Control = control;
            // A Silverlight app in a browser may only ask the server that served it.
            m_DeviceListUri = new Uri(documentUri, "devices.xml");
        }

        /// <summary>
        /// The body of the control's scan thread: scans, then waits for the next SetRefresh.
        /// </summary>
        public void ScanAsynchronously()
        {
            while (true)
            {
                m_Control.UpdateWaitIndicator(true);
                m_Control.UpdateDeviceList(ReadDevices());
                m_Control.UpdateWaitIndicator(false);
                m_RefreshEvent.WaitOne();
            }
        }

        /// <summary>
        /// Called on the UI thread: wakes the scan thread without waiting for it.
        /// </summary>
        public void SetRefresh()
        {
            m_RefreshEvent.Set();
        }

        // A list that can't be read or parsed counts as no devices.
        List<Device> ReadDevices()
        {
            string text = null;
            ManualResetEvent done = new ManualResetEvent(false);
            WebClient client = new WebClient();
            client.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e)
            {
                if (e.Error == null && !e.Cancelled)
                    text = e.Result;
                done.Set();
            };
            // Silverlight has no synchronous download, so this thread waits for the callback.
            client.DownloadStringAsync(m_DeviceListUri);
            done.WaitOne();

            List<Device> devices = new List<Device>();
            if (text == null)
                return devices;
            try
            {
                foreach (XElement element in XDocument.Parse(text).Root.Elements("Device"))
                {
                    string icon = GetAttribute(element, "Icon");
                    devices.Add(new Device
                    {
                        Name = GetAttribute(element, "Name"),
                        IPAddress = GetAttribute(element, "IPAddress"),
                        Hostname = GetAttribute(element, "Hostname"),
                        ConfigURLPath = new Uri(GetAttribute(element, "ConfigURLPath"), UriKind.RelativeOrAbsolute),
                        Icon = String.IsNullOrEmpty(icon) ? null : new Uri(m_DeviceListUri, icon)
                    });
                }
            }
            catch (XmlException)
            {
                devices.Clear();
            }
            catch (UriFormatException)
            {
                devices.Clear();
            }
            return devices;
        }

        static string GetAttribute(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? "" : attribute.Value;
        }
    }
}
