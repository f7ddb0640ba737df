using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api.Level1;

namespace DalneTec.Devices.Danu.Api
{
    internal sealed class DanuDiscovery
    {
        private static readonly DanuDiscovery instance;

        /// <summary>
        /// Explicit static ctor to tell C# compiler
        /// lazy initialization is required
        /// </summary>
        static DanuDiscovery()
        {
            // A static constructor runs once, before Instance is first read, so every caller
            // shares this one object.
            instance = new DanuDiscovery();
        }

        private DanuDiscovery()
        {
        }

        public static DanuDiscovery Instance => instance;

        public List<TCPCommsSettings> DiscoverDevices()
        {
            var devices = new List<TCPCommsSettings>();

            devices.AddRange(Discover3XRandMIRCameras());
            // The UDP results are passed in so the TCP scan does not probe or list the same camera
            // twice.
            devices.AddRange(DiscoverArcFtieCameras(devices));

            return devices;
        }

        private List<TCPCommsSettings> Discover3XRandMIRCameras()
        {
            var devices = new List<TCPCommsSettings>();
            var cameraTypes = new (string, Cameras)[]
            {
                ("LWIR640\r", Cameras.LWIR),
                ("MIR640\r", Cameras.MIRPlusBroadband),
                ("MWIRC640\r", Cameras.MIRPlus),
                ("WDR NIR Cam", Cameras.NIR3XR),
                ("MWIRS640\r", Cameras.MWIRSFPA),
            };

            try
            {
                // Cycle through all network cards listed on the host machine
                IPHostEntry host;
                host = Dns.GetHostEntry(Dns.GetHostName());
                for (int i = 0; i < host.AddressList.Length; i++)
                {
                    // AddressList can also hold IPv6 addresses, and those are skipped because the
                    // probe uses IPv4 broadcast.
                    if (host.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        try
                        {
                        var remote = new IPEndPoint(IPAddress.Parse("255.255.255.255"), 23);
                        // Binding to the local interface address makes the broadcast leave through
                        // that card. A failure here, such as the port already being bound, is
                        // logged and discovery moves on to the next interface.
                        using var udpClient = new UdpClient(new IPEndPoint(host.AddressList[i], 23));
                        udpClient.EnableBroadcast = true;
                        udpClient.Send(new byte[] { 255, 4, 2, 251 }, 4, remote);

                        var sw = new Stopwatch();
                        sw.Start();
                        var fromAddress = new IPEndPoint(IPAddress.Any, 0);
                        // Replies are collected for 200 ms per interface. Polling Available and
                        // sleeping 30 ms when it is empty means Receive is only called once data
                        // is waiting, so the loop cannot block past the window.
                        while (sw.ElapsedMilliseconds < 200)
                        {
                            if (udpClient.Available == 0)
                            {
                                System.Threading.Thread.Sleep(30);
                                continue;
                            }
                            var response = udpClient.Receive(ref fromAddress);
                            // Only 84-byte replies are parsed; any other length is dropped and the
                            // loop waits for the next one.
                            if (response.Length != 84)
                                continue;

                            // Check for the correct camera type.
                            foreach (var (camString, camEnum) in cameraTypes)
                            {
                                var bCam = Encoding.ASCII.GetBytes(camString);
                                var bFound = true;

                                // The model string's ASCII bytes are compared with the reply from
                                // offset 24. For example, "LWIR640\r" is 8 bytes and must equal
                                // response[24] through response[31], including the carriage
                                // return.
                                for (int j = 0; j < bCam.Length; j++)
                                    if (bCam[j] != response[j + 24])
                                    {
                                        bFound = false;
                                        break;
                                    }

                                if (!bFound)
                                    continue;

                                // The camera address comes from the UDP sender, not from the reply
                                // body, and the command port is fixed at 1040.
                                IPAddress testIp = fromAddress.Address;
                                int testPort = 1040;

                                // The two address use the same Subnet Mask
                                const string DEFAULT_SUBNET_MASK = "255.0.0.0";

                                IPAddress defSubnet = IPAddress.Parse(DEFAULT_SUBNET_MASK);
                                IPAddress newSubnet = IPAddress.Parse(DEFAULT_SUBNET_MASK);

                                if (bFound)
                                {
                                    var inputs = new TCPCommsSettings(testIp, testPort, defSubnet, newSubnet, IPMode.DHCP, "", true, "DanuCamera", camEnum.ToString());
                                    // BitConverter.ToString turns reply bytes 9 to 14 into
                                    // dash-separated hex pairs, which is a form
                                    // PhysicalAddress.Parse accepts.
                                    inputs.DeviceMACAddress = PhysicalAddress.Parse(BitConverter.ToString(response, 9, 6));
                                    devices.Add(inputs);
                                }
                            }
                        }
                        sw.Stop();
                        }
                        catch (Exception ex)
                        {
                            ErrorLogService.Error(GetType(), "Error discovering NIR 3XR cameras", ex, "Discover3XRandMIRCameras");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This outer handler catches failures of the host name lookup itself.
                // Per-interface failures are caught inside the loop so the other cards are still
                // tried.
                ErrorLogService.Error(GetType(), "Error discovering NIR 3XR cameras", ex, "Discover3XRandMIRCameras");
            }

            return devices;
        }

        private List<TCPCommsSettings> DiscoverArcFtieCameras(List<TCPCommsSettings> existingDevices = null)
        {
            var devices = new List<TCPCommsSettings>();

            const int ipSubNetVal = 100;
            int numSubNets = 11;
            // Index i - 100 maps an address's last octet to a slot. ipSubNetVal 100 with 11 slots
            // covers .100 to .110.
            bool[] subNetTaken = new bool[numSubNets];
            for (int i = 0; i < numSubNets; i++)
                subNetTaken[i] = false;
            if (existingDevices != null)
            {
                foreach (var device in existingDevices)
                {
                    for (int i = ipSubNetVal; i < (ipSubNetVal + numSubNets); i++)
                    {
                        if ("10.1.10." + i.ToString() == device.DeviceIPAddress.ToString())
                            subNetTaken[i - ipSubNetVal] = true;
                    }
                }
            }

            try
            {
                // Cycle through all IP addresses from 10.1.10.100 to 10.1.10.110
                for (int i = ipSubNetVal; i < (ipSubNetVal + numSubNets); i++)
                {
                    if (subNetTaken[i - ipSubNetVal])
                        continue;

                    var testIP = "10.1.10." + i.ToString();

                    // Ping the machine
                    if (!Helper.PingHost(testIP))
                        continue;

                    DeviceTcp cam = new DeviceTcp();
                    try
                    {
                        // Create a TCP/IP client to see if any cameras are there
                        if (cam.ConnectToDevice(new IPEndPoint(IPAddress.Parse(testIP), 1040)))
                        {
                            string response;
                            // SendCommand returns only the text after the echoed command and its
                            // success flag, so the checks below see the version payload.
                            if (cam.SendCommand("VER", out response))
                            {
                                // A reply starting with "ARC" is listed as FTIE. A reply starting
                                // with "WDR" is not added here, and every other reply is listed as
                                // CEDX.
                                if (response.StartsWith("ARC"))
                                {
                                    var inputs = new TCPCommsSettings(
                                        IPAddress.Parse(testIP), 1040, IPAddress.Parse("255.0.0.0"), IPAddress.Parse("255.0.0.0"), IPMode.DHCP, "", true, "DanuCamera",
                                        Cameras.FTIE.ToString());
                                    devices.Add(inputs);
                                }
                                else if (!response.StartsWith("WDR"))
                                {
                                    var inputs = new TCPCommsSettings(
                                        IPAddress.Parse(testIP), 1040, IPAddress.Parse("255.0.0.0"), IPAddress.Parse("255.0.0.0"), IPMode.DHCP, "", true, "DanuCamera",
                                        Cameras.CEDX.ToString());
                                    devices.Add(inputs);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The connection is closed in finally so each address is released before
                        // the next one is tried, even when a command throws.
                        cam?.DisconnectFromDevice();
                        cam = null;
                    }                
                }
            }
            catch (Exception ex)
            {
                // A single exception here ends the whole range scan. The cameras already added are
                // still returned.
                ErrorLogService.Error(GetType(), "Error while discovering ARC and FTI-E cameras", ex, "DiscoverArcFtieCameras");
            }

            return devices;
        }

    }
}
