/*
 * Static helpers that read the machine's network setup through the .NET NetworkInformation and Dns
 * APIs, returning empty values instead of throwing when nothing matches. GetCurrentIP supplies the
 * address the main window scans from.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CEMonitorAppSensorScanner
{
    internal class NetworkManager
    {
        /// <summary>
        /// Takes the first interface of the given type in enumeration order and formats its
        /// hardware address as uppercase hex pairs joined by colons, e.g. bytes 0A, 1B, 2C give
        /// "0A:1B:2C"; returns "" if no such interface exists.
        /// </summary>
        public static string GetMacAddress(NetworkInterfaceType type)
        {
            var nis = NetworkInterface.GetAllNetworkInterfaces();
            if (nis is null || nis.Length < 1)
                return "";

            var ni = nis.FirstOrDefault(e => e.NetworkInterfaceType == type);
            if (ni is null)
                return "";

            byte[] macBytes = ni.GetPhysicalAddress().GetAddressBytes();
            string res = "";
            for (int i = 0; i < macBytes.Length; i++)
            {
                res += macBytes[i].ToString("X2");
                if (i != macBytes.Length - 1)
                    res += ":";
            }
            return res;
        }

        /// <summary>
        /// Keeps only the IPv4 addresses DNS reports for this host name, as strings.
        /// </summary>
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
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                    continue;

                foreach (var unicast in item.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily == AddressFamily.InterNetwork &&
                        !unicast.Address.IsIPv6LinkLocal &&
                        !unicast.Address.IsIPv6Multicast &&
                        !unicast.Address.IsIPv6SiteLocal &&
                        !unicast.Address.IsIPv6Teredo)
                        return (unicast.Address.ToString(), unicast.IPv4Mask.ToString(), unicast.PrefixLength);
                }
            }

            return ("", "", 0);
        }
    }
}
