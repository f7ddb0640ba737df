/*
 * Finds System5 devices on the local IPv4 networks by UDP broadcast. For each IPv4 address of this
 * host, it binds a UdpClient to that address, broadcasts a fixed four-byte probe and polls for
 * replies for about 200 ms. Each reply is scanned for the ASCII text "System5". A match yields a
 * TCPCommsSettings built from the sender's address, and matches from every interface are collected
 * into one list.
 */
namespace DalneTec.Devices.System5.Api
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    using Devices.Api.Level1;
    using DalneTec.Common.Enumerations;

    /// <summary>
    /// Its private constructor blocks construction from outside the class. Discovery is static and
    /// returns CommsSettings rather than DeviceEntry instances.
    /// </summary>
    internal class DeviceEntry
    {
        /// <summary>
        /// The same port is used for the local bind and the broadcast destination.
        /// </summary>
        private const int _udpBroadcastPort = 23;
        private const string _udpBroadcastIPAddressString = "255.255.255.255";

        private const string _system5String = "System5";

        public string Name { get; set; }

        public string IpAddress { get; set; }

        public string MacAddress { get; set; }

        /// <summary>
        /// Properties start as empty strings rather than null.
        /// </summary>
        private DeviceEntry()
        {
            this.Name = string.Empty;

            this.IpAddress = string.Empty;

            this.MacAddress = string.Empty;
        }

        /// <summary>
        /// Returns an empty list if the host has no IPv4 address or no reply matches. The call
        /// takes roughly 200 ms per IPv4 address.
        /// </summary>
        internal static List<CommsSettings> DiscoverDevices()
        {
            var aSearchKey = Encoding.ASCII.GetBytes(_system5String);
            var aHostName = Dns.GetHostName();
            var aFoundDevices = new List<CommsSettings>();
            var aEntry = Dns.GetHostEntry(aHostName);
            for (int i = 0; i < aEntry.AddressList.Length; i++)
            {
                if (aEntry.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    // Binding to this interface's address sends the broadcast out through it. A
                    // failed bind throws out of the method, since nothing here catches it.
                    using (var aBroadcaster = new UdpClient(new IPEndPoint(aEntry.AddressList[i], _udpBroadcastPort)))
                    {
                        aBroadcaster.EnableBroadcast = true;
                        var aDestinationAddress = new IPEndPoint(IPAddress.Parse(_udpBroadcastIPAddressString), _udpBroadcastPort);
                        aBroadcaster.Send([0xFF, 0x04, 0x02, 0xFB], 4, aDestinationAddress);

                        Stopwatch aStopWatch = new Stopwatch();
                        aStopWatch.Start();
                        // Receive overwrites this with the sender's endpoint, which is later read
                        // as the device address.
                        var aAnyAddress = new IPEndPoint(IPAddress.Any, 0);
                        // Polling Available instead of blocking in Receive lets the loop end after
                        // 200 ms even when no reply comes. With the 30 ms sleep, at most one
                        // datagram is read per pass.
                        while (aStopWatch.ElapsedMilliseconds < 200)
                        {
                            if (aBroadcaster.Available > 0)
                            {
                                var aData = aBroadcaster.Receive(ref aAnyAddress);
                                // The bound keeps the byte after the key in range. With a 7-byte
                                // key and 10 bytes of data, x runs from 0 to 2, and the last read
                                // index is 2+7=9.
                                for (int x = 0; x < (aData.Length - aSearchKey.Length); x++)
                                {
                                    bool isMatch = true;
                                    for (int j = 0; j < aSearchKey.Length; j++)
                                    {
                                        if (aData[x + j] != aSearchKey[j])
                                        {
                                            isMatch = false;
                                            break;
                                        }
                                    }

                                    if (isMatch)
                                    {
                                        bool aIsSpotPlus = false;
                                        // The byte right after the key selects the model string.
                                        if (aData[x + aSearchKey.Length] == 0x2B)
                                        {
                                            aIsSpotPlus = true;
                                        }

                                        // The sender's address serves as both the IP and the name
                                        // string, and the TCP port is fixed at 502.
                                        CommsSettings commsSettings = new TCPCommsSettings(aAnyAddress.Address, 502, null, null, IPMode.V4, aAnyAddress.Address.ToString(), true, _system5String, aIsSpotPlus ? "SPOT+" : "SPOT");

                                        aFoundDevices.Add(commsSettings);
                                        // Each datagram adds at most one entry. Replies are not
                                        // de-duplicated, so a device heard on several interfaces
                                        // is listed once per interface.
                                        break;
                                    }
                                }
                            }

                            Thread.Sleep(30);
                        }

                        aStopWatch.Stop();
                        aBroadcaster.Close();
                    }
                }
            }

            return aFoundDevices;
        }
    }
}
