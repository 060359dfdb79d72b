// Stand-in for the sensors: not a device, only what the scanner sends and reads.
// A device answers the discovery broadcast on its UDP port and serves HTTP on port 80 of its own address.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceStandIn
{
    public abstract class Device : IDisposable
    {
        readonly UdpClient discovery = new();
        readonly HttpListener http = new();
        readonly CancellationTokenSource stop = new();

        public IPAddress Address { get; }
        public string Name { get; }

        protected Device(IPAddress address, string name)
        {
            Address = address;
            Name = name;
        }

        // Answer to a discovery packet, or null when it is none of this device's.
        protected abstract byte[]? Answer(byte[] request);

        // Body of the answer to an HTTP request; sets the status where it is not 200.
        protected abstract string Handle(HttpListenerRequest request, HttpListenerResponse response);

        protected void Start(int discoveryPort)
        {
            // Every device of a kind listens on the broadcast address, so a broadcast reaches them all.
            discovery.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            discovery.Client.Bind(new IPEndPoint(IPAddress.Broadcast, discoveryPort));
            http.Prefixes.Add($"http://{Address}:80/");
            http.Start();
            _ = Discover();
            _ = Serve();
        }

        async Task Discover()
        {
            using var sender = new UdpClient(new IPEndPoint(Address, 0));
            try
            {
                while (true)
                {
                    var request = await discovery.ReceiveAsync(stop.Token);
                    var reply = Answer(request.Buffer);
                    if (reply != null)
                        await sender.SendAsync(reply, request.RemoteEndPoint, stop.Token);
                }
            }
            catch (OperationCanceledException) { }
        }

        async Task Serve()
        {
            while (http.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await http.GetContextAsync();
                }
                catch (Exception) when (stop.IsCancellationRequested)
                {
                    return;
                }

                using var response = context.Response;
                var body = Encoding.UTF8.GetBytes(Handle(context.Request, response));
                await response.OutputStream.WriteAsync(body);
            }
        }

        public void Dispose()
        {
            stop.Cancel();
            discovery.Dispose();
            http.Close();
        }
    }
}
