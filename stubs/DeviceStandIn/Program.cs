// Stand-in for the sensors: starts devices that answer the scanner as Inveo NANO-DS and Papouch sensors would.
// Run it only inside a network namespace of its own with loopback up, as tests/run.sh does.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 0 || args.Length % 4 != 0)
            {
                Console.Error.WriteLine("usage: DeviceStandIn KIND ADDRESS NAME MAC [KIND ADDRESS NAME MAC ...]");
                Console.Error.WriteLine("  KIND: nano (Inveo NANO-DS), or a Papouch model such as Papago");
                Environment.Exit(2);
            }

            var devices = new List<Device>();
            for (int i = 0; i < args.Length; i += 4)
            {
                var address = IPAddress.Parse(args[i + 1]);
                devices.Add(args[i] == "nano"
                    ? new NanoDevice(address, args[i + 2], args[i + 3])
                    : new PapagoDevice(address, args[i + 2], args[i + 3], args[i]));
                Console.WriteLine($"{args[i]} {args[i + 2]} ({args[i + 3]}) on {address}");
            }

            Thread.Sleep(Timeout.Infinite);
        }
    }
}
