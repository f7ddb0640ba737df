using DalneTec.Devices.Api.Level1;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DalneTec.Devices.Actuator.Api
{
    internal class DeviceEntry
    {
        private const int _udpBroadcastPort = 23;

        private const string _udpBroadcastIPAddressString = "255.255.255.255";

        private const string _matchString = "LAND Actuator";

        /// <summary>
        /// Private and never called here; instances are not created, only settings are returned.
        /// </summary>
        private DeviceEntry()
        {
            Name = string.Empty;
            IpAddress = string.Empty;
            MacAddress = string.Empty;
        }

        public string Name { get; set; }

        public string IpAddress { get; set; }

        public string MacAddress { get; set; }

        /// <summary>
        /// Blocks the calling thread for about two seconds per IPv4 adapter.
        /// </summary>
        internal static List<CommsSettings> DiscoverDevices()
        {
            byte[] searchString = Encoding.ASCII.GetBytes(_matchString);

            string hostName = Dns.GetHostName();
            List<CommsSettings> settingsList = new List<CommsSettings>();

            IPHostEntry ipHostEntry = Dns.GetHostEntry(hostName);

            // Get a list of all local network adapters, and do a "UDP-broadcast" for each one
            for (int i = 0; i < ipHostEntry.AddressList.Length; i++)
            {
                // Only interested in network adapters with proper IP addresses.
                if (ipHostEntry.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    // Binding to each IPv4 adapter's own address makes the broadcast leave through
                    // that adapter, so every subnet the host sits on is queried in turn.
                    using (UdpClient udpClient = new UdpClient(new IPEndPoint(ipHostEntry.AddressList[i], _udpBroadcastPort)))
                    {
                        udpClient.EnableBroadcast = true;
                        IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(_udpBroadcastIPAddressString), _udpBroadcastPort);

                        /// UDP broadcast string, as defined in the DS-312 manual:
                        byte[] broadcastRequest = new byte[] { 0xFF, 0x04, 0x02, 0xFB };

                        // Uses UDP to broadcast the string
                        udpClient.Send(broadcastRequest, 4, endPoint);

                        // Keeps track of the amount of time we will wait for instruments to respond
                        Stopwatch responseWatch = new Stopwatch();
                        responseWatch.Start();

                        IPEndPoint instrumentEndpoint = new IPEndPoint(IPAddress.Any, 0);

                        // Respond to the UDP broadcast
                        while (responseWatch.ElapsedMilliseconds < 2000)
                        {
                            // Receive blocks, so it is only called when data is already queued;
                            // this keeps the loop inside its 2000 ms window.
                            if (udpClient.Available > 0)
                            {
                                // Reads any response to the UDP broadcast.
                                byte[] receivedBytes = udpClient.Receive(ref instrumentEndpoint);

                                // Searches through the response for the search string
                                for (int j = 0; j <= receivedBytes.Length - searchString.Length; j++)
                                {
                                    bool isMatch = true;

                                    for (int k = 0; k < searchString.Length; k++)
                                    {
                                        if (receivedBytes[j + k] != searchString[k])
                                        {
                                            isMatch = false;
                                            break;
                                        }
                                    }

                                    // A reply counts as a device only if the ASCII text "LAND
                                    // Actuator" appears somewhere in it; other UDP traffic on the
                                    // port is ignored.
                                    if (isMatch)
                                    {
                                        // Adds new settings for the "newly discovered" device.
                                        CommsSettings settings = new TCPCommsSettings(instrumentEndpoint.Address, 502,
                                            null, null, DalneTec.Common.Enumerations.IPMode.DHCP, instrumentEndpoint.Address.ToString(), true, "Actuator", "Actuator");
                                        settingsList.Add(settings);
                                        // One settings entry per matching datagram; a device that
                                        // answers twice, or on two adapters, is added twice.
                                        break;
                                    }
                                }
                            }

                            // Polls the socket about every 30 ms until the window ends, so each
                            // adapter adds roughly two seconds to discovery.
                            Thread.Sleep(30);
                        }
                        
                        // End of UDP broadcast response search
                        responseWatch.Stop();
                        udpClient.Close();
                    }
                }
            }

            // Empty when no adapter has an IPv4 address or no device answered.
            return settingsList;
        }
    }
}
