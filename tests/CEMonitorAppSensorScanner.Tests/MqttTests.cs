using System.Net;
using System.Threading.Tasks;
using CEMonitorAppSensorScanner;
using DeviceStandIn;
using Xunit;

namespace CEMonitorAppSensorScanner.Tests
{
    public class MqttTests
    {
        [Fact]
        public async Task ConfigMqtt_SetsBrokerOnInveoNano()
        {
            using var nano = new NanoDevice(IPAddress.Parse("127.0.0.5"), "Kitchen", "00:1A:2B:3C:4D:5E");
            using var client = DeviceManager.CreateHttpClient_InveoNanoT();

            Assert.True(await DeviceManager.TryTurnOnMQTT_InveoNanoT(client, "127.0.0.5"));
            Assert.True(await DeviceManager.TrySetupMQTT_InveoNanoT(client, "127.0.0.5"));

            Assert.Equal((true, "mqtt.inveo.com.pl", 1883), (nano.MqttOn, nano.Broker, nano.BrokerPort));
        }

        [Fact]
        public async Task ConfigMqtt_FailsOnInveoNanoWithWrongPassword()
        {
            using var nano = new NanoDevice(IPAddress.Parse("127.0.0.6"), "Kitchen", "00:1A:2B:3C:4D:5E");
            using var client = DeviceManager.CreateHttpClient_InveoNanoT("admin", "wrong");

            Assert.False(await DeviceManager.TryTurnOnMQTT_InveoNanoT(client, "127.0.0.6"));
            Assert.False(await DeviceManager.TrySetupMQTT_InveoNanoT(client, "127.0.0.6"));

            Assert.Equal((false, "", 0), (nano.MqttOn, nano.Broker, nano.BrokerPort));
        }

        [Fact]
        public async Task ConfigMqtt_SetsBrokerAndTopicOnPapago()
        {
            using var papago = new PapagoDevice(IPAddress.Parse("127.0.0.7"), "Office1", "B4A19F33C61E");

            // The MAC is passed without separators, so the expected topic ends with exactly these
            // twelve characters.
            Assert.True(await DeviceManager.TrySetupMQTT_Papago("127.0.0.7", "B4A19F33C61E"));

            Assert.Equal((true, "broker.hivemq.com", 1883, "chip/integra/sensors/papago/B4A19F33C61E"),
                (papago.MqttOn, papago.Broker, papago.BrokerPort, papago.Topic));
        }
    }
}
