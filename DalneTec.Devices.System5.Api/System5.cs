/*
 * Drives a System5 spot thermometer and publishes its values as tags. SetCommsSettings stores the
 * TCP settings that give the tag prefix. Connect starts StartConnectionProcess on a pool task.
 * When that connects, it sets the connection tags and starts a background thread that refreshes
 * live tags each half second and configuration tags every two seconds. When it fails, or the link
 * later drops, it hands over to connection polling. Every register access goes through private
 * helpers over the one shared ModbusClient, which the public getters and setters call with fixed
 * numbers and scales. The camera picture is fetched separately over HTTP.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using DalneTec.Devices.System5.Api.DeviceData;
using DalneTec.Devices.System5.Api.Settings;
using DalneTec.Modbus;
using DalneTec.Tags;

namespace DalneTec.Devices.System5.Api
{
    /// <summary>
    /// The System5 spot thermometer, reached over Modbus/TCP. Every setting and reading is a 16-bit
    /// holding register; the register numbers are this project's own layout. Measured temperatures
    /// (live, analysis and calibration reference) are held in tenths of a degree and temperature
    /// settings in whole degrees, emissivities and correction factors in thousandths, non-greyness
    /// in ten-thousandths; an IPv4 address takes two registers and text two ASCII characters per
    /// register. A read that fails gives the getter's default, as the Actuator's getters do.
    /// </summary>
    [Export(typeof(Device))]
    [DeviceMetaData(DeviceType = "System5")]
    public class System5 : SpotThermometerBase
    {
        /// <summary>
        /// The one Modbus connection that every read and write in this class uses. The update
        /// thread and outside callers of the getters and setters share it, and IsConnected reports
        /// its state.
        /// </summary>
        private ModbusClient _client = new ModbusClient();

        /// <summary>
        /// Checked by UpdateBackgroundThread at the top of each pass. Clearing it ends the loop
        /// after the current pass, within roughly half a second plus the time the reads take.
        /// </summary>
        private bool _runUpdateThread = true;
        /// <summary>
        /// Non-null only while a started update thread is recorded. StartUpdateThread checks it so
        /// that it does not start a second thread.
        /// </summary>
        private Thread _updateThread;

        // Commands
        private const string ToggleLedCmd = "ToggleLed";

        // Tags that have no RegisterParam member
        private const string NameTag = "Name";
        /// <summary>
        /// Names of tags whose values come from getters or from bits of the alarm word rather than
        /// from a RegisterParam value. They share TagIdPrefix with the other tags.
        /// </summary>
        private const string EnModeTag = "EnMode";
        private const string FirmwareVersionTag = "FirmwareVersion";
        private const string Alarm1Tag = "Alarm1";
        private const string Alarm2Tag = "Alarm2";
        private const string IsAlarm1HighTag = "IsAlarm1High";
        private const string IsAlarm2HighTag = "IsAlarm2High";

        // The camera picture is served over HTTP under this name, as the spot camera streams fetch it.
        private const string ImageFileName = "newjpeg";

        public override string TagIdPrefix
        {
            get
            {
                // Null until SetCommsSettings has stored TCP settings. Registration,
                // deregistration and the reconnection and configuration tag updates all skip their
                // work while it is null or blank.
                return _tcpCommsSettings?.UserDeviceName;
            }
        }

        public override bool IsConnected
        {
            get
            {
                // Reflects only the Modbus client's state, not the _connectionStatus field that
                // Connect and the connection processes set.
                return _client.IsConnected;
            }
        }

        /// <inheritdoc />
        public override IEnumerable<SupportedDevice> SupportedDevices
        {
            get
            {
                // A new one-entry list on each read, naming the System5 as an Instrument.
                return new List<SupportedDevice> {new SupportedDevice
                    (
                    DeviceLevel1Enumerations.DeviceCategory.Instrument,
                    "System5",
                    "System5",
                    "SPOT"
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
            return "System5";
        }

        /// <inheritdoc />
        public override Type GetCommsType()
        {
            return typeof(TCPCommsSettings);
        }

        /// <summary>
        /// The settings also fix the tag ids that spot thermometer users look up by register.
        /// </summary>
        public override void SetCommsSettings(CommsSettings commsSettings)
        {
            // Settings of any other type are ignored, and the previous settings and tag ids stay
            // in place.
            var newCommsSettings = commsSettings as TCPCommsSettings;

            if (newCommsSettings != null)
            {
                _tcpCommsSettings = newCommsSettings;
                // StartConnectionProcess connects only while Use and IsDeviceEnable are both true.
                // Disconnect clears Use again.
                _tcpCommsSettings.Use = true;

                var tagIds = new Dictionary<SpotThermometerEnumerations.SpotRegisterParam, TagId>();
                // Only tag names whose text is also a SpotRegisterParam member get an entry, keyed
                // by that member. The ids use the prefix of the settings just stored, so a new
                // device name gives new ids.
                foreach (var name in TagNames().Where(x => Enum.IsDefined(typeof(SpotThermometerEnumerations.SpotRegisterParam), x)))
                {
                    tagIds.Add(Enum.Parse<SpotThermometerEnumerations.SpotRegisterParam>(name), new TagId(TagIdPrefix, name));
                }

                // The map is replaced as a whole on each call rather than changed in place.
                TagIds = new ReadOnlyDictionary<SpotThermometerEnumerations.SpotRegisterParam, TagId>(tagIds);
            }
        }

        /// <inheritdoc />
        public override string Tunnel(string password, string command)
        {
            // Always throws, reporting tunnelling with the NotSupported error code and its
            // message.
            var error = new DeviceSDKErrorEventArgs((int)DeviceErrors.ErrorCode.NotSupported, DeviceErrors.MessageAndDescription(DeviceErrors.ErrorCode.NotSupported));
            throw new DeviceSDKException(this, error);
        }

        /// <inheritdoc />
        protected override IEnumerable<CommsSettings> Discovery()
        {
            return DeviceEntry.DiscoverDevices();
        }

        #region Connection

        /// <inheritdoc />
        public override void Connect()
        {
            // Ready is set first, so a disabled device ends with status Ready and its tags marked
            // disconnected.
            _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Ready;
            if (_tcpCommsSettings.IsDeviceEnable)
            {
                // Connecting can block while the client connects and waits, so it runs on a pool
                // task and Connect returns at once.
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

        /// <inheritdoc />
        public override void Disconnect()
        {
            StartDisconnectionProcess();
            // Use is cleared right after the disconnection is started. A later
            // StartConnectionProcess then does nothing until SetCommsSettings sets Use again.
            _tcpCommsSettings.Use = false;
        }

        /// <summary>
        /// A device that does not answer is tried again by the connection polling.
        /// </summary>
        public override void StartConnectionProcess()
        {
            // The enabled tag is published on its own task, whether or not a connection is
            // attempted below.
            if (TagCreator != null && _tcpCommsSettings != null)
            {
                Task.Run(() =>
                {
                    TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IsDeviceEnabled.ToString()), _tcpCommsSettings.IsDeviceEnable);
                });
            }

            if (_tcpCommsSettings != null && _tcpCommsSettings.Use && _tcpCommsSettings.IsDeviceEnable)
            {
                _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Connecting;
                // Connected is set only when Connect reports success. The wait below covers a
                // connection still in progress, and IsConnected then decides which branch follows.
                if (_client.Connect(_tcpCommsSettings.DeviceIPAddress).Succeeded)
                {
                    _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Connected;
                }

                // Connection could be either sync or async, so block until done.
                while (_client.InProgress)
                {
                    Thread.Sleep(10);
                }

                if (IsConnected)
                {
                    // On success the connection tags are set and the configuration tags are read
                    // once. The update thread then takes over the periodic reads.
                    UpdateTagsAfterReConnection();
                    UpdateConfigurationTags();
                    StartUpdateThread();
                }
                else
                {
                    // On failure the tags show disconnected, status returns to Ready, and polling
                    // retries the connection later.
                    UpdateTagsAfterDisconnection();
                    _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Ready;
                    StartConnectionPolling();
                }
            }
        }

        /// <inheritdoc />
        public override void StartDisconnectionProcess()
        {
            // Disconnecting is set at once. Stopping the thread, stopping the polling and
            // disconnecting the client run on a task, and status becomes Ready only if the
            // disconnect succeeds.
            _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Disconnecting;
            Task.Run(() =>
            {
                StopUpdateThread();
                StopConnectionPolling();
                if (_client.Disconnect().Succeeded)
                {
                    _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Ready;
                }
            });
            // Runs without waiting for the task, so the tags can show disconnected before the
            // client has let go.
            UpdateTagsAfterDisconnection();
        }

        private void StartUpdateThread()
        {
            // Without a TagCreator no thread is started, since the thread's only work is updating
            // tags.
            if (TagCreator != null && _updateThread == null)
            {
                // Set again here because StopUpdateThread clears it and the same instance may
                // reconnect.
                _runUpdateThread = true;
                _updateThread = new Thread(UpdateBackgroundThread);
                _updateThread.Start();
            }
        }

        /// <summary>
        /// The thread is not joined. It stops once it next reads the flag.
        /// </summary>
        private void StopUpdateThread()
        {
            _runUpdateThread = false;
            // Clearing the reference lets StartUpdateThread start a new thread even while the old
            // one is still finishing its last pass.
            _updateThread = null;
        }

        /// <summary>
        /// Live tags every half second, configuration tags every two seconds. When the client has
        /// let the device go (it stopped answering), the device is Ready again, its tags say it is
        /// disconnected and the connection polling takes over.
        /// </summary>
        private void UpdateBackgroundThread()
        {
            try
            {
                // Timed separately from the half-second sleeps, so configuration reads happen on
                // roughly every fourth pass rather than on every pass.
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                while (_runUpdateThread)
                {
                    // Checked before each pass so that a dropped link is handled here, rather than
                    // by failed reads quietly returning defaults.
                    if (!IsConnected)
                    {
                        // Clears the flag and the reference, so a later StartUpdateThread can
                        // start a fresh thread after reconnecting.
                        StopUpdateThread();
                        _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Ready;
                        UpdateTagsAfterDisconnection();
                        StartConnectionPolling();
                        return;
                    }

                    // Live tags on every pass: about twice a second, plus the time the reads
                    // themselves take.
                    UpdateLiveDataTags();
                    if (stopWatch.ElapsedMilliseconds >= 2000)
                    {
                        UpdateConfigurationTags();
                        stopWatch.Restart();
                    }

                    Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and ends the thread.
                ErrorLogService.Error(GetType(), "System5 background thread threw an exception", ex, "UpdateBackgroundThread");
            }
        }

        #endregion

        #region Tags

        // The tags a System5 publishes, by the kind of value RegisterAllTags gives them.
        private static readonly string[] MeasuredTags = { RegisterParam.Temperature.ToString(), RegisterParam.AmbientTemperature.ToString(),
            RegisterParam.Detector1Temperature.ToString(), RegisterParam.Detector2Temperature.ToString(),
            RegisterParam.Emissivity1Out.ToString(), RegisterParam.Emissivity2Out.ToString() };
        /// <summary>
        /// Registered as plain doubles limited to 0 to 1, and filled by the configuration update.
        /// </summary>
        private static readonly string[] EmissivityTags = { RegisterParam.Emissivity1.ToString(), RegisterParam.Emissivity2.ToString() };
        /// <summary>
        /// String tags. ConnectionStatus among them receives "Connected" on reconnection.
        /// </summary>
        private static readonly string[] TextTags = { NameTag, RegisterParam.IPAddress.ToString(), RegisterParam.InstrumentType.ToString(),
            FirmwareVersionTag, RegisterParam.CorF.ToString(), RegisterParam.ConnectionStatus.ToString() };
        /// <summary>
        /// Short tags ranging from 0 to short.MaxValue. EnMode receives the GetEnMode bit mask
        /// widened to a short.
        /// </summary>
        private static readonly string[] ModeTags = { EnModeTag, RegisterParam.Mode.ToString() };
        /// <summary>
        /// Boolean tags: the alarm word's flags, the LED state and the connection and enable state.
        /// </summary>
        private static readonly string[] FlagTags = { RegisterParam.HighTarget.ToString(), RegisterParam.LowTarget.ToString(),
            RegisterParam.HighAmbient.ToString(), RegisterParam.LowAmbient.ToString(), RegisterParam.LowSignal.ToString(),
            Alarm1Tag, Alarm2Tag, IsAlarm1HighTag, IsAlarm2HighTag, RegisterParam.LEDState.ToString(),
            RegisterParam.IsConnected.ToString(), RegisterParam.IsDeviceEnabled.ToString() };

        /// <summary>
        /// Lists every tag name once. SignalPercentage is appended on its own because it is
        /// registered as a 0 to 100 double rather than a timed double. Used both for deregistration
        /// and for building the register-keyed tag ids.
        /// </summary>
        private static IEnumerable<string> TagNames() => MeasuredTags.Append(RegisterParam.SignalPercentage.ToString())
            .Concat(EmissivityTags).Concat(TextTags).Concat(ModeTags).Concat(FlagTags);

        /// <inheritdoc />
        public override void RegisterAllTags()
        {
            // Tag ids need a non-blank prefix, so nothing is registered before SetCommsSettings.
            if (TagCreator != null && !string.IsNullOrWhiteSpace(TagIdPrefix))
            {
                foreach (var name in MeasuredTags)
                {
                    // Measured tags start at 0, stamped with the registration time, with limits of
                    // 0 and 5000 and the Unknown context.
                    TagCreator.AddTag(new TagId(TagIdPrefix, name), "", new TimedDouble(0, DateTime.Now, false, TagDataContext.Unknown),
                        new TimedDouble(0), new TimedDouble(5000), TagAccess.Read, TagStatus.Unknown, true, TagDataContext.Unknown);
                }

                // Signal percentage gets its own range of 0 to 100.
                TagCreator.AddTag(new TagId(TagIdPrefix, RegisterParam.SignalPercentage.ToString()), "", 0d, 0d, 100d,
                    TagAccess.Read, null, TagStatus.Unknown, true, false);

                foreach (var name in EmissivityTags)
                {
                    TagCreator.AddTag(new TagId(TagIdPrefix, name), "", 0d, 0d, 1d,
                        TagAccess.Read, null, TagStatus.Unknown, true, false);
                }

                foreach (var name in TextTags)
                {
                    TagCreator.AddTag(new TagId(TagIdPrefix, name), "", System.String.Empty, System.String.Empty, System.String.Empty,
                        TagAccess.Read, null, TagStatus.Unknown, false, false);
                }

                foreach (var name in ModeTags)
                {
                    // The mode tags are shorts, so GetMode's value and the widened EnMode mask
                    // both fit.
                    TagCreator.AddTag(new TagId(TagIdPrefix, name), "", (short)0, (short)0, short.MaxValue,
                        TagAccess.Read, null, TagStatus.Unknown, false, false);
                }

                foreach (var name in FlagTags)
                {
                    // Flags start false, with false and true as their limits.
                    TagCreator.AddTag(new TagId(TagIdPrefix, name), "", false, false, true,
                        TagAccess.Read, null, TagStatus.Unknown, true, false);
                }
            }
        }

        /// <inheritdoc />
        public override void DeregisterAllTags()
        {
            if (TagCreator != null && !string.IsNullOrWhiteSpace(TagIdPrefix))
            {
                foreach (var name in TagNames())
                {
                    // Removes each name from TagNames, the same set RegisterAllTags adds.
                    TagCreator.RemoveTag(new TagId(TagIdPrefix, name));
                }
            }
        }

        /// <inheritdoc />
        protected override void UpdateTagsAfterReConnection()
        {
            if (TagCreator != null && !string.IsNullOrWhiteSpace(TagIdPrefix))
            {
                // Only the connection tags change here; measured values wait for the update
                // thread.
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IsConnected.ToString()), true);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.ConnectionStatus.ToString()), "Connected");
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IsDeviceEnabled.ToString()), _tcpCommsSettings.IsDeviceEnable);
            }
        }

        /// <inheritdoc />
        protected override void UpdateConfigurationTags()
        {
            if (TagCreator != null && !string.IsNullOrWhiteSpace(TagIdPrefix))
            {
                // Each getter below is at least one Modbus read, nine reads in all per call.
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IsConnected.ToString()), IsConnected);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IsDeviceEnabled.ToString()), _tcpCommsSettings.IsDeviceEnable);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, NameTag), GetName());
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.IPAddress.ToString()), GetCurrentIPAddress());
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.InstrumentType.ToString()), GetInstrumentType());
                TagCreator.UpdateTag(new TagId(TagIdPrefix, FirmwareVersionTag), GetFirmwareVersion());
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.CorF.ToString()), GetTemperatureUnits());
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.Emissivity1.ToString()), GetEmissivity1());
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.Emissivity2.ToString()), GetEmissivity2());
                // Cast to short to match the short tag EnMode was registered as.
                TagCreator.UpdateTag(new TagId(TagIdPrefix, EnModeTag), (short)GetEnMode());
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.Mode.ToString()), GetMode());
            }
        }

        /// <summary>
        /// The measured values change only when their block read succeeds; alarm flags of a failed
        /// read are all off.
        /// </summary>
        private void UpdateLiveDataTags()
        {
            // One block read of seven registers instead of seven single reads, so all live values
            // share one timestamp.
            var readings = GetLiveReadings();
            if (readings != null)
            {
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.Temperature.ToString()), readings.Temperature);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.AmbientTemperature.ToString()), readings.AmbientTemperature);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.Detector1Temperature.ToString()), readings.D1Temperature);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.Detector2Temperature.ToString()), readings.D2Temperature);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.Emissivity1Out.ToString()), readings.Emissivity1Out);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.Emissivity2Out.ToString()), readings.Emissivity2Out);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.SignalPercentage.ToString()), readings.SignalPercentage);
            }

            // The alarm word is a separate read of register 58, made after the block of 51 to 57.
            var flags = GetAlarmFlags();
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.HighTarget.ToString()), flags.IsHighTarget);
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.LowTarget.ToString()), flags.IsLowTarget);
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.HighAmbient.ToString()), flags.IsHighAmbient);
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.LowAmbient.ToString()), flags.IsLowAmbient);
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.LowSignal.ToString()), flags.IsLowSignal);
            TagCreator.UpdateTag(new TagId(TagIdPrefix, Alarm1Tag), flags.IsAlarm1);
            TagCreator.UpdateTag(new TagId(TagIdPrefix, Alarm2Tag), flags.IsAlarm2);
            TagCreator.UpdateTag(new TagId(TagIdPrefix, IsAlarm1HighTag), flags.IsAlarm1High);
            TagCreator.UpdateTag(new TagId(TagIdPrefix, IsAlarm2HighTag), flags.IsAlarm2High);
            // The LED state is a third read, of register 90.
            TagCreator.UpdateTag(new TagId(TagIdPrefix, RegisterParam.LEDState.ToString()), GetLEDState());
        }

        /// <inheritdoc />
        public override void SetCommand(TagId tagId, object command)
        {
            // Only tags under this device's prefix are acted on.
            if (tagId.DeviceName != TagIdPrefix)
            {
                return;
            }

            if (tagId.TagName == ToggleLedCmd)
            {
                // Toggling reads the LED register and writes its inverse, two round trips. The
                // command value itself is not used.
                SetLEDState(!GetLEDState());
            }
        }

        #endregion

        #region Registers

        /// <summary>
        /// Returns defaultValue, which is 0 unless given, whenever the read does not succeed.
        /// Otherwise the value read is returned as is.
        /// </summary>
        private short ReadRegister(ushort register, short defaultValue = 0)
        {
            return _client.Read(register, out short value).Succeeded ? value : defaultValue;
        }

        private void WriteRegister(ushort register, short value)
        {
            _client.Write(register, value);
        }

        private bool ReadFlag(ushort register)
        {
            // Only exactly 1 counts as true: 2 or -1 read as false, as does a failed read.
            return ReadRegister(register) == 1;
        }

        private void WriteFlag(ushort register, bool value)
        {
            WriteRegister(register, value ? (short)1 : (short)0);
        }

        /// <summary>
        /// A register holding value x scale, e.g. 7002 with scale 10 is 700.2.
        /// </summary>
        private double ReadScaled(ushort register, double scale)
        {
            return ReadRegister(register) / scale;
        }

        private void WriteScaled(ushort register, double value, double scale)
        {
            // Rounds to the nearest step before the cast. For example, 0.95 x 1000 = 950 and
            // 0.9504 x 1000 = 950.4, which rounds to 950.
            WriteRegister(register, (short)Math.Round(value * scale));
        }

        private string ReadIPAddress(ushort register)
        {
            // Two registers hold the four address bytes. A failed read gives an empty string.
            return _client.Read(register, 2, out short[] ip).Succeeded ? TypeHelper.ReadIPAddress(ip) : "";
        }

        private void WriteIPAddress(ushort register, string ipAddress)
        {
            _client.Write(register, 2, TypeHelper.SetIPAddress(ipAddress));
        }

        /// <summary>
        /// Two characters per register, the first in the low byte; unused bytes are zero and
        /// dropped. A failed read gives an empty string.
        /// </summary>
        private string ReadText(ushort register, ushort registerCount)
        {
            if (!_client.Read(register, registerCount, out short[] values).Succeeded)
            {
                return "";
            }

            return TypeHelper.ReadAscii(values.SelectMany(TypeHelper.ReadBytes).ToArray());
        }

        /// <summary>
        /// Text longer than the registers hold is cut; shorter text is padded with zero bytes, so
        /// every register is overwritten and no old characters remain.
        /// </summary>
        private void WriteText(ushort register, ushort registerCount, string text)
        {
            // registerCount x 2 bytes, all zero to begin with; four registers give eight bytes.
            var bytes = new byte[registerCount * 2];
            // Null is written as empty text. Characters outside ASCII become '?' under the ASCII
            // encoder.
            var textBytes = Encoding.ASCII.GetBytes(text ?? "");
            // Copies at most the buffer length, so "Furnace-12" written to four registers keeps
            // "Furnace-" and drops "12".
            Array.Copy(textBytes, bytes, Math.Min(textBytes.Length, bytes.Length));
            var values = new short[registerCount];
            for (int i = 0; i < registerCount; i++)
            {
                // Bytes 2i and 2i+1 form register i, in the order ReadText splits them apart
                // again.
                values[i] = TypeHelper.SetBytes(bytes[2 * i], bytes[2 * i + 1]);
            }

            // The whole block goes out in one write of registerCount registers.
            _client.Write(register, registerCount, values);
        }

        #endregion

        #region Information (registers 1..45)

        /// <summary>
        /// Register 1 holds the version x10, so 182 is "18.2".
        /// </summary>
        public override string GetFirmwareVersion()
        {
            // Invariant culture keeps the point as the decimal separator whatever the machine's
            // locale. A failed read gives "0.0".
            return ReadScaled(1, 10).ToString("0.0", CultureInfo.InvariantCulture);
        }

        public short GetDisplayVersion() => ReadRegister(2);

        public override short GetCalDate() => ReadRegister(3);

        /// <summary>
        /// Eight characters from registers 4 to 7.
        /// </summary>
        public override string GetCalLabel() => ReadText(4, 4);

        /// <summary>
        /// Sixteen characters from registers 8 to 15.
        /// </summary>
        public string GetInstrumentType() => ReadText(8, 8);

        /// <summary>
        /// Eight characters in registers 16 to 19; SetName writes the same span.
        /// </summary>
        public string GetName() => ReadText(16, 4);

        public void SetName(string name) => WriteText(16, 4, name);

        public override short GetTemperatureRangeMin() => ReadRegister(20);

        public override short GetTemperatureRangeMax() => ReadRegister(21);

        public bool GetFibreOpticType() => ReadFlag(22);

        public bool GetFilterWheelType() => ReadFlag(23);

        /// <summary>
        /// One bit per mode the instrument offers (1 Mono1 ... 64 EMaster); 128 adds application
        /// modes named by GetAppNames.
        /// </summary>
        public byte GetEnMode() => (byte)ReadRegister(24);

        public short GetNApps() => ReadRegister(25);

        /// <summary>
        /// Application names, comma separated.
        /// </summary>
        public string GetAppNames() => ReadText(26, 16);

        /// <summary>
        /// The raw register value is cast to the enum, so a value the enum does not define still
        /// comes through as a number.
        /// </summary>
        public override SpotHardwareRevisions GetSpotHardwareRevision() => (SpotHardwareRevisions)ReadRegister(42);

        /// <summary>
        /// Three registers, six bytes, rendered as hex.
        /// </summary>
        public string GetMACAddress()
        {
            return _client.Read(43, 3, out short[] mac).Succeeded ? TypeHelper.ReadHex(mac) : "";
        }

        #endregion

        #region Network (registers 46..50)

        /// <summary>
        /// The address in use, which may differ from the default (static) one under DHCP.
        /// </summary>
        public override string GetCurrentIPAddress() => ReadIPAddress(46);

        /// <summary>
        /// The static address in registers 48 and 49, which SetIPAddress writes. The live address
        /// in 46 and 47 is only read.
        /// </summary>
        public override string GetDefaultIPAddress() => ReadIPAddress(48);

        public override void SetIPAddress(string IPAddress) => WriteIPAddress(48, IPAddress);

        public override bool GetIsStaticIP() => ReadFlag(50);

        /// <summary>
        /// Writes the argument as is to register 50, the flag GetIsStaticIP reads.
        /// </summary>
        public override void SetIsStaticIP(bool DHCP) => WriteFlag(50, DHCP);

        #endregion

        #region Live readings (registers 51..58)

        /// <summary>
        /// Registers 51..57 in one read: temperature, ambient, detector 1 and 2 (x10), emissivity 1
        /// and 2 out (x1000) and signal percentage. Null when the read fails.
        /// </summary>
        public LiveReadings GetLiveReadings()
        {
            // Registers 51 to 57 in one request.
            if (!_client.Read(51, 7, out short[] values).Succeeded)
            {
                return null;
            }

            // One timestamp for all six values, taken after the read returns.
            var time = DateTime.Now;
            // Temperatures are divided by 10 and emissivities by 1000, so 8523 becomes 852.3 and
            // 950 becomes 0.95. Signal percentage is passed on unscaled.
            return new LiveReadings(
                new TimedDouble(values[0] / 10d, time, true, TagDataContext.Unknown),
                new TimedDouble(values[1] / 10d, time, true, TagDataContext.Unknown),
                new TimedDouble(values[2] / 10d, time, true, TagDataContext.Unknown),
                new TimedDouble(values[3] / 10d, time, true, TagDataContext.Unknown),
                new TimedDouble(values[4] / 1000d, time, true, TagDataContext.Unknown),
                new TimedDouble(values[5] / 1000d, time, true, TagDataContext.Unknown),
                values[6]);
        }

        /// <summary>
        /// A single read of its own, separate from GetLiveReadings.
        /// </summary>
        public override double GetTemperature() => ReadScaled(51, 10);

        public override double GetAmbientTemperature() => ReadScaled(52, 10);

        /// <summary>
        /// A failed read gives a zero word.
        /// </summary>
        public AlarmFlags GetAlarmFlags() => new AlarmFlags(ReadRegister(58));

        #endregion

        #region Settings (registers 60..72)

        /// <summary>
        /// Thousandths, so a register holding 950 reads as 0.95.
        /// </summary>
        public override double GetEmissivity1() => ReadScaled(60, 1000);

        public override void SetEmissivity1(double emissivity) => WriteScaled(60, emissivity, 1000);

        public override double GetEmissivity2() => ReadScaled(61, 1000);

        public override void SetEmissivity2(double emissivity) => WriteScaled(61, emissivity, 1000);

        /// <summary>
        /// Ten-thousandths, so 10250 reads as 1.025.
        /// </summary>
        public override double GetNonGreyness() => ReadScaled(62, 10000);

        /// <summary>
        /// The unit is the ASCII code of 'C' or 'F' in one register. If the read fails, "C" is
        /// returned.
        /// </summary>
        public override string GetTemperatureUnits() => ((char)ReadRegister(63, (short)'C')).ToString();

        /// <summary>
        /// Needs a non-empty string: unit[0] of an empty one throws. "F" writes its code, 70.
        /// </summary>
        public override void SetTemperatureUnits(string unit) => WriteRegister(63, (short)unit[0]);

        public short GetMode() => ReadRegister(64);

        public void SetMode(short mode) => WriteRegister(64, mode);

        public short GetOffsetAppTemperature() => ReadRegister(65);

        public void SetOffsetAppTemperature(short offset) => WriteRegister(65, offset);

        /// <summary>
        /// The instrument derives its emissivities so that it reads this temperature.
        /// </summary>
        public void SetAutoEmissivityTargetTemperature(short temperature) => WriteRegister(66, temperature);

        /// <summary>
        /// Register 67 bit 0 enables the low limit and bit 1 the high limit; the limits are in
        /// registers 68 and 69 (x1000).
        /// </summary>
        public EmissivitySettings GetEmissivitySettings()
        {
            var flags = ReadRegister(67);
            // For example, register 67 = 3 with 68 = 200 and 69 = 980 gives both limits in force,
            // from 0.2 to 0.98.
            return new EmissivitySettings(TypeHelper.ReadBit(flags, 0), TypeHelper.ReadBit(flags, 1), ReadScaled(68, 1000), ReadScaled(69, 1000));
        }

        public void SetEmissivitySettings(EmissivitySettings settings)
        {
            // The flag word is built from zero, so bits above 1 are written as 0. Both limits in
            // force give 3.
            WriteRegister(67, TypeHelper.SetBit(TypeHelper.SetBit(0, 0, settings.IsLowLimit), 1, settings.IsHighLimit));
            WriteScaled(68, settings.LowLimit, 1000);
            WriteScaled(69, settings.HighLimit, 1000);
        }

        public override short GetBackgroundTemp() => ReadRegister(70);

        public override void SetBackgroundTemp(short temp) => WriteRegister(70, temp);

        public bool GetBackgroundCorrectionStatus() => ReadFlag(71);

        public void SetBackgroundCorrectionStatus(bool status) => WriteFlag(71, status);

        public bool GetAutoBackgroundCorrectionStatus() => ReadFlag(72);

        public void SetAutoBackgroundCorrectionStatus(bool status) => WriteFlag(72, status);

        #endregion

        #region Inputs and outputs (registers 75..88)

        public override bool GetOutputModeFlag() => ReadFlag(75);

        public override void SetOutputModeFlag(bool bMode) => WriteFlag(75, bMode);

        public override short GetOutputRangeMin() => ReadRegister(76);

        public override void SetOutputRangeMin(short outputMax) => WriteRegister(76, outputMax);

        public override short GetOutputRangeMax() => ReadRegister(77);

        public override void SetOutputRangeMax(short outputMax) => WriteRegister(77, outputMax);

        public override bool GetContactModeFlag() => ReadFlag(78);

        public override void SetContactModeFlag(bool bMode) => WriteFlag(78, bMode);

        public bool GetScanMode() => ReadFlag(79);

        public void SetScanMode(bool scanMode) => WriteFlag(79, scanMode);

        public bool GetIoxFittedFlag() => ReadFlag(80);

        public bool GetIsPeripheralsSetFlag() => ReadFlag(81);

        /// <summary>
        /// Registers 82..87: input mode, output mode, mA in low and high, mA out low and high. A
        /// failed read gives zeros.
        /// </summary>
        public IoxSettings GetIoxSettings()
        {
            // One six-register read whose values map in order onto the IoxSettings constructor.
            if (!_client.Read(82, 6, out short[] values).Succeeded)
            {
                return new IoxSettings();
            }

            return new IoxSettings(values[0], values[1], values[2], values[3], values[4], values[5]);
        }

        public void SetIoxSettings(IoxSettings settings)
        {
            // One write of all six registers, in the order GetIoxSettings reads them.
            _client.Write(82, 6, new[] { settings.InputMode, settings.OutputMode, settings.MaInLow, settings.MaInHigh, settings.MaOutLow, settings.MaOutHigh });
        }

        public bool GetCommandInResetFlag() => ReadFlag(88);

        public void SetCommandInResetFlag(bool reset) => WriteFlag(88, reset);

        #endregion

        #region Focus (registers 90..92)

        public override bool GetLEDState() => ReadFlag(90);

        public override void SetLEDState(bool bState) => WriteFlag(90, bState);

        public override short GetLEDFlashRate() => ReadRegister(91);

        public override void SetLEDFlashRate(short ledFlashRate) => WriteRegister(91, ledFlashRate);

        public short GetFocus() => ReadRegister(92);

        public void SetFocus(short focus) => WriteRegister(92, focus);

        #endregion

        #region Alarms (registers 95..100)

        /// <summary>
        /// Thresholds in registers 95..99 (high target, low target, high ambient, low ambient, low
        /// signal); register 100 bits 0..4 enable them in the same order.
        /// </summary>
        public AlarmSettings GetAlarmTemps()
        {
            // All six registers are fetched in one read.
            _client.Read(95, 6, out short[] values);
            return new AlarmSettings(values[0], values[1], values[2], values[3], values[4],
                TypeHelper.ReadBit(values[5], 0), TypeHelper.ReadBit(values[5], 1), TypeHelper.ReadBit(values[5], 2),
                TypeHelper.ReadBit(values[5], 3), TypeHelper.ReadBit(values[5], 4));
        }

        public void SetAlarmTemps(AlarmSettings alarms)
        {
            // Starts from zero so only the five enable bits can be set. With high target and low
            // signal enabled the word is 1 + 16 = 17.
            short enabled = 0;
            enabled = TypeHelper.SetBit(enabled, 0, alarms.IsHighTargetEnabled);
            enabled = TypeHelper.SetBit(enabled, 1, alarms.IsLowTargetEnabled);
            enabled = TypeHelper.SetBit(enabled, 2, alarms.IsHighAmbientEnabled);
            enabled = TypeHelper.SetBit(enabled, 3, alarms.IsLowAmbientEnabled);
            enabled = TypeHelper.SetBit(enabled, 4, alarms.IsLowSignalEnabled);
            // Thresholds and the enable word go out in one six-register write, in the order
            // GetAlarmTemps reads them.
            _client.Write(95, 6, new[] { alarms.HighTargetThreshold, alarms.LowTargetThreshold, alarms.HighAmbientThreshold,
                alarms.LowAmbientThreshold, alarms.LowSignalThreshold, enabled });
        }

        #endregion

        #region Time functions (registers 105..121)

        public override bool GetUseAverageFlag() => ReadFlag(105);

        public override void SetUseAverageFlag(bool bApplyAnalog) => WriteFlag(105, bApplyAnalog);

        public override short GetAveragerTime() => ReadRegister(106);

        public override void SetAveragerTime(short averagerTime) => WriteRegister(106, averagerTime);

        public override bool GetUseModeMasterFlag() => ReadFlag(107);

        public override void SetUseModeMasterFlag(bool bIsMM) => WriteFlag(107, bIsMM);

        public override bool GetUsePeakPickFlag() => ReadFlag(109);

        public override void SetUsePeakPickFlag(bool bIsPP) => WriteFlag(109, bIsPP);

        public override bool GetPeakOrValleyFlag() => ReadFlag(110);

        public override void SetPeakOrValleyFlag(bool bIsVP) => WriteFlag(110, bIsVP);

        /// <summary>
        /// The peak picker's reset (off) mode.
        /// </summary>
        public override bool GetPeakPickerModeFlag() => ReadFlag(111);

        public override void SetPeakPickerModeFlag(bool bPeakPickMode) => WriteFlag(111, bPeakPickMode);

        public override short GetPeakPickDecayTime() => ReadRegister(112);

        public override void SetPeakPickDecayTime(short peakPickDecayTime) => WriteRegister(112, peakPickDecayTime);

        public override short GetPeakPickOffDelay() => ReadRegister(113);

        public override void SetPeakPickOffDelay(short peakPickOffDelay) => WriteRegister(113, peakPickOffDelay);

        public override short GetPeakPickOnDelay() => ReadRegister(114);

        public override void SetPeakPickOnDelay(short peakPickOnDelay) => WriteRegister(114, peakPickOnDelay);

        public override short GetPeakPickThreshold() => ReadRegister(115);

        public override void SetPeakPickThreshold(short peakPickThreshold) => WriteRegister(115, peakPickThreshold);

        /// <summary>
        /// The time functions are the registers of their own getters, with ratio raw in 108 and
        /// the ranger in 116 and 117.
        /// </summary>
        public TimeFunctionSettings GetTimeFunctions()
        {
            // Each value is its own read, thirteen round trips in all, so a change made on the
            // device meanwhile can mix old and new values.
            return new TimeFunctionSettings(GetUseAverageFlag(), (byte)GetAveragerTime(), GetUseModeMasterFlag(), ReadFlag(108),
                GetUsePeakPickFlag(), GetPeakOrValleyFlag(), GetPeakPickerModeFlag(), GetPeakPickDecayTime(), GetPeakPickOffDelay(),
                GetPeakPickOnDelay(), GetPeakPickThreshold(), ReadFlag(116), ReadFlag(117));
        }

        public void SetTimeFunctions(TimeFunctionSettings settings)
        {
            // Each field is its own write, in register order from 105 up to 117.
            SetUseAverageFlag(settings.UseAverager);
            // The byte widens to a short for register 106.
            SetAveragerTime(settings.AveragerTime);
            SetUseModeMasterFlag(settings.UseModeMaster);
            WriteFlag(108, settings.UseRatioRaw);
            SetUsePeakPickFlag(settings.UsePeakPicker);
            SetPeakOrValleyFlag(settings.IsPeakOrValley);
            SetPeakPickerModeFlag(settings.IsPeakPickerReset);
            SetPeakPickDecayTime(settings.PeakPickDecay);
            SetPeakPickOffDelay(settings.PeakPickOffDelay);
            SetPeakPickOnDelay(settings.PeakPickOnDelay);
            SetPeakPickThreshold(settings.PeakPickThreshold);
            WriteFlag(116, settings.UseRanger);
            WriteFlag(117, settings.IsRangerMode);
        }

        public short GetRangerLowLimit() => ReadRegister(118);

        public void SetRangerLowLimit(short limit) => WriteRegister(118, limit);

        public short GetRangerHighLimit() => ReadRegister(119);

        public void SetRangerHighLimit(short limit) => WriteRegister(119, limit);

        public override short GetResponseTime() => ReadRegister(120);

        public override void SetResponseTime(short responseTime) => WriteRegister(120, responseTime);

        public override bool GetTrackHoldFlag() => ReadFlag(121);

        public override void SetTrackHoldFlag(bool bHold) => WriteFlag(121, bHold);

        #endregion

        #region Advanced (registers 125..136)

        public short GetLanguage() => ReadRegister(125);

        public void SetLanguage(short language) => WriteRegister(125, language);

        public bool GetUpdateDisplayFlag() => ReadFlag(126);

        public bool GetDemoLED() => ReadFlag(127);

        public void SetDemoLED(bool demo) => WriteFlag(127, demo);

        public override bool GetRawDataOutFlag() => ReadFlag(128);

        public override void SetRawDataOutFlag(bool bRawDataOutFlag) => WriteFlag(128, bRawDataOutFlag);

        public bool GetProcessWindowStatus() => ReadFlag(129);

        public void SetProcessWindowStatus(bool status) => WriteFlag(129, status);

        public short GetProcessWindowPercentage() => ReadRegister(130);

        public void SetProcessWindowPercentage(short percentage) => WriteRegister(130, percentage);

        public short GetDuoModeHighThresholdForDetector1() => ReadRegister(131);

        public void SetDuoModeHighThresholdForDetector1(short threshold) => WriteRegister(131, threshold);

        public short GetDuoModeLowThresholdForDetector2() => ReadRegister(132);

        public void SetDuoModeLowThresholdForDetector2(short threshold) => WriteRegister(132, threshold);

        public override bool GetCalCurrentOutFlag() => ReadFlag(133);

        public override void SetCalCurrentOutFlag(bool mode) => WriteFlag(133, mode);

        public short GetCalCurrent() => ReadRegister(134);

        public void SetCalCurrent(short current) => WriteRegister(134, current);

        /// <summary>
        /// Each of these is a single write of 1, and the call returns without waiting for the
        /// instrument.
        /// </summary>
        public void FactoryReset() => WriteRegister(135, 1);

        public void Reboot() => WriteRegister(136, 1);

        #endregion

        #region Analysis (registers 140..145)

        public short GetAnalysisPeriod() => ReadRegister(140);

        public void SetAnalysisPeriod(short period) => WriteRegister(140, period);

        /// <summary>
        /// Analysis temperatures are in tenths, like the live readings: 9125 reads as 912.5.
        /// </summary>
        public double GetMaxAnalysisTemperature() => ReadScaled(141, 10);

        public double GetMeanAnalysisTemperature() => ReadScaled(142, 10);

        public double GetMinAnalysisTemperature() => ReadScaled(143, 10);

        public double GetROCTargetTemperature() => ReadScaled(144, 10);

        public void ResetAnalysis() => WriteRegister(145, 1);

        #endregion

        #region Calibration (registers 150..180)

        /// <summary>
        /// The step of the instrument's calibration is written to register 150.
        /// </summary>
        public void CalibrationAction(short action) => WriteRegister(150, action);

        public string GetCalibrationStatus() => ReadText(151, 16);

        /// <summary>
        /// Tenths. 900.25 x 10 = 9002.5, which Math.Round takes to the even 9002.
        /// </summary>
        public void SetReferenceTemperature(double temperature) => WriteScaled(167, temperature, 10);

        /// <summary>
        /// Thousandths, so 1025 reads as 1.025.
        /// </summary>
        public double GetCorrectionFactor1() => ReadScaled(168, 1000);

        public double GetCorrectionFactor2() => ReadScaled(169, 1000);

        public bool IsCorrectionFactorValid() => ReadFlag(170);

        /// <summary>
        /// Register 171 counts the M values a laboratory calibration found, whole degrees in the
        /// registers after it (up to eight); they are returned comma separated, e.g. "850,900".
        /// </summary>
        public string GetLabCalibrationTemperatures()
        {
            // The count is capped at eight, so a register value of 12 reads only eight
            // temperatures.
            var count = Math.Min((int)ReadRegister(171), 8);
            // A count of zero or less, or a failed block read, gives an empty string.
            if (count <= 0 || !_client.Read(172, (ushort)count, out short[] values).Succeeded)
            {
                return "";
            }

            return string.Join(",", values);
        }

        /// <summary>
        /// The calibration of a material reading is the reference temperature less the mean of the
        /// two detector temperatures, e.g. reference 900 with detectors 880 and 890 gives 15.
        /// </summary>
        public double CalibrateMaterialReading(double referenceTemp, double detector1Temp, double detector2Temp)
        {
            return referenceTemp - (detector1Temp + detector2Temp) / 2;
        }

        /// <summary>
        /// The material's calibration becomes the instrument's material offset in whole degrees.
        /// </summary>
        public void ApplyMaterialCalibration(double calibration) => SetMaterialOffset((short)Math.Round(calibration));

        public short CurrentMaterialOffset() => ReadRegister(180);

        public void SetMaterialOffset(short offset) => WriteRegister(180, offset);

        #endregion

        #region Password and camera (registers 185..191)

        /// <summary>
        /// Eight characters in registers 185 to 188; SetPassword writes the same span.
        /// </summary>
        public override string GetPassword() => ReadText(185, 4);

        public override void SetPassword(string password) => WriteText(185, 4, password);

        /// <summary>
        /// The spot's position in the camera picture, x in register 190 and y in 191.
        /// </summary>
        public override (int, int) GetCamXY() => (ReadRegister(190), ReadRegister(191));

        /// <summary>
        /// The camera picture from the instrument's web server; null when it cannot be had.
        /// </summary>
        public override async Task<Stream> RequestJPEGAsync()
        {
            // Each call wraps the fetched bytes in a fresh stream positioned at the start.
            var jpeg = await FetchJpegAsync();
            return jpeg == null ? null : new MemoryStream(jpeg);
        }

        /// <summary>
        /// A buffer the picture fits in is filled in place, since the camera stream decodes from its
        /// own pinned buffer; otherwise the buffer is replaced by the picture.
        /// </summary>
        public override void PerformSpotPlusImageGet(ref byte[] jpgBuffer, ImageGotDelegate callback)
        {
            // Blocks the calling thread on the HTTP fetch, for up to the five-second timeout.
            var jpeg = FetchJpegAsync().GetAwaiter().GetResult();
            if (jpeg != null && jpgBuffer != null && jpeg.Length <= jpgBuffer.Length)
            {
                jpeg.CopyTo(jpgBuffer, 0);
                // The callback sees only the picture's length of the buffer, not the old bytes
                // after it.
                callback(true, jpgBuffer.AsSpan(0, jpeg.Length));
                return;
            }

            // When the fetch fails, the caller's reference becomes an empty array and the callback
            // is told false.
            jpgBuffer = jpeg ?? Array.Empty<byte>();
            callback(jpeg != null, jpgBuffer);
        }

        private async Task<byte[]> FetchJpegAsync()
        {
            try
            {
                // A client per fetch with a five-second timeout, disposed when the fetch ends.
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                {
                    // Plain HTTP on port 80 at the configured device address, with the image name
                    // as the path.
                    return await client.GetByteArrayAsync(new UriBuilder("http", _tcpCommsSettings.DeviceIPAddress.ToString(), 80, ImageFileName).Uri);
                }
            }
            catch (Exception ex)
            {
                // Any failure, a timeout included, is logged and returned as null, which both
                // callers treat as no picture.
                ErrorLogService.Error(GetType(), "Unable to get the camera picture", ex, "FetchJpegAsync");
                return null;
            }
        }

        #endregion
    }
}
