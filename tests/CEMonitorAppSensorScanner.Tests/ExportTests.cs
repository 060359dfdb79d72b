/*
 * Checks that a SensorExport built from a SensorItemVM serializes with Json.NET so each item keeps
 * its name and MAC. DeviceId must come out as a JSON integer, 10002 for Papauch_Papago, rather
 * than as text.
 */
using CEMonitorAppSensorScanner;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CEMonitorAppSensorScanner.Tests
{
    public class ExportTests
    {
        [Fact]
        public void Export_WritesNameNumericDeviceIdAndMac()
        {
            var vm = new SensorItemVM(DeviceId.Papauch_Papago) { Name = "OFFICE1", MAC = "B4A19F33C61E" };
            var export = new SensorExport
            {
                Items = new[] { new Sensor { Name = vm.Name, MAC = vm.MAC, DeviceId = vm.GetDeviceId() } }
            };

            var item = JObject.Parse(JsonConvert.SerializeObject(export))["Items"]![0]!;

            Assert.Equal("OFFICE1", (string?)item["Name"]);
            // The type check fails if the enum is written as its name instead of its number.
            Assert.Equal(JTokenType.Integer, item["DeviceId"]!.Type);
            Assert.Equal(10002, (long)item["DeviceId"]!);
            Assert.Equal("B4A19F33C61E", (string?)item["MAC"]);
        }
    }
}
