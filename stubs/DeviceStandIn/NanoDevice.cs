// Stand-in for an Inveo NANO-DS sensor: not a device, only what the scanner sends and reads.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace DeviceStandIn
{
    public class NanoDevice : Device
    {
        public string MAC { get; }
        public string User { get; set; } = "admin";
        public string Password { get; set; } = "admin00";
        public bool MqttOn { get; private set; }
        public string Broker { get; private set; } = "";
        public int BrokerPort { get; private set; }

        public NanoDevice(IPAddress address, string name, string mac) : base(address, name)
        {
            MAC = mac;
            Start(30308);
        }

        protected override byte[]? Answer(byte[] request)
        {
            if (Encoding.UTF8.GetString(request) != "D")
                return null;
            return Encoding.UTF8.GetBytes(string.Join(Environment.NewLine, "NANO-DS", Name, MAC));
        }

        protected override string Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{User}:{Password}"));
            if (request.Headers["Authorization"] != "Basic " + credentials)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"NANO\"");
                return "";
            }

            var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
            switch (request.HttpMethod + " " + request.Url!.AbsolutePath)
            {
                case "POST /protect/admin.htm":
                    if (form["mqtt"] != null)
                        MqttOn = form["mqtt"] == "1";
                    return "";
                case "POST /protect/config.htm":
                    if (form["mip"] != null)
                        Broker = form["mip"]!;
                    if (int.TryParse(form["mpor"], out var port))
                        BrokerPort = port;
                    return "";
                case "POST /protect/reboot.htm":
                    return "";
                default:
                    response.StatusCode = 404;
                    return "";
            }
        }
    }
}
