// Stand-in for a Papouch sensor (a Papago, or another model named by Model): not a device, only what the scanner sends and reads.
using System;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace DeviceStandIn
{
    public class PapagoDevice : Device
    {
        public byte[] MAC { get; }
        public string Model { get; }
        public bool MqttOn { get; private set; }
        public string Broker { get; private set; } = "";
        public int BrokerPort { get; private set; }
        public string Topic { get; private set; } = "";

        public PapagoDevice(IPAddress address, string name, string mac, string model = "Papago") : base(address, name)
        {
            MAC = Convert.FromHexString(mac.Replace(":", "").Replace("-", ""));
            Model = model;
            Start(30718);
        }

        protected override byte[]? Answer(byte[] request)
        {
            if (request.Length != 4 || request[3] != 246)
                return null;
            var reply = new byte[30];
            Array.Copy(request, reply, 3);
            reply[3] = 247;
            MAC.CopyTo(reply, 24);
            return reply;
        }

        protected override string Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            response.ContentType = "text/xml";
            switch (request.HttpMethod + " " + request.Url!.AbsolutePath)
            {
                case "GET /is.xml":
                    return new XElement("root",
                        new XElement("status", new XAttribute("device", Model), new XAttribute("location", Name)),
                        new XElement("heartbeat")).ToString();
                case "POST /savesettings.xml":
                    return new XElement("result", new XAttribute("status", Save(request))).ToString();
                default:
                    response.StatusCode = 404;
                    return "";
            }
        }

        // 1: settings taken, 2: restarting, 0: not taken.
        int Save(HttpListenerRequest request)
        {
            XElement? set;
            try
            {
                set = XDocument.Load(request.InputStream).Root?.Element("set");
            }
            catch (XmlException)
            {
                return 0;
            }

            switch ((string?)set?.Attribute("box"))
            {
                case "0":
                    return 1;
                case "5":
                    var on = (string?)set!.Attribute("num00");
                    var broker = (string?)set.Attribute("str01");
                    var topic = (string?)set.Attribute("str02");
                    if (on == null || broker == null || topic == null || !int.TryParse((string?)set.Attribute("num01"), out var port))
                        return 0;
                    MqttOn = on == "1";
                    Broker = broker;
                    BrokerPort = port;
                    Topic = topic;
                    return 1;
                case "99":
                    return 2;
                default:
                    return 0;
            }
        }
    }
}
