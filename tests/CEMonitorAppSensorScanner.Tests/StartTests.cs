using CEMonitorAppSensorScanner;
using Xunit;

namespace CEMonitorAppSensorScanner.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_ShowsTheAddressOfEth0()
        {
            // tests/run.sh gives eth0 this address in the tests' own namespace.
            Assert.Equal(("192.0.2.10", "255.255.255.0", 24), NetworkManager.GetCurrentIP());
        }
    }
}
