/*
 * Finds two kinds of network sensors and switches on their MQTT publishing over HTTP. Each
 * discovery method binds a UDP socket to the given local address on its kind's port and starts a
 * background receive loop. It then broadcasts one request and collects replies until a five-second
 * token cancels both the loop and the wait. Papauch replies are then confirmed one at a time
 * through TryToGetMoreInfo_Papauch, which also supplies the model and name. The setup methods post
 * forms or XML to the device's own web pages. The NANO-DS ones need the client from
 * CreateHttpClient_InveoNanoT for its Basic authorization header, and the tests call
 * TryTurnOnMQTT_InveoNanoT before TrySetupMQTT_InveoNanoT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace CEMonitorAppSensorScanner
{
    /// <summary>
    /// Has only static methods and no fields, so each call makes its own sockets and HTTP clients.
    /// </summary>
    internal class DeviceManager
    {
        /// <summary>
        /// Every call takes about five seconds, because the same token ends both the receive loop
        /// and the wait; replies are gathered for the whole window, not just until the first one.
        /// ipAddr picks the local interface, and replies sent back to the request's source endpoint
        /// reach this socket. When no reply starts with NANO-DS, the result is an empty list.
        /// </summary>
        public static async Task<IEnumerable<SensorItemVM>> GetInveoDevices(IPAddress ipAddr)
        {
            int port = 30308;
            // Without EnableBroadcast, sending to the broadcast address fails with a socket error.
            var udpClient = new UdpClient() { EnableBroadcast = true };
            udpClient.Client.Bind(new IPEndPoint(ipAddr, port));
            // The countdown starts here, so the five seconds include the time spent sending the
            // request.
            var ts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            List<SensorItemVM> results = new();
            var ct = ts.Token;
            // results is filled only inside this loop and is read only after the wait below ends.
            Task task = Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        // When the five seconds run out, this throws OperationCanceledException,
                        // which ends the loop.
                        var response = await udpClient.ReceiveAsync(ct);
                        IPEndPoint ep = response.RemoteEndPoint;
                        var data = Encoding.UTF8.GetString(response.Buffer);
                        if (string.IsNullOrWhiteSpace(data))
                            continue;

                        // Uppercasing makes the NANO-DS check case-insensitive and also uppercases
                        // Name and MAC. For example, lines NANO-DS, Kitchen, 00:1a:2b:3c:4d:5e
                        // yield Name KITCHEN and MAC 00:1A:2B:3C:4D:5E.
                        data = data.ToUpper();
                        SensorItemVM? item = null;
                        // Only text starting with NANO-DS becomes an item. Anything else, such as
                        // the one-byte request itself if it is heard, is dropped at the null check
                        // below.
                        if (data.StartsWith("NANO-DS"))
                        {
                            item = new SensorItemVM(DeviceId.Inveo_NanoT)
                            {
                                 Manufacturer = "INVEO",
                                 Model = "NanoTemp (NANO-DS)",
                                 IP = ep.Address.ToString(),
                                 Export = true
                            };
                        }

                        if (item == null)
                            continue;

                        var splitedData = data.Split(Environment.NewLine);
                        if (splitedData.Length > 1)
                            item.Name = splitedData[1];
                        if (splitedData.Length > 2)
                            item.MAC = splitedData[2];

                        // Each matching reply adds an item, so a device that answers twice is
                        // listed twice.
                        results.Add(item);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is the normal way out; any other exception is swallowed and
                        // the loop receives again.
                        break;
                    }
                    catch (Exception) { }
                }
            }, ct);

            // The request is the single UTF-8 byte "D", broadcast on the same port the socket is
            // bound to.
            byte[] senddata = Encoding.UTF8.GetBytes("D");
            await udpClient.SendAsync(senddata, senddata.Length, new IPEndPoint(IPAddress.Broadcast, port));

            try
            {
                // The wait uses the same token, so it stops at the five-second mark; the
                // OperationCanceledException it throws is expected and ignored.
                await task.WaitAsync(ct);
            }
            catch (OperationCanceledException) { }
            // Closing the socket after the wait frees the port, so a later scan on the same
            // address can bind it again.
            udpClient.Client.Dispose();
            udpClient.Close();
            return results;
        }

        /// <summary>
        /// Runs the same five-second broadcast window as GetInveoDevices on its own port, then
        /// makes one HTTP query per reply, one after another. The total time therefore grows with
        /// the number of replies.
        /// </summary>
        public static async Task<IEnumerable<SensorItemVM>> GetPapauchDevices(IPAddress ipAddr)
        {
            int port = 30718;
            var udpClient = new UdpClient() { EnableBroadcast = true };
            udpClient.Client.Bind(new IPEndPoint(ipAddr, port));
            var ts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            List<SensorItemVM> results = new();
            var ct = ts.Token;
            List<(string mac, string ip)> foundedDevices = new();
            Task task = Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        var response = await udpClient.ReceiveAsync(ct);
                        IPEndPoint ep = response.RemoteEndPoint;
                        var data = response.Buffer;
                        // Replies under 30 bytes are dropped before any indexing, which keeps the
                        // reads at index 3 and at 24 to 29 in range. This also drops the 4-byte
                        // request itself if it is heard.
                        if (data.Length < 30)
                            continue;

                        // Only replies with 247 at index 3 count. Bytes 24 to 29 become the MAC as
                        // uppercase hex without separators, so B4 A1 9F 33 C6 1E gives
                        // B4A19F33C61E.
                        if(data[3] == 247)
                        {
                            var mac_addr = new byte[6];
                            Array.Copy(data, 24, mac_addr, 0, 6);
                            var mac = BitConverter.ToString(mac_addr).Replace("-", "");
                            // Only the MAC and the sender address are kept; whether the device is
                            // a Papago is checked over HTTP after the window closes.
                            foundedDevices.Add((mac, ep.Address.ToString()));
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch (Exception) { }
                }
            }, ct);

            byte[] senddata = new byte[] { 0x00, 0x00, 0x00, 246 };
            await udpClient.SendAsync(senddata, senddata.Length, new IPEndPoint(IPAddress.Broadcast, port));

            try
            {
                await task.WaitAsync(ct);
            }
            catch (OperationCanceledException) { }

            // Each address is queried in turn with one shared client. An address whose is.xml does
            // not describe a Papago gives null and is left out, so other models that answered the
            // broadcast are not returned. A device that answered twice is queried and listed
            // twice.
            if (foundedDevices.Any())
            {
                var client = new HttpClient();
                foreach (var foundedDevice in foundedDevices)
                {
                    var item = await TryToGetMoreInfo_Papauch(client, foundedDevice.ip);
                    if(item != null)
                    {
                        // The HTTP answer carries no MAC, so the MAC from the UDP reply is added
                        // here.
                        item.MAC = foundedDevice.mac;
                        results.Add(item);
                    }
                }
            }

            udpClient.Client.Dispose();
            udpClient.Close();
            return results;
        }

        #region Inveo NANO
        /// <summary>
        /// Every request from the returned client carries a Basic authorization header holding
        /// user:password in Base64. Any character outside ASCII becomes '?' before encoding, and
        /// the default credentials apply when none are passed.
        /// </summary>
        public static HttpClient CreateHttpClient_InveoNanoT(string yourusername="admin", string yourpwd= "admin00")
        {
            return new HttpClient
            {
                DefaultRequestHeaders =
                {
                    Authorization = new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.ASCII.GetBytes(
                         $"{yourusername}:{yourpwd}")))
                }
            };
        }

        /// <summary>
        /// Returns true only for status 200. A wrong password shows up as false through the 401
        /// status, not as an exception.
        /// </summary>
        public static async Task<bool> TryTurnOnMQTT_InveoNanoT(HttpClient httpclient, string ip)
        {
            var url = "http://" + ip + "/protect/admin.htm";
            var values = new Dictionary<string, string>
            {
                { "pwd0", "" },
                { "pwd1", "" },
                { "pwd2", "" },
                { "mqtt", "1" },
                { "prog", "1" },
            };

            var content = new FormUrlEncodedContent(values);
            var response = await httpclient.PostAsync(url, content).ConfigureAwait(false);
            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// The config post's status is not checked; the result depends only on the reboot post
        /// returning 200. With a wrong password, that post gets 401 and the result is false.
        /// </summary>
        public static async Task<bool> TrySetupMQTT_InveoNanoT(HttpClient httpclient, string ip)
        {
            //Configure broker
            var url = "http://" + ip + "/protect/config.htm";
            var values = new Dictionary<string, string>
            {
                //{mip}:{mport}, where {mip} is the address of the MQTT broker, specified by the customer, {mport} specifies the port
                { "mip", "mqtt.inveo.com.pl" },
                { "mpor", "1883" },
            };

            var content = new FormUrlEncodedContent(values);
            await httpclient.PostAsync(url, content).ConfigureAwait(false);

            //Reboot for config apply
            url = "http://" + ip + "/protect/reboot.htm";
            content = new FormUrlEncodedContent(new Dictionary<string, string>());
            var response = await httpclient.PostAsync(url, content).ConfigureAwait(false);
            return response.StatusCode == HttpStatusCode.OK;
        }
        #endregion

        //Papauch PAPAGO
        #region PAPAGO
        public static HttpClient CreateHttpClient_Papago(string ip)
        {
            // The Origin and Referer headers name the given ip, so a client made here matches one
            // device only.
            return new HttpClient
            {
                DefaultRequestHeaders =
                {
                    { "Connection", "keep-alive" },
                    { "Accept", "*/*" },
                    { "Accept-Encoding", "gzip, deflate" },
                    { "Sec-GPC", "*1*" },
                    { "Accept-Language", "pl-PL,pl" },
                    { "Origin", $"http://{ip}" },
                    { "Referer", $"http://{ip}/settings.html" }
                }
            };
        }

        /// <summary>
        /// Sends three XML posts to savesettings.xml in order, and each is sent even when an
        /// earlier one failed. The result is true only when the first two replies contain result
        /// status 1 and the third contains status 2. The mac goes into the topic unchanged, so
        /// B4A19F33C61E gives a topic ending in papago/B4A19F33C61E.
        /// </summary>
        public static async Task<bool> TrySetupMQTT_Papago(string ip, string mac)
        {
            // The client made for this ip is disposed when the method returns.
            using var httpClient = CreateHttpClient_Papago(ip);
            //Configure broker
            var topic = $"chip/integra/sensors/papago/{mac}";
            var url = "http://" + ip + "/savesettings.xml";

            bool cmd1_Success = false;
            bool cmd2_Success = false;
            bool cmd3_Success = false;

            //<root><set box="0" /></root>
            var content = new StringContent("<root><set box=\"0\" /></root>", Encoding.UTF8, "text/xml");
            var response = await httpClient.PostAsync(url, content).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var respContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // This is an exact substring match, so a reply that writes the element
                // differently, for example without the space before />, counts as failure.
                cmd1_Success = respContent != null && respContent.Contains("<result status=\"1\" />");
            }

            //<root><set box="5" ip01="0.0.0.0" num00="1" num01="1883" num02="1" num03="0" num05="0" str01="..." str02="b4a19f33c61e" str03="" str05="" /></root>
            var sb = new StringBuilder();
            sb.AppendLine("<root>");
            sb.Append("<set box=\"5\" ip01=\"0.0.0.0\" ");
            sb.Append("num00=\"1\" ");//MQTT enabled
            sb.Append("num01=\"1883\" num02=\"1\" ");//MQTT port
            sb.Append("num03=\"0\" num05=\"0\" ");
            sb.Append($"str01=\"broker.hivemq.com\" str02=\"{topic}\" ");
            sb.Append("str03=\"\" str05=\"\" />");
            sb.AppendLine();
            sb.AppendLine("</root>");
          

            content = new StringContent(sb.ToString(), Encoding.UTF8, "text/xml");
            response = await httpClient.PostAsync(url, content).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var respContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                cmd2_Success = respContent != null && respContent.Contains("<result status=\"1\" />");
            }

            //<root><set box="99" /></root>
            content = new StringContent("<root><set box=\"99\" /></root>", Encoding.UTF8, "text/xml");
            response = await httpClient.PostAsync(url, content).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var respContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The third command counts as successful on status 2, not on status 1 like the
                // first two.
                cmd3_Success = respContent != null && respContent.Contains("<result status=\"2\" />");
            }

            return cmd1_Success && cmd2_Success && cmd3_Success;
        }
        #endregion

        /// <summary>
        /// Returns null for a null client, a blank ip, a non-success status, an empty body, or a
        /// body that does not describe a Papago. Otherwise it returns an item with the ip, fixed
        /// manufacturer and model, and a name when one is found; the caller sets the MAC.
        /// </summary>
        public static async Task<SensorItemVM?> TryToGetMoreInfo_Papauch(HttpClient httpclient, string ip)
        {
            if (httpclient == null || string.IsNullOrWhiteSpace(ip))
                return null;

            var url = $"http://{ip}/is.xml";
            var response = await httpclient.GetAsync(url);
            if (response is null || !response.IsSuccessStatusCode)
                return null;

            var respContent = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrWhiteSpace(respContent))
                return null;

            // Uppercasing makes the markers case-insensitive and uppercases the name, so location
            // Office1 gives Name OFFICE1.
            respContent = respContent.ToUpper();

            // Both markers must appear. DEVICE="PAPAGO is matched as a prefix, so a device value
            // that merely starts with Papago also passes, while TH2E does not.
            if (respContent.Contains("HEARTBEAT") && respContent.Contains("DEVICE=\"PAPAGO"))
            {
                var item = new SensorItemVM(DeviceId.Papauch_Papago)
                {
                    IP = ip,
                    Manufacturer = "Papouch",
                    Model = "Papago",
                    Export = true
                };

                // The pattern allows only letters and digits. A location containing a space or any
                // other character fails to match, which leaves Name unset while the item is still
                // returned.
                var m = Regex.Match(respContent, "LOCATION=\"(?<name>[A-Z0-9]*)\"");
                if (m.Success)
                    item.Name = m.Groups["name"].Value;
                return item;
            }

            return null;
        }
    }
}
