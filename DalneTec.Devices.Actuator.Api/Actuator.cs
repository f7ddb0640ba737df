/*
 * Drives a networked actuator through Modbus registers and mirrors its state into tags through
 * TagCreator. Connect, ConnectDevice or Reconnect open the shared ModbusClient; in simulation mode
 * the client is skipped. On success they start two background threads: one copies live and
 * configuration registers into tags, the other watches the scanning register and reads the scan
 * buffer once a scan ends. A failed connection falls back to Ready and starts connection polling.
 * Register accessors read or write one fixed register and return a default when a read fails;
 * positions are raw counts around a center of 600 at 0.1 degree per count, and temperatures are
 * tenths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalneTec.Common;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Actuator.Api.Resources;
using DalneTec.DALTATO.Common;
using DalneTec.Tags;
using DalneTec.Modbus;

namespace DalneTec.Devices.Actuator.Api
{
    /// <summary>
    /// The Export attribute lets a composition container find this class as a Device, and the
    /// metadata attribute tags it with the device type "Actuator".
    /// </summary>
    [Export(typeof(Device))]
    [DeviceMetaData(DeviceType = "Actuator")]
    public class Actuator : Device
    {
        /// <summary>
        /// This single client is shared by every register accessor and both background threads.
        /// Connect, Disconnect, Read and Write all go through this instance.
        /// </summary>
        private ModbusClient _client = new ModbusClient();
        /// <summary>
        /// Holds the last recorded error for GetLastError. Connection paths overwrite it several
        /// times, so it reflects only the most recent step.
        /// </summary>
        private DeviceSDKErrorEventArgs _lastError;

        /// <summary>
        /// Loop flag for UpdateScanBackgroundThread. StartUpdateScanTimer sets it and
        /// StopUpdateScanTimer clears it; the thread checks it once per 30 ms pass.
        /// </summary>
        private bool _runUpdateThreads = true;
        /// <summary>
        /// Loop flag for UpdateBackgroundThread. StartUpdateTimer sets it and StopUpdateTimer
        /// clears it; the thread checks it once per 100 ms pass.
        /// </summary>
        private bool _runBgThread = true;

        /// <summary>
        /// Read only by UpdateScanBackgroundThread: while it is null, a disconnected pass there
        /// calls StartConnectionPolling.
        /// </summary>
        private Ping actuator_ping;

        /// <summary>
        /// Runs UpdateBackgroundThread. A non-null value stops StartUpdateTimer from creating
        /// another thread.
        /// </summary>
        private Thread _pollingUpdateThread;
        /// <summary>
        /// Runs UpdateScanBackgroundThread. A non-null value stops StartUpdateScanTimer from
        /// creating another thread.
        /// </summary>
        private Thread _scanPollUpdateThread;

        // Commands
        private const string SetPositionCmd = "SetPosition";
        /// <summary>
        /// SetCommand compares an incoming tag name against these command names to choose what to
        /// do.
        /// </summary>
        private const string ScanNowCmd = "ScanNow";
        private const string ToggleLedCmd = "ToggleLed";

        // Constants
        private const short CenterPos = 600;

        /// <summary>
        /// Every tag this class adds, updates or removes is keyed by this prefix. When no comms
        /// settings are set it is null, and the guarded tag methods then do nothing.
        /// </summary>
        public override string TagIdPrefix
        {
            get
            {
                return _tcpCommsSettings?.UserDeviceName;
            }
        }

        /// <inheritdoc />
        public override void Connect()
        {
            // Status is set to Ready before the enable check, so a disabled device also ends in
            // Ready.
            _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Ready;
            try
            {
                if (_tcpCommsSettings.IsDeviceEnable)
                {
                    // The connection runs on the thread pool, so Connect returns at once. Only
                    // exceptions thrown on this thread reach the catch below; failures inside
                    // StartConnectionProcess are not seen here.
                    Task.Run(() =>
                    {
                        StartConnectionProcess();
                    });
                }
                else
                {
                    UpdateTagsAfterDisconnection();
                }
            }
            catch (DeviceSDKException)
            {
                // On invalid settings the error is recorded and the disconnected tag state is
                // published, instead of letting the exception escape.
                _lastError = new DeviceSDKErrorEventArgs((int)DeviceErrors.ErrorCode.InvalidParameters, "InvalidParameters");
                UpdateTagsAfterDisconnection();
            }
        }

        /// <inheritdoc />
        public override void DeregisterAllTags()
        {
            // Uses the same guard as RegisterAllTags, so tags are only removed when a prefix
            // exists to build their ids.
            if (TagCreator != null && !string.IsNullOrWhiteSpace(TagIdPrefix))
            {
                TagCreator.RemoveTag(new TagId(TagIdPrefix, RegisterParam.FirmwareVersion.ToString()));
                TagCreator.RemoveTag(new TagId(TagIdPrefix, RegisterParam.IPAddress.ToString()));
                TagCreator.RemoveTag(new TagId(TagIdPrefix, RegisterParam.CorF.ToString()));
                TagCreator.RemoveTag(new TagId(TagIdPrefix, RegisterParam.MACaddress.ToString()));
                TagCreator.RemoveTag(new TagId(TagIdPrefix, RegisterParam.IsConnected.ToString()));
                TagCreator.RemoveTag(new TagId(TagIdPrefix, RegisterParam.IsErroneous.ToString()));
                TagCreator.RemoveTag(new TagId(TagIdPrefix, RegisterParam.OperationMode.ToString()));
                TagCreator.RemoveTag(new TagId(TagIdPrefix, RegisterParam.IsDeviceEnabled.ToString()));
                TagCreator.RemoveTag(new TagId(TagIdPrefix, RegisterParam.StaticIP.ToString()));
                TagCreator.RemoveTag(new TagId(TagIdPrefix, RegisterParam.LastScanTime.ToString()));
                TagCreator.RemoveTag(new TagId(TagIdPrefix, RegisterParam.IsScanning.ToString()));
                TagCreator.RemoveTag(new TagId(TagIdPrefix, RegisterParam.IsLedEnabled.ToString()));
            }
        }

        /// <inheritdoc />
        public override void Disconnect()
        {
            // The stop work runs on a background task. Use is cleared after that task is queued,
            // so a polling pass that is already running can still see Use as true.
            StartDisconnectionProcess();
            _tcpCommsSettings.Use = false;
        }

        /// <inheritdoc />
        public override Type GetCommsType()
        {
            // Tells callers which settings type SetCommsSettings expects. Any other type passed
            // there is ignored.
            return typeof(TCPCommsSettings);
        }

        /// <inheritdoc />
        public override IEnumerable<SupportedDevice> SupportedDevices
        {
            get
            {
                // A new list is built on each access, with a single entry describing this device.
                return new List<SupportedDevice> {new SupportedDevice
                    (
                    DeviceLevel1Enumerations.DeviceCategory.Instrument,
                    "Actuator",
                    "Actuator",
                    "SPOT Actuator"
                    )};
            }
        }

        /// <inheritdoc />
        public override DeviceLevel1Enumerations.DeviceCategory GetDeviceCategory()
        {
            return DeviceLevel1Enumerations.DeviceCategory.Instrument;
        }

        /// <inheritdoc />
        public override string GetDeviceType()
        {
            return "Actuator";
        }

        /// <inheritdoc />
        public override string GetFirmwareVersion()
        {
            // The raw short from register 1 is widened to double and formatted, so 15 becomes
            // "15". A failed read gives "0".
            return GetFirmwareVersionInternal().ToString();
        }

        /// <inheritdoc />
        public DeviceSDKErrorEventArgs GetLastError()
        {
            return _lastError;
        }

        /// <inheritdoc />
        public override string GetSDKVersion()
        {
            // Reports the version of the assembly holding the runtime type, so a subclass in
            // another assembly would report that assembly's version.
            return Assembly.GetAssembly(GetType()).GetName().Version.ToString();
        }

        /// <inheritdoc />
        public override void LoadConfiguration(string filePath)
        {
        }

        /// <inheritdoc />
        public override void RegisterAllTags()
        {
            // Adds all tags used by the update threads, UpdateConfigurationTags and
            // SimulateAllTags. Each TagId pairs the prefix with an enum name. The position tags
            // pass -30 and 30, which match the degrees PositionAsDegrees gives for the default
            // scan limits 300 and 900.
            if (TagCreator != null && !string.IsNullOrWhiteSpace(TagIdPrefix))
            {
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.FirmwareVersion.ToString()), "", System.String.Empty,
                    System.String.Empty, System.String.Empty, TagAccess.Read, null, TagStatus.Unknown, false, false);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.IPAddress.ToString()), "", System.String.Empty,
                    System.String.Empty, System.String.Empty, TagAccess.Read, null, TagStatus.Unknown, true, false);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.CorF.ToString()), "", System.String.Empty,
                    System.String.Empty, System.String.Empty, TagAccess.Read, null, TagStatus.Unknown, false, false);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.MACaddress.ToString()), "", System.String.Empty,
                    System.String.Empty, System.String.Empty, TagAccess.Read, null, TagStatus.Unknown, false, false);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.IsConnected.ToString()), "", false, false, false,
                    TagAccess.Read, null, TagStatus.Unknown, true, false);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.IsErroneous.ToString()), "", false, false, false,
                    TagAccess.Read, null, TagStatus.Unknown, true, false);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.OperationMode.ToString()), "", 0, 0, 2,
                    TagAccess.Read, null, TagStatus.Unknown, false, false);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.IsDeviceEnabled.ToString()), "", true, false,
                    false, TagAccess.Read, null, TagStatus.Unknown, false, false);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.StaticIP.ToString()), "", System.String.Empty,
                    System.String.Empty, System.String.Empty, TagAccess.Read, null, TagStatus.Unknown, true, false);
                // ScanTemperatures and LastScanTime below use a shorter AddTag overload than the
                // other tags, because they hold a collection and a timestamp.
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.ScanTemperatures.ToString()), "",
                    new TimedDoubleCollection(new List<TimedDouble>()),
                    new TimedDoubleCollection(new List<TimedDouble>()), new TimedDoubleCollection(new List<TimedDouble>()),
                    TagAccess.Read, TagStatus.Unknown, true);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.ScanRangeStart.ToString()), "", 0d, -30d, 30d,
                    TagAccess.Read, null, TagStatus.Unknown, true, false);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.ScanRangeEnd.ToString()), "", 0d, -30d, 30d,
                    TagAccess.Read, null, TagStatus.Unknown, true, false);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.HotSpotPosition.ToString()), "", 0d, -30d, 30d,
                    TagAccess.Read, null, TagStatus.Unknown, true, true);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.MinimumTemperature.ToString()), "", 0d, 0d, 0d,
                    TagAccess.Read, null, TagStatus.Unknown, true, false);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.MaximumTemperature.ToString()), "", 0d, 0d, 2000d,
                    TagAccess.Read, null, TagStatus.Unknown, true, false);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.CurrentPosition.ToString()), "", 0d, 0d, 0d,
                    TagAccess.Read, null, TagStatus.Unknown, true, true);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.CurrentTemperature.ToString()), "", 0d, 0d, 2000d,
                    TagAccess.Read, null, TagStatus.Unknown, true, true);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.SetPosition.ToString()), "", 0d, -30d, 30d,
                    TagAccess.Read, null, TagStatus.Unknown, true, false);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.LastScanTime.ToString()), "", DateTime.Now,
                    null, null, TagAccess.Read, TagStatus.Unknown, true, false);

                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.IsScanning.ToString()), "", false, false, true,
                    TagAccess.Read, null, TagStatus.Unknown, true, true);
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.IsLedEnabled.ToString()), "", false, false, true,
                    TagAccess.Read, null, TagStatus.Unknown, true, false);
            }
        }

        /// <inheritdoc />
        public override void SaveConfiguration(string filePath)
        {
        }

        /// <inheritdoc />
        public override void SetCommsSettings(CommsSettings commsSettings)
        {
            // A settings object of any other type leaves the current settings in place.
            var newCommsSettings = commsSettings as TCPCommsSettings;

            if (newCommsSettings != null)
            {
                _tcpCommsSettings = newCommsSettings;
                // Use marks the device as wanted. StartConnectionProcess, ConnectDevice and
                // Reconnect all require it before connecting.
                _tcpCommsSettings.Use = true;
            }
        }

        /// <inheritdoc />
        public override string Tunnel(string password, string command)
        {
            // Not supported as DALTATO doesn't access devices other than Leveller thermometers...
            _lastError = new DeviceSDKErrorEventArgs((int)DeviceErrors.ErrorCode.NotSupported, DeviceErrors.MessageAndDescription(DeviceErrors.ErrorCode.NotSupported));
            // Always throws after recording the NotSupported error, so callers can read the same
            // error from GetLastError.
            throw new DeviceSDKException(this, _lastError);
        }

        /// <inheritdoc />
        public override void SetCommand(TagId tagId, object command)
        {
            // Commands addressed to another device's prefix are ignored.
            if (tagId.DeviceName != TagIdPrefix)
            {
                return;
            }

            if (tagId.TagName == SetPositionCmd)
            {
                // Only a boxed double is accepted; an int or a string command is dropped without a
                // write.
                if (command is double)
                {
                    SetPosition((double)command);
                }
            }
            else if (tagId.TagName == ScanNowCmd)
            {
                Scan();
            }
            else if (tagId.TagName == ToggleLedCmd)
            {
                // Reads and writes in two steps. If the read fails, IsLEDEnabled returns false, so
                // the toggle then writes 1.
                var enabled = IsLEDEnabled();
                SetLEDEnabled(!enabled);
            }
        }

        /// <inheritdoc />
        protected override IEnumerable<CommsSettings> Discovery()
        {
            try
            {
                // A discovery failure is recorded in _lastError and an empty list is returned, so
                // callers never see the exception.
                return DeviceEntry.DiscoverDevices();
            }
            catch (Exception ex)
            {
                _lastError = new DeviceSDKErrorEventArgs((int)DeviceErrors.ErrorCode.DeviceDiscoveryFailed,
                    ex.ToString());
            }

            return new List<CommsSettings>();
        }

        /// <inheritdoc />
        protected override void UpdateConfigurationTags()
        {
            // Each getter below does its own Modbus read and falls back to its default on failure.
            // StaticIP is the inverse of IsDhcp, so a failed DHCP read reports a static IP.
            if (TagCreator != null && !string.IsNullOrWhiteSpace(TagIdPrefix))
            {
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IsConnected.ToString()), IsConnected);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IsDeviceEnabled.ToString()), _tcpCommsSettings.IsDeviceEnable);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.FirmwareVersion.ToString()), GetFirmwareVersion());
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IPAddress.ToString()), GetIPAddress());
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.CorF.ToString()), GetTemperatureUnits());
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.MACaddress.ToString()), GetMacAddress());
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.OperationMode.ToString()), (int)GetScanCompletionMode());
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.StaticIP.ToString()), !IsDhcp());
            }
        }

        /// <summary>
        /// Used by UpdateBackgroundThread in simulation mode. It writes fixed values and a random
        /// scan buffer instead of reading registers, so no client connection is needed.
        /// </summary>
        private void SimulateAllTags()
        {
            if (TagCreator != null && !string.IsNullOrWhiteSpace(TagIdPrefix))
            {
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IsConnected.ToString()), true);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IsDeviceEnabled.ToString()), _tcpCommsSettings.IsDeviceEnable);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.FirmwareVersion.ToString()), "15");
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IPAddress.ToString()), _tcpCommsSettings.DeviceIPAddress.ToString());
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.CorF.ToString()), "C");
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.MACaddress.ToString()), "HHHHHHHH");
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.OperationMode.ToString()), 0);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.StaticIP.ToString()), true);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.ScanRangeStart.ToString()), -10d);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.ScanRangeEnd.ToString()), 10d);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.HotSpotPosition.ToString()), 5d);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.MinimumTemperature.ToString()), 200d);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.MaximumTemperature.ToString()), 1500d);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.LastScanTime.ToString()), DateTime.Now);

                var scanBuffer = SimulateScanBuffer();
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.ScanTemperatures.ToString()), scanBuffer);

                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.CurrentPosition.ToString()), 5.1d);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.CurrentTemperature.ToString()), 700.2d);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.SetPosition.ToString()), 5.1d);
            }
        }

        /// <summary>
        /// Returns 200 samples, 1 ms apart, ending about now. Each value is a random integer from
        /// 200 to 1499 plus a fraction, rounded to one decimal, so values fall between 200.0 and
        /// 1500.0. A new Random is created on each call.
        /// </summary>
        public TimedDoubleCollection SimulateScanBuffer()
        {
            var time = DateTime.Now - TimeSpan.FromMilliseconds(200);
            var random = new Random();
            var list = new List<TimedDouble>();
            for (int i = 0; i < 200; i++)
            {
                var val = Math.Round(random.Next(200, 1500) + random.NextDouble(), 1);
                list.Add(new TimedDouble(val, time));
                time += TimeSpan.FromMilliseconds(1);
            }

            return new TimedDoubleCollection(list);
        }

        /// <inheritdoc />
        public override void StartConnectionProcess()
        {
            // The IsDeviceEnabled tag is published on a separate task, so its update can finish
            // after the connection steps below.
            if (TagCreator != null && _tcpCommsSettings != null)
            {
                Task.Run(() =>
                {
                    TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IsDeviceEnabled.ToString()), _tcpCommsSettings.IsDeviceEnable);
                });
            }

            // Connection is only tried when settings exist, Use is set and the device is enabled;
            // otherwise the method returns without changing status.
            if (_tcpCommsSettings != null && _tcpCommsSettings.Use && _tcpCommsSettings.IsDeviceEnable)
            {
                _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Connecting;

                // Simulate behaviour...
                if (_tcpCommsSettings.OperationalMode == OperationalMode.Simulation)
                {
                    _lastError = new DeviceSDKErrorEventArgs((int)DeviceErrors.ErrorCode.NoError, StringResources.NoError);
                    _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Simulated;
                }
                else
                {
                    // TCP comms...
                    _lastError = new DeviceSDKErrorEventArgs((int)DeviceErrors.ErrorCode.ConnectionAttemptFailed, StringResources.NoError);
                    if (_client.Connect(_tcpCommsSettings.DeviceIPAddress).Succeeded)
                    {
                        _lastError = new DeviceSDKErrorEventArgs((int)DeviceErrors.ErrorCode.NoError, StringResources.NoError);
                        _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Connected;
                    }
                }

                // Connection could be either sync or async, so block until done.
                while (_client.InProgress)
                {
                    Thread.Sleep(10);
                }

                // In simulation IsConnected is always true, so simulation always takes the success
                // branch and starts both update threads.
                if (this.IsConnected)
                {
                    // LastError could have been updated so assign no error here. This error check is peculiar to Actuators only.
                    _lastError = new DeviceSDKErrorEventArgs((int)DeviceErrors.ErrorCode.NoError, StringResources.NoError);
                    // Tags are marked connected before the threads start, so the first polling
                    // pass finds the tags already in connected state.
                    UpdateTagsAfterReConnection();
                    StartUpdateTimer();
                    StartUpdateScanTimer();
                }
                else
                {
                    _lastError = new DeviceSDKErrorEventArgs((int)DeviceErrors.ErrorCode.NoError, StringResources.NoError);
                    UpdateTagsAfterDisconnection();
                    _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Ready;

                    // Typically a device is unplugged (power or ethernet cable). ALERT the user!
                    if (_tcpCommsSettings.Use)
                    {
                        StartConnectionPolling();
                    }
                }
            }
        }

        /// <inheritdoc />
        public override void StartDisconnectionProcess()
        {
            // Status is set to Disconnecting at once. It becomes Ready only when the client
            // disconnects successfully inside the task; otherwise it stays Disconnecting.
            _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Disconnecting;
            Task.Run(() =>
            {
                // Update thread may still be updating tags from the database and slowing things down!
                StopUpdateTimer();
                // The stop calls only clear flags and references; each thread finishes its current
                // pass before it sees the flag.
                StopUpdateScanTimer();
                StopConnectionPolling();
                if (_client != null && _client.IsConnected && _client.Disconnect().Succeeded)
                {
                    _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Ready;
                }
            });
            // Runs on the calling thread, so the disconnected tags can be published before the
            // background task has closed the client.
            UpdateTagsAfterDisconnection();
        }

        /// <summary>
        /// Uses literal tag names instead of RegisterParam names and has no prefix check, unlike
        /// the other tag methods.
        /// </summary>
        protected override void UpdateTagsAfterReConnection()
        {
            if (TagCreator != null)
            {
                TagCreator.UpdateTag(new TagId(TagIdPrefix, "IsConnected"), true);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, "ConnectionStatus"), "Connected");
                TagCreator.UpdateTag(new TagId(TagIdPrefix, "IsErroneous"), false);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, "ErrorStatus"), StringResources.NoError);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, "IsDeviceEnabled"),
                    _tcpCommsSettings.IsDeviceEnable);
            }
        }

        public void StartUpdateTimer()
        {
            // The flag is set before the TagCreator check, so it is true even when no thread is
            // started.
            _runBgThread = true;

            if (TagCreator != null)
            {
                // Background thread to handle SPOT tag updates and connection polling
                try
                {
                    // A thread that is still referenced is reused, so repeated calls do not start
                    // duplicates.
                    if (_pollingUpdateThread == null)
                    {
                        _pollingUpdateThread = new Thread(UpdateBackgroundThread);
                        _pollingUpdateThread.Start();
                    }
                }
                catch (ThreadStartException)
                {
                    Console.WriteLine("Unable to start the Update Thread");
                }
            }
        }

        /// <summary>
        /// Does not wait for the thread. Clearing the flag makes UpdateBackgroundThread leave its
        /// loop after its current sleep; clearing the reference lets the next StartUpdateTimer
        /// create a new thread.
        /// </summary>
        public void StopUpdateTimer()
        {
            if (_pollingUpdateThread != null)
            {
                _runBgThread = false;
                _pollingUpdateThread = null;
            }
        }

        public override double[] GetTemperatureRange()
        {
            // Makes two register reads; a failed read leaves 0 in its slot of the two-element
            // array.
            return new double[] { this.GetScanMinTemp(), this.GetScanMaxTemp() };
        }

        /// <summary>
        /// Runs the connection on a task without waiting on InProgress. On success it publishes
        /// configuration tags before starting the threads, while StartConnectionProcess publishes
        /// reconnection tags instead.
        /// </summary>
        internal void ConnectDevice()
        {
            if (TagCreator != null && _tcpCommsSettings != null)
            {
                Task.Run(() =>
                {
                    TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IsDeviceEnabled.ToString()), _tcpCommsSettings.IsDeviceEnable);
                });
            }

            if (_tcpCommsSettings != null && _tcpCommsSettings.IsDeviceEnable && _tcpCommsSettings.Use)
            {
                _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Connecting;
                Task.Run(() =>
                {
                    // Simuate behaviour...
                    if (_tcpCommsSettings.OperationalMode == OperationalMode.Simulation)
                    {
                        // Simulation starts both threads directly and never touches the client.
                        _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Simulated;
                        StartUpdateTimer();
                        StartUpdateScanTimer();
                    }
                    else
                    {
                        if (_client.Connect(_tcpCommsSettings.DeviceIPAddress).Succeeded)
                        {
                            _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Connected;
                            UpdateConfigurationTags();
                            StartUpdateTimer();
                            StartUpdateScanTimer();
                        }
                        else
                        {
                            _lastError = new DeviceSDKErrorEventArgs((int)DeviceErrors.ErrorCode.NoError, StringResources.NoError);
                            _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Ready;
                            // Typically a device is unplugged (power or ethernet cable). ALERT the user!
                            if (_tcpCommsSettings.Use)
                            {
                                StartConnectionPolling();
                            }
                        }
                    }
                });
            }

        }

        // Attempt to get this to behave normally in simulation mode (ping will always fail).
        public override bool IsConnected
        {
            get
            {
                // Simulation counts as connected without checking the client. _tcpCommsSettings
                // must be set before this property is read.
                return _tcpCommsSettings.OperationalMode == OperationalMode.Simulation || _client.IsConnected;
            }
        }

        #region Firmware

        /// <summary>
        /// Register 1 holds the firmware version as a short. A failed read returns 0.
        /// </summary>
        private double GetFirmwareVersionInternal()
        {
            short firmwareVersion = 0;
            if (_client.Read(1, out short version).Succeeded)
            {
                firmwareVersion = version;
            }

            return firmwareVersion;
        }

        public short GetErrorCode()
        {
            short errorCode = 0;
            // Register 2 holds a device error code; 0 is returned when the read fails.
            if (_client.Read(2, out short errCode).Succeeded)
            {
                errorCode = errCode;
            }

            return errorCode;
        }

        #endregion

        #region Position

        /// <summary>
        /// Register 3 holds the start limit in raw counts. A failed read leaves 0, which converts
        /// to -60.0 degrees rather than 0.
        /// </summary>
        public double GetLimitStartPosition()
        {
            short instPos = 0;
            if (_client.Read(3, out short pos).Succeeded)
            {
                instPos = pos;
            }

            return PositionAsDegrees(instPos);
        }

        /// <summary>
        /// Register 4 holds the end limit. As above, a failed read gives 0 counts, which is -60.0
        /// degrees.
        /// </summary>
        public double GetLimitEndPosition()
        {
            short instPos = 0;
            if (_client.Read(4, out short pos).Succeeded)
            {
                instPos = pos;
            }

            return PositionAsDegrees(instPos);
        }

        public double GetCurrentTemperature()
        {
            double temp = 0;
            // Register 5 stores temperature in tenths: 7002 gives 700.2. A failed read returns 0.
            if (_client.Read(5, out short tempX10).Succeeded)
            {
                temp = tempX10 / 10d;
            }

            return temp;
        }

        /// <summary>
        /// Register 6 is the current position in raw counts, converted as (counts − 600) × 0.1. For
        /// example, 651 gives 5.1 degrees.
        /// </summary>
        public double GetCurrentPosition()
        {
            short curPos = 0;
            // Can also be set via 'Set Current Position' in Setup but there's no visibity as to what value it sets.
            if (_client.Read(6, out short pos).Succeeded)
            {
                curPos = pos;
            }

            return PositionAsDegrees(curPos);
        }

        /// <summary>
        /// Register 7 is the hotspot position found by the last scan, converted like the other
        /// positions.
        /// </summary>
        public double GetHotSpotPosition()
        {
            short hotSpot = 0;
            if (_client.Read(7, out short pos).Succeeded)
            {
                hotSpot = pos;
            }

            return PositionAsDegrees(hotSpot);
        }

        /// <summary>
        /// Register 8 holds the scan minimum in tenths of a degree.
        /// </summary>
        public double GetScanMinTemp()
        {
            double scanMin = 0;
            if (_client.Read(8, out short min).Succeeded)
            {
                scanMin = min / 10d;
            }

            return scanMin;
        }

        /// <summary>
        /// Register 9 holds the scan maximum in tenths of a degree.
        /// </summary>
        public double GetScanMaxTemp()
        {
            double scanMax = 0;
            if (_client.Read(9, out short max).Succeeded)
            {
                scanMax = max / 10d;
            }

            return scanMax;
        }
        #endregion

        #region Network

        /// <summary>
        /// Register 10: only the value 1 means DHCP. Any other value, or a failed read, gives
        /// false.
        /// </summary>
        public bool IsDhcp()
        {
            bool isDhcp = false;
            if (_client.Read(10, out short dhcp).Succeeded)
            {
                isDhcp = dhcp == 1;
            }

            return isDhcp;
        }

        public void SetDhcp(bool isDhcp)
        {
            // Writes 1 for DHCP and 0 for static without reading first, so the whole register is
            // replaced.
            _client.Write(10, isDhcp ? (short)1 : (short)0);
        }

        /// <summary>
        /// Registers 11–12 hold the subnet mask as two shorts; TypeHelper formats them as an
        /// address string. A failed read returns an empty string.
        /// </summary>
        public string GetSubnetMask()
        {
            string subnetMask = "";
            if (_client.Read(11, 2, out short[] mask).Succeeded)
            {
                subnetMask = TypeHelper.ReadIPAddress(mask);
            }

            return subnetMask;
        }

        public void SetSubnetMask(string mask)
        {
            // The mask string is packed by TypeHelper into the two registers starting at 11.
            _client.Write(11, 2, TypeHelper.SetIPAddress(mask));
        }

        // IP Address in use, may be the same as below. Dependent on whether IP is static or DHCP
        public string GetCurrentIPAddress()
        {
            string ipAddress = "";
            if (_client.Read(13, 2, out short[] ip).Succeeded)
            {
                ipAddress = TypeHelper.ReadIPAddress(ip);
            }

            return ipAddress;
        }

        // Static IP Address
        public string GetIPAddress()
        {
            string ipAddress = "";
            if (_client.Read(15, 2, out short[] ip).Succeeded)
            {
                ipAddress = TypeHelper.ReadIPAddress(ip);
            }

            return ipAddress;
        }

        public void SetIPAddress(string ipAddress)
        {
            _client.Write(15, 2, TypeHelper.SetIPAddress(ipAddress));
        }

        /// <summary>
        /// Registers 17–18 hold the gateway, in the same two-register layout as the other
        /// addresses.
        /// </summary>
        public string GetGatewayAddress()
        {
            string gatewayAddress = "";
            if (_client.Read(17, 2, out short[] gateway).Succeeded)
            {
                gatewayAddress = TypeHelper.ReadIPAddress(gateway);
            }

            return gatewayAddress;
        }

        public void SetGatewayAddress(string ipAddress)
        {
            _client.Write(17, 2, TypeHelper.SetIPAddress(ipAddress));
        }

        /// <summary>
        /// Registers 19–21, three shorts, are formatted as hex by TypeHelper. A failed read returns
        /// an empty string.
        /// </summary>
        public string GetMacAddress()
        {
            string macAddress = "";
            if (_client.Read(19, 3, out short[] mac).Succeeded)
            {
                macAddress = TypeHelper.ReadHex(mac);
            }

            return macAddress;
        }

        #endregion

        #region Set Position

        /// <summary>
        /// Register 22; 200 is returned when the read fails.
        /// </summary>
        public short GetTempAt4mA()
        {
            short tempAt4mA = 200;
            if (_client.Read(22, out short temp).Succeeded)
            {
                tempAt4mA = temp;
            }

            return tempAt4mA;
        }

        public void SetTempAt4mA(short temp)
        {
            _client.Write(22, temp);
        }

        /// <summary>
        /// Register 23; 700 is returned when the read fails.
        /// </summary>
        public short GetTempAt20mA()
        {
            short tempAt20mA = 700;
            if (_client.Read(23, out short temp).Succeeded)
            {
                tempAt20mA = temp;
            }

            return tempAt20mA;
        }

        public void SetTempAt20mA(short temp)
        {
            _client.Write(23, temp);
        }

        // Current Target Position in degrees. In Open, sets the hotspot in Extrusion mode and starts scanning in Optical mode
        public double GetSetPosition()
        {
            short sp = 0;
            if (_client.Read(24, out short pos).Succeeded)
            {
                sp = pos;
            }

            return PositionAsDegrees(sp);
        }

        /// <summary>
        /// Converts degrees to counts before writing: 5.1 gives 600 + 51 = 651.
        /// </summary>
        public void SetPosition(double pos)
        {
            _client.Write(24, DegreesAsPosition(pos));
        }

        #endregion

        #region SPOT (In UI under 'Global')

        // Optical (passive) or Extrusion (active) scan completion mode
        public ScanCompletionMode GetScanCompletionMode()
        {
            ScanCompletionMode mode = ScanCompletionMode.Extrusion;

            if (_client.Read(25, out short completionMode).Succeeded)
            {
                mode = (ScanCompletionMode)TypeHelper.ReadBytes(completionMode)[0];
            }

            return mode;
        }

        /// <summary>
        /// Read-modify-write: the trigger-mode byte is kept and only the completion byte is
        /// replaced. If the read fails, nothing is written.
        /// </summary>
        public void SetScanCompletionMode(ScanCompletionMode mode)
        {
            if (_client.Read(25, out short value).Succeeded)
            {
                byte valBe = TypeHelper.ReadBytes(value)[1];
                _client.Write(25, TypeHelper.SetBytes((byte)mode, valBe));
            }
        }

        /// <summary>
        /// Takes the other byte of register 25; a failed read gives Manual.
        /// </summary>
        public ScanTriggerMode GetScanTriggerMode()
        {
            ScanTriggerMode mode = ScanTriggerMode.Manual;

            if (_client.Read(25, out short triggerMode).Succeeded)
            {
                mode = (ScanTriggerMode)TypeHelper.ReadBytes(triggerMode)[1];
            }

            return mode;
        }

        /// <summary>
        /// Keeps the completion byte and replaces the trigger byte. If the read fails, no write is
        /// made, so the trigger mode is not changed.
        /// </summary>
        public void SetScanTriggerMode(ScanTriggerMode mode)
        {
            if (_client.Read(25, out short value).Succeeded)
            {
                byte valLe = TypeHelper.ReadBytes(value)[0];
                _client.Write(25, TypeHelper.SetBytes(valLe, (byte)mode));
            }
        }

        /// <summary>
        /// Scan, also stops scan when already scanning.
        /// </summary>
        public void Scan()
        {
            // In case is true for a long time, until it's false, the tag will not be updated so doesn't matter that we try to stop scanning again as this stops getting data...
            // Updating now means we only get an actual false when an update was started (whether manual/interval).
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IsScanning.ToString()), true);
            // The tag is set to true before the write, and TagCreator must be non-null here. The
            // scan thread later overwrites this tag with the value read from register 26.
            _client.Write(26, (short)1);
        }

        // Status of scanning (manual or interval)
        public bool IsScanning()
        {
            bool isScanning = false;
            if (_client.Read(26, out short val).Succeeded)
            {
                isScanning = val == 1;
            }

            return isScanning;
        }

        public double GetScanStart()
        {
            // For example, the default 300 counts gives (300 − 600) × 0.1 = -30.0 degrees.
            return PositionAsDegrees(GetScanStartPosition());
        }

        /// <summary>
        /// Register 27 in raw counts; 300 is returned when the read fails. ReadScanBuffer uses the
        /// raw value to address the buffer.
        /// </summary>
        internal short GetScanStartPosition()
        {
            short scanStart = 300;
            if (_client.Read(27, out short pos).Succeeded)
            {
                scanStart = pos;
            }

            return scanStart;
        }

        /// <summary>
        /// Degrees are converted to counts: -10 gives 600 − 100 = 500.
        /// </summary>
        public void SetScanStart(double start)
        {
            _client.Write(27, DegreesAsPosition(start));
        }

        public double GetScanEnd()
        {
            return PositionAsDegrees(GetScanEndPosition());
        }

        internal short GetScanEndPosition()
        {
            // Register 28; 900 counts, which is +30.0 degrees, is returned when the read fails.
            short scanEnd = 900;
            if (_client.Read(28, out short pos).Succeeded)
            {
                scanEnd = pos;
            }

            return scanEnd;
        }

        public void SetScanEnd(double end)
        {
            _client.Write(28, DegreesAsPosition(end));
        }

        /// <summary>
        /// Register 29; 50 is returned when the read fails.
        /// </summary>
        public short GetThresholdTemperature()
        {
            short scanThreshold = 50;
            if (_client.Read(29, out short threshold).Succeeded)
            {
                scanThreshold = threshold;
            }

            return scanThreshold;
        }

        /// <summary>
        /// Sets FwPy temperature for hotspot calculations, in extrusion, we send 50, in optical, we send 0.
        /// </summary>
        /// <param name="threshold">Temp above min temp for calculating hotspot temperature.</param>
        public void SetThresholdTemperature(short threshold)
        {
            if (threshold > 0 || threshold < 100)
            {
                _client.Write(29, threshold);
            }
        }

        /// <summary>
        /// Writes 0 to register 29, the value the summary above gives for optical mode.
        /// </summary>
        public void SetAutoThreshold()
        {
            _client.Write(29, 0);
        }

        /// <summary>
        /// Only bit 0 of register 30 is used.
        /// </summary>
        public bool IsHandsetInverted()
        {
            bool isInverted = false;
            if (_client.Read(30, out short invert).Succeeded)
            {
                isInverted = TypeHelper.ReadBit(invert, 0);
            }

            return isInverted;
        }

        /// <summary>
        /// Read-modify-write, so the other bits of register 30 are kept. If the read fails, nothing
        /// is written.
        /// </summary>
        public void InvertHandset(bool invert)
        {
            if (_client.Read(30, out short bit).Succeeded)
            {
                _client.Write(30, TypeHelper.SetBit(bit, 0, invert));
            }
        }

        // gSPOT only, may not be used in LI.ST
        public short GetScanInterval()
        {
            short scanInterval = 1;
            if (_client.Read(31, out short interval).Succeeded)
            {
                scanInterval = interval;
            }

            return scanInterval;
        }

        public void SetScanInterval(short interval)
        {
            _client.Write(31, interval);
        }

        /// <summary>
        /// Register 32 equal to 1 means the LED is on. Any other value, or a failed read, gives
        /// false.
        /// </summary>
        public bool IsLEDEnabled()
        {
            bool isEnabled = false;
            if (_client.Read(32, out short en).Succeeded)
            {
                isEnabled = en == 1;
            }

            return isEnabled;
        }

        public void SetLEDEnabled(bool enable)
        {
            _client.Write(32, enable ? (short)1 : (short)0);
        }

        public void CheckLimits()
        {
            // Writes 1 to register 33 and does not read back a result.
            _client.Write(33, (short)1);
        }

        public void FactoryReset()
        {
            // Writes 1 to register 34; nothing else in this class depends on the reset.
            _client.Write(34, (short)1);
        }

        /// <summary>
        /// Register 35 holds the unit letter as a character code. The short is formatted as hex
        /// without padding, then decoded two digits at a time: 0x43 gives "43", which gives "C".
        /// With an odd number of hex digits, the last digit is dropped.
        /// </summary>
        public string GetTemperatureUnits()
        {
            string tempUnits = "C";
            if (_client.Read(35, out short unit).Succeeded)
            {
                tempUnits = HexString2Ascii(unit.ToString("x"));
            }

            return tempUnits;
        }

        public void SetTemperatureUnits(string unit)
        {
            // Each character becomes two hex digits, which are parsed back as a short: "C" gives
            // 0x43 and "CF" gives 0x4346. Three or more characters overflow a short, TryParse
            // fails and nothing is written.
            if (short.TryParse(Ascii2HexString(unit).Replace("0x", ""), System.Globalization.NumberStyles.AllowHexSpecifier, null as System.IFormatProvider, out var tempUnits))
            {
                _client.Write(35, tempUnits);
            }
        }

        /// <summary>
        /// Register 36; 500 is returned when the read fails.
        /// </summary>
        public short GetScanSpeed()
        {
            short scanSpeed = 500;
            if (_client.Read(36, out short speed).Succeeded)
            {
                scanSpeed = speed;
            }

            return scanSpeed;
        }

        public void SetScanSpeed(short speed)
        {
            // Scan speed of 250 to 1000 deg/s. Based on testing, 250 was achievable this way.
            if (speed >= 250 && speed <= 1000)
            {
                _client.Write(36, speed);
            }
        }

        /// <summary>
        /// Register 37; 100 is returned when the read fails.
        /// </summary>
        public short GetManualSpeed()
        {
            short manualSpeed = 100;
            if (_client.Read(37, out short speed).Succeeded)
            {
                manualSpeed = speed;
            }

            return manualSpeed;
        }

        public void SetManualSpeed(short speed)
        {
            // Manual speed of 10 to 200 deg/s
            if (speed >= 10 && speed <= 200)
            {
                _client.Write(37, speed);
            }
        }

        /// <summary>
        /// Registers 41–44 hold eight characters, two per register. The bytes of each short are
        /// joined in order and decoded by TypeHelper. "actuator" is returned when the read fails.
        /// </summary>
        public string GetName()
        {
            string name = "actuator";
            if (_client.Read(41, 4, out short[] actName).Succeeded)
            {
                List<byte> nameChar = new List<byte>();
                foreach (var c in actName)
                {
                    nameChar.AddRange(TypeHelper.ReadBytes(c));
                }

                name = TypeHelper.ReadAscii(nameChar.ToArray());
            }

            return name;
        }

        public void SetName(string name)
        {
            // Any name value should be fixed at 8 characters
            int nameRemainder = 8 - name.Length;
            if (nameRemainder > 0)
            {
                // Pad out so we fit with any exisiting entry.
                name = name.PadRight(8);
            }
            else if (nameRemainder < 0)
            {
                name = name.Substring(0, 8);
            }

            // Converts the characters to a hex string, then to bytes: "ab" gives "6162", then
            // 0x61, 0x62.
            var nameAsString = Ascii2HexString(name);
            var nameAsArray = StringToBytes(nameAsString);

            var nameAsBytes = new short[4];
            int retVal_I = 0;
            int strArr_I = 0;
            // Packs each byte pair into one short with BitConverter, so byte order follows the
            // host. On a little-endian host, 0x61, 0x62 gives 0x6261.
            while (retVal_I < nameAsArray.Length / 2)
            {
                byte[] bytArrVal = new byte[2];
                bytArrVal[1] = nameAsArray[strArr_I + 1];
                bytArrVal[0] = nameAsArray[strArr_I];

                nameAsBytes[retVal_I] = BitConverter.ToInt16(bytArrVal, 0);

                retVal_I++;
                strArr_I += 2;
            }

            _client.Write(41, 4, nameAsBytes);
        }

        /// <summary>
        /// Registers 46–47 hold a second address, in the same two-register layout as the network
        /// addresses.
        /// </summary>
        public string GetSpotIPAddress()
        {
            string ipAddress = "";
            if (_client.Read(46, 2, out short[] ip).Succeeded)
            {
                ipAddress = TypeHelper.ReadIPAddress(ip);
            }

            return ipAddress;
        }

        public void SetSpotIPAddress(string ipAddress)
        {
            _client.Write(46, 2, TypeHelper.SetIPAddress(ipAddress));
        }

        /// <summary>
        /// SPOT Type, one of ALEQS (GSPOT4), ALEQ (GSPOT3a), Optical (GSPOT3b) and Freeze (SPOT3). Also the response time Extrusion.
        /// </summary>
        /// <returns>SPOT Type, one of ALEQS (GSPOT4), ALEQ (GSPOT3a), Optical (GSPOT3b) and Freeze (SPOT3).</returns>
        public SpotDeviceType GetSpotDeviceType()
        {
            SpotDeviceType spotType = SpotDeviceType.ALEQS;
            if (_client.Read(48, out short type).Succeeded)
            {
                spotType = (SpotDeviceType)TypeHelper.ReadBytes(type)[0];
            }

            return spotType;
        }

        public void SetSpotDeviceType(SpotDeviceType type)
        {
            // Keeps the response-time byte and replaces only the type byte. If the read fails,
            // nothing is written.
            if (_client.Read(48, out short value).Succeeded)
            {
                byte timeMS = TypeHelper.ReadBytes(value)[1];
                _client.Write(48, TypeHelper.SetBytes((byte)type, timeMS));
            }
        }

        /// <summary>
        /// Returns byte 1 of register 48; 0 is returned when the read fails.
        /// </summary>
        public byte GetResponseTimeOverride()
        {
            byte responseTime = 0;
            if (_client.Read(48, out short value).Succeeded)
            {
                responseTime = TypeHelper.ReadBytes(value)[1];
            }

            return responseTime;
        }

        public void SetResponseTimeOverride(byte timeMS)
        {
            // Values above 20 are rejected before any register access.
            if (timeMS > 20)
            {
                return;
            }

            if (_client.Read(48, out short value).Succeeded)
            {
                byte type = TypeHelper.ReadBytes(value)[0];
                _client.Write(48, TypeHelper.SetBytes(type, timeMS));
            }

        }
        #endregion

        #region Scan Buffer

        // Scan temperature inclusive of scanStart to scanEnd positions.
        public TimedDoubleCollection ReadScanBuffer()
        {
            // Raw counts are cast to ushort, so a negative count becomes a large value. After the
            // swap that value ends up as the end position, fails the upper bound check and gives
            // an empty result.
            ushort scanStartPos = (ushort)GetScanStartPosition();
            ushort scanEndPos = (ushort)GetScanEndPosition();

            // Reverse the scan as appropriate
            if (scanEndPos < scanStartPos)
            {
                var tempPos = scanStartPos;
                scanStartPos = scanEndPos;
                scanEndPos = tempPos;
            }

            // Positions below 100 or above 1299 would address registers outside the buffer window,
            // so an empty collection is returned.
            if (scanStartPos < 100 || scanEndPos > 1299)
            {
                return new TimedDoubleCollection(new List<TimedDouble>());
            }

            // Scale the buffer area to cover every millisecond from start to stop (e.g. 0 -> 30 is 30 milliseconds)
            ushort startIndex = (ushort)(100 + scanStartPos);
            ushort numToRead = (ushort)(scanEndPos - scanStartPos + 1);
            if (_client.Read(startIndex, numToRead, out short[] buffer).Succeeded)
            {
                List<TimedDouble> scanBuffer = new List<TimedDouble>();
                // No device timestamps exist. Sample times are spread 1 ms apart, starting
                // numToRead ms before now, so 601 samples span 600 ms ending about now.
                var scanTimeAssumption = DateTime.Now - TimeSpan.FromMilliseconds(numToRead); // about the scanning should have started, or approximately then.
                foreach (var b in buffer)
                {
                    // Buffer values are tenths of a degree, like the other temperature registers.
                    scanBuffer.Add(new TimedDouble(b / 10d, scanTimeAssumption));
                    scanTimeAssumption += TimeSpan.FromMilliseconds(1);
                }

                return new TimedDoubleCollection(scanBuffer);
            }

            return new TimedDoubleCollection(new List<TimedDouble>());
        }
        #endregion

        /// <summary>
        /// Takes two hex digits at a time and turns each pair into one character: "4346" gives
        /// "CF". A trailing single digit is ignored.
        /// </summary>
        private string HexString2Ascii(string hexString)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i <= hexString.Length - 2; i += 2)
            {
                sb.Append(Convert.ToString(Convert.ToChar(int.Parse(hexString.Substring(i, 2),
                    System.Globalization.NumberStyles.HexNumber))));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Each character's code is formatted as lowercase hex with at least two digits: "C" gives
        /// "43". A code above 0xFF gives more than two digits.
        /// </summary>
        private string Ascii2HexString(string asciiString)
        {
            string hex = "";
            string str = asciiString;
            for (int i = 0; i < str.Length; i++)
            {
                int ch = str[i];
                hex += String.Format("{0:x2}", Convert.ToUInt32(ch.ToString()));
            }
            return hex;
        }

        /*
        *  Handler for when connection status changes
        */
        public void Reconnect()
        {
            // Does nothing once Use is cleared, which is how Disconnect stops reconnect attempts
            // from going further.
            if (!_tcpCommsSettings.Use)
            {
                return;
            }

            // Connect is only tried for an enabled device, but the IsConnected check below still
            // runs, so a disabled device goes to the failure branch unless it is simulated or the
            // client is already connected.
            if (_tcpCommsSettings.IsDeviceEnable)
            {
                _client.Connect(_tcpCommsSettings.DeviceIPAddress);
            }

            // Connection could be either sync or async, so block until done.
            while (_client.InProgress)
            {
                Thread.Sleep(10);
            }

            if (this.IsConnected)
            {
                _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Connected;
                _lastError = new DeviceSDKErrorEventArgs((int)DeviceErrors.ErrorCode.InvalidParameters, StringResources.NoError);
                UpdateConfigurationTags();
                StartUpdateTimer();
                StartUpdateScanTimer();
            }
            else
            {
                _lastError = new DeviceSDKErrorEventArgs((int)DeviceErrors.ErrorCode.InvalidParameters, StringResources.NoError);
                UpdateTagsAfterDisconnection();
                _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Ready;

                // Force a stop and a start to reset any potential delays...
                StopConnectionPolling();
                Thread.Sleep(100);
                StartConnectionPolling();
            }
        }

        /// <summary>
        /// A method that manages the update thread and will automatically read the data repeatidly to get around the polling issue in Modbus
        /// </summary>
        private void StartUpdateScanTimer()
        {
            if (TagCreator != null)
            {
                // Background thread to handle SPOT tag updates and connection polling
                try
                {
                    // The flag is set inside the TagCreator check, so without TagCreator it keeps
                    // its previous value.
                    _runUpdateThreads = true;

                    // An existing thread is reused. The reference is only cleared by
                    // StopUpdateScanTimer, so a thread that ended after an exception is not
                    // replaced until StopUpdateScanTimer runs.
                    if (_scanPollUpdateThread == null)
                    {
                        _scanPollUpdateThread = new Thread(UpdateScanBackgroundThread);
                        _scanPollUpdateThread.Start();
                    }
                }
                catch (ThreadStartException)
                {
                    Console.WriteLine("Unable to start the Update Thread");
                }
            }
        }

        /// <summary>
        /// Stop the SPOT scan update thread if it is running.
        /// </summary>
        private void StopUpdateScanTimer()
        {
            // The flag is cleared without waiting for the thread; it leaves its loop after its
            // current 30 ms sleep.
            _runUpdateThreads = false;

            if (_scanPollUpdateThread != null)
            {
                _scanPollUpdateThread = null;
            }
        }

        /// <summary>
        /// SPOT scanning update thread used for updating scan buffer immediately after
        /// </summary>
        private void UpdateScanBackgroundThread()
        {
            try
            {
                // might start scanning a little before the update.
                bool readBuffer = false;

                while (_runUpdateThreads)
                {
                    if (IsConnected)
                    {
                        // The register value replaces the true that Scan set on its tag, so the
                        // tag shows the device's real state.
                        var isScanning = IsScanning();
                        TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IsScanning.ToString()), isScanning);

                        // The buffer is read once, on the pass where scanning changes from true to
                        // false. For register values 1, 1, 0 over three passes, UpdateScanTags
                        // runs on the third pass.
                        if (readBuffer && !isScanning)
                        {
                            UpdateScanTags();
                            readBuffer = false;
                        }
                        else
                        {
                            readBuffer = isScanning;
                        }
                    }
                    else if (actuator_ping == null)
                    {
                        // The connection was lost, so poll until the device can be reached again.
                        _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Ready;

                        StartConnectionPolling();
                    }
                    Thread.Sleep(30);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and ends this thread; the loop does not restart by
                // itself.
                DalneTec.Common.ErrorLogService.Error(GetType(), "Actuator scanning background thread threw an exception", ex, "UpdateScanBackgroundThread");
            }
        }

        /// <summary>
        /// Periodically obtain and update device tags.
        /// </summary>
        public void UpdateBackgroundThread()
        {
            try
            {
                // The stopwatch times the slower configuration refresh independently of the 100 ms
                // loop sleep.
                var stopWatch = new System.Diagnostics.Stopwatch();
                stopWatch.Start();

                // These long cycle update events will update everything
                while (_runBgThread)
                {
                    if (IsConnected)
                    {
                        // Simulation refreshes every tag from fixed values once a second and skips
                        // the register reads.
                        if (_tcpCommsSettings.OperationalMode == OperationalMode.Simulation)
                        {
                            SimulateAllTags();
                            Thread.Sleep(1000);
                            continue;
                        }

                        // Live tags are refreshed on each pass, about every 100 ms plus the time
                        // taken by the four register reads.
                        UpdateLiveDataTags();

                        // Less critical tags are only updated every two seconds.
                        if (stopWatch.ElapsedMilliseconds >= 2000)
                        {
                            UpdateConfigurationTags();

                            stopWatch.Restart();
                        }
                    }
                    Thread.Sleep(100);
                }
            }
            catch (ThreadAbortException)
            {
                // No error, shutting down
            }
            catch (Exception ex)
            {
                DalneTec.Common.ErrorLogService.Error(GetType(), "Actuator background thread threw an exception", ex, "UpdateBackgroundThread");
            }
        }

        private void UpdateScanTags()
        {
            // The range and hotspot tags are read before the buffer, so all of them describe the
            // scan that just ended.
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.ScanRangeStart.ToString()), GetScanStart());
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.ScanRangeEnd.ToString()), GetScanEnd());
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.HotSpotPosition.ToString()), GetHotSpotPosition());
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.MinimumTemperature.ToString()), GetScanMinTemp());
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.MaximumTemperature.ToString()), GetScanMaxTemp());

            var scanBuffer = ReadScanBuffer();

            // LastScanTime is the time after the buffer read, not the time the scan started.
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.LastScanTime.ToString()), DateTime.Now);
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.ScanTemperatures.ToString()), scanBuffer);
        }

        /// <summary>
        /// Four register reads per call. Each failed read publishes that getter's default, such as
        /// -60.0 degrees for a failed position read.
        /// </summary>
        private void UpdateLiveDataTags()
        {
            // Update overlay tags
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.CurrentPosition.ToString()), GetCurrentPosition());
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.CurrentTemperature.ToString()), GetCurrentTemperature());
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.SetPosition.ToString()), GetSetPosition());
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IsLedEnabled.ToString()), IsLEDEnabled());
        }

        /// <summary>
        /// Converts each pair of hex digits to one byte: "6162" gives 0x61, 0x62. A trailing odd
        /// digit is ignored.
        /// </summary>
        private byte[] StringToBytes(string strInput)
        {
            var numBytes = strInput.Length / 2;
            var bytes = new byte[numBytes];

            for (int x = 0; x < numBytes; ++x)
            {
                bytes[x] = Convert.ToByte(strInput.Substring(x * 2, 2), 16);
            }

            return bytes;
        }

        /// <summary>
        /// 0.1 degree per count, centered on 600: 650 gives (650 − 600) × 0.1 = 5.0, and 300 gives
        /// -30.0. The result is rounded to one decimal.
        /// </summary>
        private static double PositionAsDegrees(short instPos)
        {
            return Math.Round((instPos - CenterPos) * 0.1d, 1);
        }

        /// <summary>
        /// The inverse of PositionAsDegrees: -2.3 gives round(-23) = -23 counts, so 600 − 23 = 577.
        /// Degrees far enough from center to leave the short range wrap on the cast.
        /// </summary>
        private static short DegreesAsPosition(double degrees)
        {
            var diff = (int)Math.Round(degrees / 0.1d);
            return (short)(CenterPos + diff);
        }
    }
}
