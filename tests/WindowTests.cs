/*
 * Uses the Device helper to check that the test app's window says it is running and shows a live
 * interface address, and that held keys and a /USBDisk directory show up in register 40202.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;

using Xunit;

namespace Honeywell.SPMFlex.ManufacturingTestApp.Tests
{
    public class WindowTests
    {
        [Fact]
        public void WindowShowsThatTestSoftwareRunsAndTheIPAddress()
        {
            Assert.Equal("Factory test software running.", Device.Text("testAppIndication"));

            string ip = Device.Text("IPAddressField");
            Assert.StartsWith("IP: ", ip);
            // Substring(4) drops the "IP: " prefix checked above; Parse throws on anything else,
            // failing the test.
            IPAddress shown = IPAddress.Parse(ip.Substring(4));
            Assert.False(IPAddress.IsLoopback(shown));
            // The address must belong to an interface that is up, so a made-up address fails.
            Assert.Contains(NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.OperationalStatus == OperationalStatus.Up)
                .SelectMany(i => i.GetIPProperties().UnicastAddresses), a => a.Address.Equals(shown));
        }

        [Fact]
        public void HeldKeyShowsInButtonRegisterWithUsbDisk()
        {
            // Removed first so the Enter checks run without the disk.
            if (Directory.Exists("/USBDisk"))
            {
                Directory.Delete("/USBDisk", true);
            }
            Device.Window.Key(Keys.Enter, true);
            // The last byte expects 0x02 while Enter is held.
            Assert.Equal(new byte[] { 3, 2, 0, 0x02 }, Device.Read(40202, 1));
            Device.Window.Key(Keys.Enter, false);
            Assert.Equal(new byte[] { 3, 2, 0, 0 }, Device.Read(40202, 1));

            Directory.CreateDirectory("/USBDisk");
            Device.Window.Key(Keys.Escape, true);
            Device.Window.Key(Keys.Down, false);
            // With the directory present and Escape held, 0x11 is expected.
            Assert.Equal(new byte[] { 3, 2, 0, 0x11 }, Device.Read(40202, 1));
            Device.Window.Key(Keys.Escape, false);
            Directory.Delete("/USBDisk");
            // Read after both the release and the deletion, so zero needs both cleared.
            Assert.Equal(new byte[] { 3, 2, 0, 0 }, Device.Read(40202, 1));
        }
    }
}
