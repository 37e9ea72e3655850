/*
 * Drives DiscoveryEngine on a real background thread against a devices.xml file in a temporary
 * folder, which the engine finds beside a file Uri for the host page. NextScan reads the recorded
 * callbacks in order, so each test checks one scan's result. Each test then rewrites the file and
 * calls SetRefresh to get the next scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NetworkBrowserControl;
using Xunit;

public class DiscoveryEngineTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder; Dispose deletes
    /// it with its contents.
    /// </summary>
    readonly string m_Folder = Directory.CreateTempSubdirectory().FullName;
    readonly NetworkDiscoveryControl m_Control = new NetworkDiscoveryControl();

    public void Dispose()
    {
        Directory.Delete(m_Folder, true);
    }

    // Starts the engine as the control does, with the host page's address in the temporary folder.
    DiscoveryEngine StartEngine()
    {
        // The page file need not exist; only its folder matters, since the engine resolves
        // devices.xml against this Uri.
        Uri documentUri = new Uri(Path.Combine(m_Folder, "NetworkBrowser.html"));
        DiscoveryEngine engine = new DiscoveryEngine(m_Control, documentUri, BrowserMode.Full);
        // IsBackground lets the test process end while the thread blocks in its endless wait loop.
        new Thread(engine.ScanAsynchronously) { IsBackground = true }.Start();
        return engine;
    }

    void WriteDeviceList(string text)
    {
        File.WriteAllText(Path.Combine(m_Folder, "devices.xml"), text);
    }

    // One scan: the wait indicator on, the device list, the wait indicator off.
    List<Device> NextScan()
    {
        // Ten-second timeouts keep a stalled engine from hanging the test; a missed call returns
        // null and fails the assertion.
        Assert.Equal(true, m_Control.NextCall(10000));
        List<Device> devices = Assert.IsType<List<Device>>(m_Control.NextCall(10000));
        Assert.Equal(false, m_Control.NextCall(10000));
        return devices;
    }

    [Fact]
    public void ScanHandsOverTheListAndRefreshScansAgain()
    {
        WriteDeviceList("<Devices>"
            + "<Device Name=\"Lab Controller\" IPAddress=\"192.0.2.10\" Hostname=\"lab-controller\""
            + " ConfigURLPath=\"http://192.0.2.10/\" Icon=\"icons/controller.png\" />"
            + "<Device Name=\"Bare\" /></Devices>");
        DiscoveryEngine engine = StartEngine();

        List<Device> first = NextScan();
        Assert.Equal(2, first.Count);
        Assert.Equal("Lab Controller", first[0].Name);
        Assert.Equal("192.0.2.10", first[0].IPAddress);
        Assert.Equal("lab-controller", first[0].Hostname);
        Assert.Equal(new Uri("http://192.0.2.10/"), first[0].ConfigURLPath);
        // The relative Icon attribute resolves against devices.xml's Uri, which gives the icons
        // subfolder.
        Assert.Equal(new Uri(Path.Combine(m_Folder, "icons", "controller.png")), first[0].Icon);
        // Missing attributes read as empty strings, and a missing Icon reads as null.
        Assert.Equal("", first[1].IPAddress);
        Assert.Equal("", first[1].Hostname);
        Assert.Equal("", first[1].ConfigURLPath.OriginalString);
        Assert.Null(first[1].Icon);

        // Without a Refresh the engine waits.
        Assert.Null(m_Control.NextCall(300));

        WriteDeviceList("<Devices><Device Name=\"Data Logger\" Hostname=\"data-logger\" /></Devices>");
        engine.SetRefresh();
        List<Device> second = NextScan();
        Assert.Equal("data-logger", Assert.Single(second).GetIPOrHostname());
    }

    [Fact]
    public void MissingOrMalformedListCountsAsNoDevices()
    {
        // No devices.xml exists yet, so the download fails and the first scan is empty.
        DiscoveryEngine engine = StartEngine();
        Assert.Empty(NextScan());

        // The truncated XML makes parsing fail inside the engine, which yields an empty list
        // rather than ending the thread.
        WriteDeviceList("<Devices><Device Name=\"Lab");
        engine.SetRefresh();
        Assert.Empty(NextScan());
    }
}
