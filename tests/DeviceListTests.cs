/*
 * Tests the search and configuration-page filters against Device's master list. Each test replaces
 * that list with SetAllDevices and takes a displayed copy from GetAllDevices. It then filters the
 * copy and checks both the displayed names and that the master list stays whole.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using NetworkBrowserControl;
using Xunit;

// Device's master list is static, so every test that sets it stays in this one class.
public class DeviceListTests
{
    static Device MakeDevice(string name, string ipAddress, string hostname, Uri configPage)
    {
        return new Device { Name = name, IPAddress = ipAddress, Hostname = hostname, ConfigURLPath = configPage };
    }

    static string[] Names(ObservableCollection<Device> devices)
    {
        return devices.Select(d => d.Name).ToArray();
    }

    [Fact]
    public void SearchKeepsDevicesByNameIPAddressOrHostnameWhateverTheirCase()
    {
        Device.SetAllDevices(new[]
        {
            MakeDevice("Lab Controller", "192.0.2.10", "lab-ctl", null),
            MakeDevice("Data Logger", "192.0.2.11", "", null),
            MakeDevice("Sensor Node", "", "SENSOR-Node", null)
        });
        ObservableCollection<Device> displayed = Device.GetAllDevices();

        // TextFilter compares against lowered field values, so the caller lowers the query;
        // "controller" then matches "Lab Controller" by name.
        Filters.TextFilter("CONTROLLER".ToLower(), Device.GetAllDevices(), displayed);
        Assert.Equal(new[] { "Lab Controller" }, Names(displayed));

        Filters.TextFilter("2.11", Device.GetAllDevices(), displayed);
        Assert.Equal(new[] { "Data Logger" }, Names(displayed));

        // The hostname is lowered too, so SENSOR-Node matches; the device's empty IP address
        // simply doesn't match.
        Filters.TextFilter("sensor-node", Device.GetAllDevices(), displayed);
        Assert.Equal(new[] { "Sensor Node" }, Names(displayed));

        // An empty filter keeps every device, in master-list order.
        Filters.TextFilter("", Device.GetAllDevices(), displayed);
        Assert.Equal(new[] { "Lab Controller", "Data Logger", "Sensor Node" }, Names(displayed));
    }

    [Fact]
    public void CheckboxPassKeepsOnlyDevicesWithAConfigurationPage()
    {
        Device.SetAllDevices(new[]
        {
            MakeDevice("With page", "192.0.2.10", "", new Uri("http://192.0.2.10/")),
            MakeDevice("Empty page", "192.0.2.11", "", new Uri("", UriKind.RelativeOrAbsolute)),
            MakeDevice("No page", "192.0.2.12", "", null)
        });
        ObservableCollection<Device> displayed = Device.GetAllDevices();

        // Both the null page and the empty relative Uri count as no page, so one device remains.
        Filters.WebConfigurable(displayed);

        Assert.Equal(new[] { "With page" }, Names(displayed));
        // Removal acts only on the copy, so the master list still has all three.
        Assert.Equal(3, Device.GetAllDevices().Count);
    }

    [Fact]
    public void RebuildingTheDisplayedListLeavesTheMasterListWhole()
    {
        Device.SetAllDevices(new[]
        {
            MakeDevice("Lab Controller", "192.0.2.10", "", null),
            MakeDevice("Data Logger", "192.0.2.11", "", null)
        });
        // As the control does: the grid's list is one GetAllDevices collection, the source another.
        ObservableCollection<Device> displayed = Device.GetAllDevices();

        // TextFilter clears displayed before reading the source, so the source must be a separate
        // GetAllDevices collection for the refill to see all devices.
        Filters.TextFilter("logger", Device.GetAllDevices(), displayed);

        Assert.Equal(new[] { "Data Logger" }, Names(displayed));
        Assert.Equal(new[] { "Lab Controller", "Data Logger" }, Names(Device.GetAllDevices()));
    }
}
