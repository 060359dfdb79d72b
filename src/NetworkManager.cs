using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CEMonitorAppSensorScanner
{
    internal class NetworkManager
    {
        public static string GetMacAddress(NetworkInterfaceType type)
        {
            var nis = NetworkInterface.GetAllNetworkInterfaces();
            if (nis is null || nis.Length < 1)
                return "";

            var ni = nis.FirstOrDefault(e => e.NetworkInterfaceType == type);
            if (ni is null)
                return "";

            byte[] arrGuidBytes = ni.GetPhysicalAddress().GetAddressBytes();
            string res = "";
            for (int i = 0; i < arrGuidBytes.Length; i++)
            {
                res += arrGuidBytes[i].ToString("X2");
                if (i != arrGuidBytes.Length - 1)
                    res += ":";
            }
            return res;
        }

        public static string[] GetLocalIPs()
        {
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            List<string> res = new();
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    res.Add(ip.ToString());
                }
            }

            return res.ToArray();
        }

        public static (string ip, string mask, int prefix) GetCurrentIP()
        {
            var ip = "";
            var mask = "";
            var prefix = 0;

            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                    continue;

                foreach (var ip2 in item.GetIPProperties().UnicastAddresses)
                {
                    if (ip2.Address.AddressFamily == AddressFamily.InterNetwork &&
                        !ip2.Address.IsIPv6LinkLocal &&
                        !ip2.Address.IsIPv6Multicast &&
                        !ip2.Address.IsIPv6SiteLocal &&
                        !ip2.Address.IsIPv6Teredo)
                    {
                        ip = ip2.Address.ToString();
                        mask = ip2.IPv4Mask.ToString();
                        prefix = ip2.PrefixLength;
                        return (ip, mask, prefix);
                    }
                }
            }

            return (ip, mask, prefix);
        }
    }
}
