/*
 * Lists cameras through the pylon CameraFinder, turns each one's reported network values into a
 * TCPCommsSettings, and caches its ICameraInfo under the IP address text in one process-wide
 * instance. DiscoverDevices rebuilds that cache from scratch on every call. GetCameraInfo reads
 * the cache and checks that the camera still answers a ping. If not, it falls back to a remote
 * announcement and then a fresh scan, which in turn replaces the whole cache.
 */
using Basler.Pylon;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level1;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.NetworkInformation;

namespace DalneTec.Devices.Eber.Api
{
    sealed internal class EberDiscovery
    {
        private static readonly EberDiscovery instance = new();
        /// <summary>
        /// Keyed by the parsed address's ToString() text, while GetCameraInfo looks up with the
        /// caller's string unchanged, so the two must match.
        /// </summary>
        private ConcurrentDictionary<string, ICameraInfo> _discoveredDevices;

        private EberDiscovery()
        {
            _discoveredDevices = new();
        }

        public static EberDiscovery Instance => instance;

        /// <summary>
        /// Discover Eber devices on the network
        /// </summary>
        public List<TCPCommsSettings> DiscoverDevices()
        {
            List<TCPCommsSettings> connectionList = new();
            // Cleared before the scan so the cache holds only cameras found this time, and a
            // camera missing from this scan drops out of later GetCameraInfo lookups.
            _discoveredDevices.Clear();

            try
            {
                foreach (ICameraInfo device in CameraFinder.Enumerate())
                {
                    // A failure on one camera skips only that camera, and the outer catch logs
                    // errors from the enumeration itself.
                    try
                    {
                        IPAddress.TryParse(device.GetValueOrDefault(CameraInfoKey.DeviceIpAddress, "0.0.0.0"), out IPAddress ipAddress);
                        IPAddress.TryParse(device.GetValueOrDefault(CameraInfoKey.SubnetMask, "0.0.0.0"), out IPAddress subnetMask);
                        IPAddress.TryParse(device.GetValueOrDefault(CameraInfoKey.DefaultGateway, "0.0.0.0"), out IPAddress gateway);
                        // Only the exact text "6" selects DHCP; any other value, and the "5" used
                        // when the key is absent, gives Static.
                        IPMode ipMode = device.GetValueOrDefault(CameraInfoKey.DeviceCurrentIpConfiguration, "5") == "6" ? IPMode.DHCP : IPMode.Static;
                        string deviceMac = device.GetValueOrDefault(CameraInfoKey.DeviceMacAddress, "0");
                        // A missing key gives 4400, and text that does not parse as an integer
                        // leaves the port at 0.
                        int.TryParse(device.GetValueOrDefault(CameraInfoKey.PortNr, "4400"), out int portNumber);
                        string model = device.GetValueOrDefault(CameraInfoKey.ModelName, "");
                        Cameras eberModel = Cameras.NirvanaSCL;
                        // Models whose name starts with "sc" map to Nirvana, and every other name,
                        // including an empty one, stays NirvanaSCL.
                        if (model.StartsWith("sc"))
                            eberModel = Cameras.Nirvana;
                        
                        TCPCommsSettings connection = new(ipAddress, portNumber, subnetMask, gateway, ipMode, "", true, "EberCamera", eberModel.ToString())
                        {
                            DeviceMACAddress = PhysicalAddress.Parse(deviceMac)
                        };
                        connectionList.Add(connection);
                        // TryAdd keeps the first camera for a repeated address, while the list
                        // above still gets an entry per camera.
                        _discoveredDevices.TryAdd(ipAddress.ToString(), device);
                    }
                    catch (Exception)
                    { }
                }

            }
            catch(Exception error)
            {
                ErrorLogService.Error(GetType(), "Error discovering devices", error, nameof(DiscoverDevices));
            }
            return connectionList;
        }

        public ICameraInfo GetCameraInfo(string ipAddress)
        {
            if (_discoveredDevices.TryGetValue(ipAddress, out ICameraInfo info))
            {
                try
                {
                    // A camera that does not answer a ping counts as no longer usable, which
                    // removes the cached entry below.
                    using Ping ping = new();
                    if (ping.Send(ipAddress).Status == IPStatus.Success)  //check if the device is still available
                        return info;
                }
                catch
                { }
                _discoveredDevices.TryRemove(ipAddress, out _);
            }
            ICameraInfo newInfo = null;
            try //not discovered, but maybe on a different subnet, sending an announcement can find this
            {
                newInfo = IpConfigurator.AnnounceRemoteDevice(ipAddress);
                if (newInfo != null)
                    return newInfo;

                DiscoverDevices(); // in case it has been rebooted, this will find and store settings
                if (_discoveredDevices.TryGetValue(ipAddress, out info))
                    return info;
            }
            catch
            { }
            finally
            {
                // The announcement is withdrawn unless it found the camera, so an announced camera
                // stays reachable for the caller.
                if (newInfo == null)
                    IpConfigurator.RenounceRemoteDevice(ipAddress);
            }
            // Reached when the cached camera failed its ping, the announcement found nothing and a
            // rescan did not list the address.
            return null;
        }
    }
}
