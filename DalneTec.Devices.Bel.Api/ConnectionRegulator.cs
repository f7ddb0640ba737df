using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api.Level1;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace DalneTec.Devices.Bel.Api
{
    /// <summary>
    /// Class that regulates connections with the Hypercam.
    /// </summary>
    internal sealed class ConnectionRegulator
    {
        #region Members
        /// <summary>
        /// Used to signal an error that only needs to be logged once. 
        /// </summary>
        private bool _hasLoggedError;
        #endregion

        #region Constructor
        /// <summary>
        /// A static instance of the singleton class.
        /// </summary>
        private static readonly ConnectionRegulator instance;

        /// <summary>
        /// A dictionary of the available devices re-retrieved during device discovery.
        /// </summary>
        private readonly ConcurrentDictionary<string, BelCameraInfo> _availableDevices;

        /// <summary>
        /// A static constructor to create a new instance of the singleton class.
        /// </summary>
        static ConnectionRegulator()
        {
            // Created once, when the type is first used, so the temperature unit below is set
            // before any discovery or connection call.
            instance = new ConnectionRegulator();
        }

        /// <summary>
        /// Private constructor of singleton class to prevent a new instance by other objects.
        /// </summary>
        private ConnectionRegulator()
        {
            _availableDevices = new ConcurrentDictionary<string, BelCameraInfo>();

            // Applies to the native library for the whole process, not per camera, so every camera
            // read later uses this unit.
            BelAccess.DDAQ_SET_TEMPUNIT(BelAccess.DDAQ_TEMPUNIT.R);
        }

        /// <summary>
        /// Gets a static instance of the singleton class.
        /// </summary>
        public static ConnectionRegulator Instance
        {
            get
            {
                return instance;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Discovers devices on the network.
        /// </summary>
        /// <returns>List of device communication settings used by level1.</returns>
        public List<TCPCommsSettings> DiscoverDevices()
        {
            var foundDevices = new List<TCPCommsSettings>();

            // The same port and an all-zero gateway are reported for every found camera; only
            // address, mask and IP mode come from the discovery list.
            var port = 3969;
            var gateway = IPAddress.Parse("0.0.0.0");
            try
            {
                var bufXml = new StringBuilder(1024 * 100); // 100kB for xml devicelist
                // The native call writes at most the given capacity, so a device list larger than
                // 100 kB is cut off before it is parsed.
                BelAccess.DDAQ_DEVICE_DO_LIST_XML(true, true, bufXml, (uint)bufXml.Capacity);
                var devices = BelCameraInfo.ParseDeviceListXml(bufXml.ToString());
                // The cache is cleared only after parsing succeeds, so a parse failure leaves the
                // previous entries in place.
                _availableDevices?.Clear();

                foreach (var device in devices)
                {
                    // If two entries share an IP address, both are returned here but TryAdd keeps
                    // only the first in the cache.
                    var deviceSettings = new TCPCommsSettings(
                        device.IPAddress,
                        port,
                        device.SubnetMask,
                        gateway,
                        device.IsDHCP ? IPMode.DHCPAutoIP : IPMode.StaticIP,
                        "",
                        true,
                        "BelCamera",
                        Cameras.HyperCam.ToString());
                    foundDevices.Add(deviceSettings);

                    // Cache the info.
                    _availableDevices?.TryAdd(device.IPAddress.ToString(), device);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed; the caller gets whatever was gathered before
                // the exception, possibly an empty list.
                ErrorLogService.Error(
                    GetType(),
                    "Error discovering devices",
                    ex,
                    nameof(DiscoverDevices));
            }

            return foundDevices;
        }

        /// <summary>
        /// Opens a connection to a Bel device on the network.
        /// </summary>
        /// <param name="ipAddress">The IP address of the device to connect to.</param>
        /// <returns>The information about the newly opened connection.</returns>
        internal BelCameraInfo OpenConnection(IPAddress ipAddress)
        {
            string ip = ipAddress.ToString();

            try
            {
                uint newDeviceNumber = 0;
                // Only a cached camera that is still marked connected keeps its device number;
                // otherwise a new free number is requested.
                if (_availableDevices.TryGetValue(ip, out var cameraInfo) && cameraInfo.IsConnected)
                {
                    // Re-use device number of already connected camera.
                    newDeviceNumber = cameraInfo.DeviceNumber;
                }
                else
                {
                    // Find next available device number
                    BelAccess.DDAQ_DEVICE_DO_FIND_FREE_DEVICENO(true, ref newDeviceNumber);
                }

                // Zero means no number was obtained, either because none was free or because the
                // lookup failed; nothing is opened and null is returned.
                if (newDeviceNumber > 0)
                {
                    var ret = BelAccess.DDAQ_DEVICE_DO_OPEN_INTERFACE(newDeviceNumber, ip, null);
                    // Only the low 16 bits of the return code are tested, so zero there counts as
                    // success.
                    if ((ushort)ret == 0)
                    {
                        var info = GetDeviceInformation(newDeviceNumber);
                        // cameraInfo is null when the IP address was not in the cache; otherwise
                        // the cached entry is replaced only if it has not changed in the meantime.
                        if (cameraInfo == null)
                        {
                            // Add camera info to cache.
                            _availableDevices.TryAdd(ip, info);
                        }
                        else
                        {
                            _availableDevices.TryUpdate(ip, info, cameraInfo);
                        }
                        // Resetting the flag after a success lets the next failure be logged
                        // again.
                        _hasLoggedError = false;
                        return info;
                    }

                    // Repeated open failures, for example from polling, are logged once until a
                    // success resets the flag.
                    if (!_hasLoggedError)
                    {
                        ErrorLogService.Error(
                            GetType(),
                            "Error opening camera interface: " + ret.ToString(),
                            nameof(OpenConnection));
                        _hasLoggedError = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(
                    GetType(),
                    $"Error connecting to device using IP address {ip}",
                    ex,
                    nameof(OpenConnection));
            }

            return null;
        }

        /// <summary>
        /// Closes a connection to a Bel device on the network.
        /// </summary>
        /// <param name="ipAddress">IP address of the device to disconnect from.</param>
        internal void CloseConnection(IPAddress ipAddress)
        {
            try
            {
                if (_availableDevices.TryGetValue(ipAddress.ToString(), out var cameraInfo))
                {
                    // The device number comes from the cache, so closing works only for addresses
                    // cached by discovery or by an open call.
                    BelAccess.DDAQ_DEVICE_DO_CLOSE(cameraInfo.DeviceNumber);
                    cameraInfo.IsConnected = false;
                }
                else
                {
                    ErrorLogService.Error(
                        GetType(),
                        $"Unable to close device with IP address {ipAddress}",
                        nameof(CloseConnection));
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(
                    GetType(),
                    $"Error closing device with IP address {ipAddress}",
                    ex,
                    nameof(CloseConnection));
            }
        }

        /// <summary>
        /// Opens a simulated connection clone of an existing device on the network.
        /// </summary>
        /// <param name="ipAddress">The IP address of the existing device.</param>
        /// <returns>The information about the newly opened connection.</returns>
        internal BelCameraInfo OpenSimulatedConnection(IPAddress ipAddress)
        {
            // The simulation file is retrieved from the directory of the entry application
            var applicationPath = System.IO.Path.GetDirectoryName(
                System.Reflection.Assembly.GetEntryAssembly().Location);

            uint newDeviceNumber = 0;
            // Unlike OpenConnection, this always takes a fresh device number and does not catch
            // exceptions.
            BelAccess.DDAQ_DEVICE_DO_FIND_FREE_DEVICENO(true, ref newDeviceNumber);
            if (newDeviceNumber > 0)
            {
                // The simulation file must sit next to the entry executable and be named
                // BelSim.IRD.
                var ret = BelAccess.DDAQ_DEVICE_DO_OPENSIMULATION(newDeviceNumber, applicationPath + "\\BelSim.IRD");
                if ((ushort)ret == 0)
                {
                    var info = GetDeviceInformation(newDeviceNumber);
                    // TryAdd leaves an existing entry for this address unchanged, so the returned
                    // info may differ from what the cache holds.
                    _availableDevices.TryAdd(ipAddress.ToString(), info);
                    return info;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the device information
        /// </summary>
        /// <param name="deviceNumber">THe device number of the Bel camera.</param>
        /// <returns></returns>
        private BelCameraInfo GetDeviceInformation(uint deviceNumber)
        {
            var bufInfo = new StringBuilder(1024 * 10);
            // Information beyond 10 kB is cut off by the buffer capacity.
            BelAccess.DDAQ_DEVICE_GET_INFORMATIONSTRING(deviceNumber, bufInfo, (uint)bufInfo.Capacity);
            return BelCameraInfo.ParseDeviceInfo(deviceNumber, bufInfo.ToString());
        }
        #endregion
    }
}
