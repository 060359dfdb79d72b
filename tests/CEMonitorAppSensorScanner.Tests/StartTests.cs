using CEMonitorAppSensorScanner;
using Xunit;

namespace CEMonitorAppSensorScanner.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_ShowsTheAddressOfTheFirstEthernetAdapter()
        {
            // tests/run.sh gives eth0 this address and eth1, made after it, another one.
            Assert.Equal(("192.0.2.10", "255.255.255.0", 24), NetworkManager.GetCurrentIP());
        }
    }
}
