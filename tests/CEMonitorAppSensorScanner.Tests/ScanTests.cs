using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CEMonitorAppSensorScanner;
using DeviceStandIn;
using Xunit;

// Every device of a kind hears every scan, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CEMonitorAppSensorScanner.Tests
{
    public class ScanTests
    {
        [Fact]
        public async Task Scan_FindsInveoNano()
        {
            using var nano = new NanoDevice(IPAddress.Parse("127.0.0.2"), "Kitchen", "00:1a:2b:3c:4d:5e");

            var item = Assert.Single(await DeviceManager.GetInveoDevices(IPAddress.Loopback));

            Assert.Equal(DeviceId.Inveo_NanoT, item.GetDeviceId());
            Assert.Equal(("INVEO", "NanoTemp (NANO-DS)", "KITCHEN", "00:1A:2B:3C:4D:5E", "127.0.0.2"),
                (item.Manufacturer, item.Model, item.Name, item.MAC, item.IP));
        }

        [Fact]
        public async Task Scan_FindsPapago_AndLeavesOutOtherPapouchDevices()
        {
            using var papago = new PapagoDevice(IPAddress.Parse("127.0.0.3"), "Office1", "b4a19f33c61e");
            // This one answers the UDP scan just like the Papago, but its is.xml names model TH2E,
            // so GetPapauchDevices drops it.
            using var other = new PapagoDevice(IPAddress.Parse("127.0.0.4"), "Hall", "b4a19f33c61f", "TH2E");

            var item = Assert.Single(await DeviceManager.GetPapauchDevices(IPAddress.Loopback));

            Assert.Equal(DeviceId.Papauch_Papago, item.GetDeviceId());
            Assert.Equal(("Papouch", "Papago", "OFFICE1", "B4A19F33C61E", "127.0.0.3"),
                (item.Manufacturer, item.Model, item.Name, item.MAC, item.IP));
        }
    }
}
