/*
 * Drives one temperature unit over a serial line and publishes its readings as tags, exported
 * through MEF as a Device. Connect hands StartConnectionProcess to a task. That method gets a
 * serial IO object from LmgSerialPortIO.RequestLmgSerialIO and sends a TMP test packet. On a valid
 * reply it reads the VER string, builds the list of polled commands and starts a background
 * thread. The thread sends each due command in turn, and the Handle*Message callbacks parse the
 * replies into tags and count errors. A single _replyWaitEvent is shared by the connect step, the
 * version check and every poll: the sender resets it and blocks, and each reply callback sets it,
 * so only one request is in flight at a time.
 */
using DalneTec.Common;
using DalneTec.Devices.Api.Level1;
using DalneTec.Common.Enumerations;
using DalneTec.Tags;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DalneTec.Devices.Lmg.Api
{
    /// <summary>
    /// Object definition for a LMG device.
    /// </summary>
    [Export(typeof(Device))]
    [DeviceMetaData(DeviceType = "LMG")]
    public class Lmg : Device
    {
        #region Private
        /// <summary>
        /// Holds the last error returned by GetLastError. Both outcomes of StartConnectionProcess
        /// reset it to code 0, and Connect sets code 5 when it catches a DeviceSDKException.
        /// </summary>
        private DeviceSDKErrorEventArgs _lastError;
        /// <summary>
        /// May be null until SetCommsSettings receives an LmgSerialCommsSettings. Packet building,
        /// reply validation and tag updates all read address, channel and enable state from it.
        /// </summary>
        internal LmgSerialCommsSettings _serialCommsSettings;
        /// <summary>
        /// Apart from holding the thread, the reference is a stop signal: UpdateBackgroundThread
        /// keeps looping only while this field still points at the running thread.
        /// </summary>
        private Thread _pollingUpdateThread;

        /// <summary>
        /// Number of errors, counted since the error window last cleared, that makes the poll loop
        /// mark the device Disconnected and restart base connection polling.
        /// </summary>
        private const int ErrorCountFailLevel = 3;
        /// <summary>
        /// Length of the error window in milliseconds, timed from the first new error. Once it
        /// passes, the error count is cleared, so three errors must arrive within about 4 seconds
        /// to force a disconnect.
        /// </summary>
        private const int ErrorCountFailTime = 4000;

        private LmgSerialPortIO _serialIO;
        /// <summary>
        /// Created in TryConnect, so it is null until the first connection attempt, which is why
        /// the disconnect path calls it with ?. .
        /// </summary>
        private ManualResetEvent _replyWaitEvent;
        /// <summary>
        /// Chosen by SetupPolledCommandsList from _lmgVer. The background loop walks it in order on
        /// every pass.
        /// </summary>
        private LmgPolledCommand[] _polledCommands;
        /// <summary>
        /// Incremented by the reply handlers and cleared by TryConnect or when the error window in
        /// UpdateBackgroundThread expires.
        /// </summary>
        private int _errorCount;
        /// <summary>
        /// Set by the UDR and OVR replies on older firmware. HandleTMPMessage reads them to decide
        /// how to stamp the temperature value.
        /// </summary>
        private bool _isUnderrange;
        private bool _isOverrange;
        #endregion
        #region public access

        /// <summary>
        /// Gets the tag id prefix, which is the user's name for the device.
        /// </summary>
        public override string TagIdPrefix
        {
            get
            {
                // Returns null when no settings are set yet, so every tag method checks
                // IsNullOrWhiteSpace(TagIdPrefix) before it builds a TagId.
                return _serialCommsSettings?.UserDeviceName;
            }
        }
        /// <summary>
        /// Stays at 1.0.0 unless VerCheckCallback parses a reply, and 1.0.0 selects the older
        /// seven-command poll list.
        /// </summary>
        private Version _lmgVer = new Version(1, 0, 0);
        #endregion
        #region Lmg Creation

        /// <summary>
        /// Init the API.
        /// </summary>
        public Lmg()
        {
            this._connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Disconnected;
        }
        #endregion

        #region Override of Device object
        /// <summary>
        /// Gets a collection of SupportedDevices
        /// </summary>
        /// <returns>The collection of Supported Devices.</returns>
        public override IEnumerable<SupportedDevice> SupportedDevices
        {
            get
            {
                // A new one-entry list is built on each read.
                var devices = new List<SupportedDevice>
                {
                    new SupportedDevice(DeviceLevel1Enumerations.DeviceCategory.Temperature, "LMG", "LMG", "LMG MkII")
                };
                return devices;
            }
        }

        /// <summary>
        /// Connects to the device.
        /// </summary>
        /// <returns>void</returns>
        public override void Connect()
        {
            // we start in the disconnected state. StartConnectionProcess will connect.
            this._connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Disconnected;

            try
            {
                if (_serialCommsSettings.IsDeviceEnable)
                {
                    // Runs on a task because TryConnect blocks the calling thread until a reply
                    // callback arrives.
                    Task.Run(() => { StartConnectionProcess(); });
                }
                else
                {
                    // A disabled device is not contacted. Its tags are just set to the
                    // disconnected state.
                    UpdateTagsAfterDisconnection();
                }
            }
            catch (DeviceSDKException)
            {
                _lastError = new DeviceSDKErrorEventArgs(5, "InvalidParameters");
                UpdateTagsAfterDisconnection();
            }
        }

        /// <summary>
        /// Deregister tags from the tag server
        /// </summary>
        public override void DeregisterAllTags()
        {
            if (this.TagCreator != null && !string.IsNullOrWhiteSpace(this.TagIdPrefix))
            {
                // Removes a tag for every name in the RegisterParam enum, not just the ones added
                // in RegisterAllTags. Nothing is removed when there is no TagCreator or the prefix
                // is blank.
                foreach (var varName in Enum.GetNames(typeof(RegisterParam)))
                {
                    this.TagCreator.RemoveTag(new TagId(this.TagIdPrefix, varName));
                }
            }

        }

        /// <summary>
        /// Disconnect from the device.
        /// </summary>
        /// <returns>void</returns>
        public override void Disconnect()
        {
            this.StartDisconnectionProcess();
        }

        /// <summary>
        /// Get the comms settings type
        /// </summary>
        /// <returns>LmgSerialCommsSettings</returns>
        public override Type GetCommsType()
        {
            return typeof(LmgSerialCommsSettings);
        }

        /// <summary>
        /// Gets the device category.
        /// </summary>
        /// <returns>DeviceCategory</returns>
        public override DeviceLevel1Enumerations.DeviceCategory GetDeviceCategory()
        {
            return DeviceLevel1Enumerations.DeviceCategory.Temperature;
        }

        /// <summary>
        /// Return the Lmg Device type name.
        /// </summary>
        /// <returns>The Lmg type name.</returns>
        public override string GetDeviceType()
        {
            return "LMG";
        }

        /// <summary>
        /// Returns a string of the firmware version.
        /// </summary>
        public override string GetFirmwareVersion()
        {
            return _lmgVer.ToString();
        }

        /// <summary>
        /// Gets the last error reported by the Lmg device
        /// </summary>
        /// <returns>A DeviceSDKErrorEventArgs describing the last error.</returns>
        public DeviceSDKErrorEventArgs GetLastError()
        {
            return _lastError;
        }

        /// <summary>
        /// Gets the SDK version.
        /// </summary>
        public override string GetSDKVersion()
        {
            return Assembly.GetAssembly(this.GetType()).GetName().Version.ToString();
        }

        /// <summary>
        /// Load the configuration from the named file.
        /// </summary>
        /// <returns>void</returns>
        public override void LoadConfiguration(string filePath)
        {
        }

        /// <summary>
        /// Reconnect to the device
        /// </summary>
        public void Reconnect()
        {
            // Does nothing for a disabled device. Otherwise it returns early while Connected or
            // Connecting, so it cannot start a second connect task on top of a running one.
            if (_serialCommsSettings.IsDeviceEnable)
            {
                if (this._connectionStatus == DeviceLevel1Enumerations.ConnectionStatus.Connected)
                {
                    return; // Already Connected
                }
                else if (this._connectionStatus == DeviceLevel1Enumerations.ConnectionStatus.Connecting)
                {
                    return; // Already Connecting
                }

                // Action on Device
                Connect();
            }
        }

        /// <summary>
        /// Registers tags with the tag server
        /// </summary>
        public override void RegisterAllTags()
        {
            if (this.TagCreator != null && !string.IsNullOrWhiteSpace(this.TagIdPrefix))
            {
                // The boolean status and alarm tags start as false. Only IsConnected and
                // IsDeviceEnabled pass false as the final argument; all the others pass true.
                this.TagCreator.AddTag(new TagId(this.TagIdPrefix, RegisterParam.IsConnected.ToString()), "", false, false, true, TagAccess.WriteAccess, TagStatus.Good, true, false);
                this.TagCreator.AddTag(new TagId(this.TagIdPrefix, RegisterParam.Alarm1.ToString()), "", false, false, true, TagAccess.WriteAccess, TagStatus.Good, true, true);
                this.TagCreator.AddTag(new TagId(this.TagIdPrefix, RegisterParam.Alarm2.ToString()), "", false, false, true, TagAccess.WriteAccess, TagStatus.Good, true, true);
                this.TagCreator.AddTag(new TagId(this.TagIdPrefix, RegisterParam.IsAlarm1High.ToString()), "", false, false, true, TagAccess.WriteAccess, TagStatus.Good, true, true);
                this.TagCreator.AddTag(new TagId(this.TagIdPrefix, RegisterParam.IsAlarm2High.ToString()), "", false, false, true, TagAccess.WriteAccess, TagStatus.Good, true, true);
                this.TagCreator.AddTag(new TagId(this.TagIdPrefix, RegisterParam.IsDeviceEnabled.ToString()), "", false, false, true, TagAccess.WriteAccess, TagStatus.Good, true, false);
                this.TagCreator.AddTag(new TagId(this.TagIdPrefix, RegisterParam.Underrange.ToString()), "", false, false, true, TagAccess.WriteAccess, TagStatus.Good, true, true);
                this.TagCreator.AddTag(new TagId(this.TagIdPrefix, RegisterParam.Overrange.ToString()), "", false, false, true, TagAccess.WriteAccess, TagStatus.Good, true, true);
                // CorF holds the unit letter from the replies, "C" or "F", as a string.
                this.TagCreator.AddTag(new TagId(this.TagIdPrefix, RegisterParam.CorF.ToString()), "", "", "", "", TagAccess.WriteAccess, TagStatus.Good, true, false);

                // Temperature and TemperatureFast get the same arguments: 0.0 as the first
                // TimedDouble and -100 and 5000 as the other two. Both are written together by the
                // TMP and PCS handlers.
                this.TagCreator.AddTag(new TagId(this.TagIdPrefix, RegisterParam.Temperature.ToString()), "", new TimedDouble(0.0), new TimedDouble(-100), new TimedDouble(5000.0), TagAccess.WriteAccess, TagStatus.Good, true,
                    TagDataContext.Public, null);
                
                // for the polled value.
                this.TagCreator.AddTag(new TagId(this.TagIdPrefix, RegisterParam.TemperatureFast.ToString()), "", new TimedDouble(0.0), new TimedDouble(-100), new TimedDouble(5000.0), TagAccess.WriteAccess, TagStatus.Good, true,
                    TagDataContext.Public, null);
            }
        }

        /// <summary>
        /// Save the configuration to the named file.
        /// </summary>
        /// <returns>void</returns>
        public override void SaveConfiguration(string filePath)
        {
        }

        /// <summary>
        /// Set the communication settings to use during connection.
        /// </summary>
        /// <returns>void</returns>
        public override void SetCommsSettings(CommsSettings commsSettings)
        {
            LmgSerialCommsSettings commsSettingsType = commsSettings as LmgSerialCommsSettings;
            // Any other CommsSettings type is ignored, and the previous settings are kept.
            if (commsSettingsType != null)
            {
                this._serialCommsSettings = commsSettingsType;
            }
        }

        /// <summary>
        /// Gets the Lmg Comms setting's
        /// </summary>
        public LmgSerialCommsSettings GetCommsSettings()
        {
            // Builds a new LmgSerialCommsSettings from the stored values rather than returning the
            // stored instance.
            return new LmgSerialCommsSettings(this._serialCommsSettings.LMGAddress
                                                , this._serialCommsSettings.LMGChannel
                                                , _serialCommsSettings.DevicePortNumber
                                                , _serialCommsSettings.DeviceBaudRate
                                                , _serialCommsSettings.DeviceDataBits
                                                , _serialCommsSettings.DeviceParity
                                                , _serialCommsSettings.DeviceStopBits
                                                , _serialCommsSettings.UserDeviceName
                                                , _serialCommsSettings.IsDeviceEnable);
        }
        /// <summary>
        /// Starts the connection polling process
        /// </summary>
        public override void StartConnectionProcess()
        {
            // If comms settings are null, abort processing
            if (this._serialCommsSettings != null)
            {
                if (this._serialCommsSettings.IsDeviceEnable)
                {
                    // TryConnect only runs if a serial IO object is returned. If io is null,
                    // _connectionStatus stays Disconnected and the else branch below starts
                    // polling.
                    LmgSerialPortIO io = LmgSerialPortIO.RequestLmgSerialIO(this);
                    if (io != null)
                    {
                        _serialIO = io;
                        TryConnect();
                    }

                    // We are connected
                    if (this._connectionStatus == DeviceLevel1Enumerations.ConnectionStatus.Connected)
                    {
                        _lastError = new DeviceSDKErrorEventArgs(0, "No Error");
                        // Order matters. The version must be read before SetupPolledCommandsList
                        // picks a list from it, and the list must exist before StartUpdateTimer
                        // starts the thread that walks _polledCommands.
                        CheckLmgVersion();
                        SetupPolledCommandsList();
                        // Successfully connected, update tags
                        UpdateTagsAfterReConnection();
                        // Start the update loop
                        StartUpdateTimer();
                    }
                    else // failed to connect, start polling and enable timeout.
                    {
                        // reset last error as we are going to poll quitely.
                        _lastError = new DeviceSDKErrorEventArgs(0, "No Error");
                        // Reached when the test reply was missing or invalid, which leaves the
                        // status at Connecting. The next line resets it to Disconnected.
                        UpdateTagsAfterDisconnection();

                        // Indicates to Tag server unit is in state for error.
                        this._connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Disconnected;
                        // Hands retries to the base class's connection polling.
                        base.StartConnectionPolling();
                    }
                }
            }

            // We assume on failure to update config tags a config is invalid so this should be done when in both connection states.
            UpdateConfigurationTags();
        }

        /// <summary>
        /// Starts the disconnection process
        /// </summary>
        public override void StartDisconnectionProcess()
        {
            // flag disconnection state.
            this._connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Disconnecting;

            // The Disconnecting state is set at once on the caller's thread, and the rest runs on
            // a task. Stopping the timer first clears _pollingUpdateThread, so a loop woken by the
            // Set below ends its next check.
            Task.Run(() =>
            {
                StopUpdateTimer();
                base.StopConnectionPolling();

                // Indicates to tag server unit is in state for disconnection.
                this._connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Disconnected;
                // Releases any thread blocked in WaitOne in TryConnect, CheckLmgVersion or the
                // poll loop, which would otherwise wait for a reply that may never arrive.
                _replyWaitEvent?.Set();
                _serialIO?.UnregisterDevice(this);
                _serialIO = null;
                // Update Tags
                UpdateTagsAfterDisconnection();

            });
        }
        /// <summary>
        /// Tunnel the non-DALTATO commands to the device.
        /// </summary>
        /// <param name="password">Password for device</param>
        /// <param name="command">Command to send to device</param>
        public override string Tunnel(string password, string command)
        {
            // Tunnelling is not supported: every call records error 1 and throws.
            _lastError = new DeviceSDKErrorEventArgs(1, DeviceErrors.MessageAndDescription(1));
            throw new DeviceSDKException(this, _lastError);
        }
        /// <summary>
        /// Updates configuration tags
        /// </summary>
        protected override void UpdateConfigurationTags()
        {
            if (this.TagCreator != null && !string.IsNullOrWhiteSpace(this.TagIdPrefix))
            {
                // Update common status
                this.TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.IsConnected.ToString()), this._connectionStatus == DeviceLevel1Enumerations.ConnectionStatus.Connected);
                // IsConnected is true only in the Connected state, so Connecting and Disconnecting
                // both publish false.
                this.TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.IsDeviceEnabled.ToString()), this._serialCommsSettings.IsDeviceEnable);
            }
        }
        /// <summary>
        /// Update tags after the device has reconnected.
        /// </summary>
        protected override void UpdateTagsAfterReConnection()
        {
            // Call for standard Tag Updates
            UpdateConfigurationTags();
        }
        /// <summary>
        /// Update Tags after device disconnection.
        /// </summary>
        public override void UpdateTagsAfterDisconnection()
        {
            // Uses string literals instead of RegisterParam names and has no prefix check, unlike
            // UpdateConfigurationTags. It does need _serialCommsSettings to be set, for the last
            // line.
            this.TagCreator?.UpdateTag(new TagId(this.TagIdPrefix, "IsConnected"), false);
            // Update Connection Status Items.
            this.TagCreator?.UpdateTag(new TagId(this.TagIdPrefix, "ConnectionStatus"), "Disconnected");
            this.TagCreator?.UpdateTag(new TagId(this.TagIdPrefix, "IsErroneous"), false);
            this.TagCreator?.UpdateTag(new TagId(this.TagIdPrefix, "ErrorStatus"), "NoError");
            this.TagCreator?.UpdateTag(new TagId(this.TagIdPrefix, "IsDeviceEnabled"), _serialCommsSettings.IsDeviceEnable);
        }
        /// <summary>
        /// Starts the background update thread
        /// </summary>
        public void StartUpdateTimer()
        {
            // The flag is set even when no thread is started, either because TagCreator is null or
            // because a thread is already running.
            _runBgThread = true;
            if (this.TagCreator != null)
            {
                try
                {
                    if (this._pollingUpdateThread == null)
                    {
                        // A new thread is created only when none is recorded, so repeated calls
                        // while polling run no second loop.
                        _pollingUpdateThread = new Thread(new ThreadStart(UpdateBackgroundThread));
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
        /// Stops the background update thread
        /// </summary>
        public void StopUpdateTimer()
        {
			if (_pollingUpdateThread != null)
            {
                // Does not wait for the thread. Clearing the reference makes the loop's identity
                // check fail, so the old thread exits after its current sleep or reply wait, even
                // if StartUpdateTimer has since set _runBgThread to true and started a new thread.
                _runBgThread = false;
                _pollingUpdateThread = null;
            }
        }
        /// <summary>
        /// Looks for new devices
        /// </summary>
        protected override IEnumerable<CommsSettings> Discovery()
        {
            // Discovery finds nothing, so devices come only from configured settings.
            return new List<CommsSettings>();
        }

        #endregion
        #region PollList
        private void SetupPolledCommandsList()
        {
            // set up list based on version
            if (_lmgVer >= Version.Parse("2.1.0.0"))
            {
                _polledCommands = new LmgPolledCommand[]
                {
                    new LmgPolledCommand(GeneratePacketFromString("PCS", false), 200, HandlePcsMessage)
                };
            }
            else
            {
                // TMP every 260 ms and the range flags every 500 ms. The four alarm queries run
                // every 1000 ms, and the digit at index 5 of each packet tells the handler which
                // alarm it is.
                _polledCommands = new LmgPolledCommand[]
                {
                    new LmgPolledCommand( GeneratePacketFromString("TMP", false), 260, HandleTMPMessage),
                    new LmgPolledCommand(  GeneratePacketFromString("A1S", false), 1000, HandleAxSMessage),
                    new LmgPolledCommand(GeneratePacketFromString("A2S", false), 1000, HandleAxSMessage),
                    new LmgPolledCommand(GeneratePacketFromString("A1M", false), 1000, HandleAxMMessage),
                    new LmgPolledCommand( GeneratePacketFromString("A2M", false), 1000, HandleAxMMessage),
                    new LmgPolledCommand( GeneratePacketFromString("UDR", false), 500, HandleUdrMessage),
                    new LmgPolledCommand(GeneratePacketFromString("OVR", false), 500, HandleOvrMessage)
                };

            }
        }
        /// <summary>
        /// Frame layout is [2, address, 'R' or 'S', channel, ASCII command..., 3], so the length is
        /// the command length plus 5. For "A1S" the frame is 8 bytes, with 'A', '1', 'S' at indexes
        /// 4 to 6.
        /// </summary>
        private byte[] GeneratePacketFromString(String message, bool write)
        {
            byte[] asciiBytes = Encoding.ASCII.GetBytes(message);
            byte[] retVal = new byte[asciiBytes.Length + 5];
            retVal[0] = 2; // AID
            // Address and channel are cast to a byte. Replies are matched against the same two
            // values in ValidateReplyAddrChan.
            retVal[1] = (byte)_serialCommsSettings.LMGAddress;
            retVal[2] = (write ? (byte)'S' : (byte)'R');
            retVal[3] = (byte)_serialCommsSettings.LMGChannel;
            Buffer.BlockCopy(asciiBytes, 0, retVal, 4, asciiBytes.Length);
            retVal[retVal.Length - 1] = 3; // EID

            return retVal;
        }
        private byte[] GenerateSystemPacketFromString(String message, bool write)
        {
            byte[] asciiBytes = Encoding.ASCII.GetBytes(message);
            byte[] retVal = new byte[asciiBytes.Length + 5];
            retVal[0] = 2; // AID
            retVal[1] = (byte)_serialCommsSettings.LMGAddress;
            retVal[2] = (write ? (byte)'S' : (byte)'R');
            // Same frame as GeneratePacketFromString, but the channel byte is fixed at 35 instead
            // of the configured channel.
            retVal[3] = 35;
            Buffer.BlockCopy(asciiBytes, 0, retVal, 4, asciiBytes.Length);
            retVal[retVal.Length - 1] = 3; // EID


            return retVal;
        }
        #endregion
        #region Connection Functions
        private void TryConnect()
        {
            // Clears the error count and creates a fresh unsignalled event before sending. Any
            // event left from an earlier session is replaced.
            _errorCount = 0;
            _replyWaitEvent = new ManualResetEvent(false);
            _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Connecting;
            _serialIO.SendCommand(GeneratePacketFromString("TMP", false), ConnectionTestCallback);

            // Waits with no timeout of its own until ConnectionTestCallback sets the event, or
            // until StartDisconnectionProcess sets it.
            _replyWaitEvent.WaitOne();
        }
        private void CheckLmgVersion()
        {
            // The event is still signalled from the connection test, so it must be reset, or
            // WaitOne would return before the version reply arrives.
            _replyWaitEvent.Reset();
            _serialIO.SendCommand(GenerateSystemPacketFromString("VER", false), VerCheckCallback);

            _replyWaitEvent.WaitOne();
        }
        private void VerCheckCallback(byte[] tx, byte[] rx, bool timeout)
        {
            Version verNum;
            // The text from index 2 to the end must parse as a Version. On a timeout, a short
            // reply or a parse failure, _lmgVer keeps its previous value and the older command
            // list is used.
            if (!timeout && rx != null && rx.Length > 6 && Version.TryParse(Encoding.ASCII.GetString(rx, 2, rx.Length - 2), out verNum))
            {
                _lmgVer = verNum;
            }
            _replyWaitEvent?.Set();
        }
        private void ConnectionTestCallback(byte[] tx, byte[] rx, bool timeout)
        {
            if (!timeout)
            {
                // A valid test reply is longer than 6 bytes, starts with the configured address
                // and channel, and ends in a unit letter, C or F. Anything else leaves the status
                // at Connecting.
                if (rx != null && rx.Length > 6 && rx[0] == _serialCommsSettings.LMGAddress && rx[1] == (byte)_serialCommsSettings.LMGChannel)
                {
                    byte lastByte = rx[rx.Length - 1];
                    if (lastByte == 'C' || lastByte == 'F')
                    {
                        _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Connected;
                    }
                }
            }
            _replyWaitEvent.Set();
        }
        #endregion

        #region Polling logic
        /// <summary>
        /// Accepts a reply only if it has at least two bytes and they match the configured address
        /// and channel. Null or shorter replies fail.
        /// </summary>
        private bool ValidateReplyAddrChan(byte[] rx)
        {
            if (rx != null)
            {
                if (rx.Length >= 2)
                {
                    if (rx[0] == _serialCommsSettings.LMGAddress)
                    {
                        if (rx[1] == (byte)_serialCommsSettings.LMGChannel)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        private void HandleTMPMessage(byte[] tx, byte[] rx, bool timeout)
        {
            // Each poll handler sets the event first, so the waiting poll loop resumes whichever
            // return path below is taken.
            _replyWaitEvent.Set();
            if (ValidateReplyAddrChan(rx) && !timeout) // yay, successful callback
            {
                // A reply not ending in C or F is ignored without counting an error. A value that
                // fails Double.TryParse is also dropped without an error.
                byte lastByte = rx[rx.Length - 1];
                if (lastByte == 'C' || lastByte == 'F')
                {
                    if (rx.Length < 4)
                    {
                        _errorCount++;
                        return; // the actual value overlaps the range flags.
                    }
                    int len = rx.Length;
                    // Skips the address and channel bytes and the trailing unit letter. For
                    // example, a 7-byte reply of address, channel, '2', '5', '.', '0', 'C' yields
                    // "25.0", and the unit tag becomes "C".
                    string s = Encoding.ASCII.GetString(rx, 2, (len - 3));
                    double value = 0;
                    if (Double.TryParse(s, out value))
                    {
                        if (TagCreator != null && !string.IsNullOrWhiteSpace(TagIdPrefix))
                        {
                            TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.CorF.ToString()), ((char)lastByte).ToString());
                            // While the last UDR or OVR poll reported a range flag, both
                            // temperature tags are written with DateTime.Now and false as the
                            // third TimedDouble argument. Otherwise the one-argument TimedDouble
                            // constructor is used.
                            if (_isOverrange || _isUnderrange)
                            {
                                TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.Temperature.ToString()), new TimedDouble(value, DateTime.Now, false));
                                TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.TemperatureFast.ToString()), new TimedDouble(value, DateTime.Now, false));
                            }
                            else
                            {
                                TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.Temperature.ToString()), new TimedDouble(value));
                                TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.TemperatureFast.ToString()), new TimedDouble(value));
                            }
                        }
                    }
                }
            }
            else
            {
                _errorCount++;
            }
        }
        private void HandleAxSMessage(byte[] tx, byte[] rx, bool timeout)
        {
            _replyWaitEvent.Set();
            if (ValidateReplyAddrChan(rx) && !timeout) // yay, successful callback
            {
                if (tx.Length < 7 || rx.Length < 6)
                {
                    _errorCount++;
                    return;
                }
                // The alarm number comes from the sent packet, not the reply: for "A2S", tx[5] is
                // '2', so axC is 2. Values outside 1 and 2 count as errors.
                int axC = tx[5] - (int)'0';
                if (axC < 1 || axC > 2)
                {
                    _errorCount++;
                    return;
                }
                // Reply bytes 3 and 4 must both be '0'. Byte 5 then holds the state, where '1'
                // means true and any other byte means false.
                if (rx[4] != '0' || rx[3] != '0')
                {
                    _errorCount++;
                    return;
                }
                bool setValue = (rx[5] == '1');
                if (TagCreator != null && !string.IsNullOrWhiteSpace(TagIdPrefix))
                {
                    TagCreator.UpdateTag(new TagId(this.TagIdPrefix, ((axC == 1) ? RegisterParam.Alarm1 : RegisterParam.Alarm2).ToString()), setValue);
                }
            }
            else
            {
                _errorCount++;
            }
        }
        private void HandleUdrMessage(byte[] tx, byte[] rx, bool timeout)
        {
            _replyWaitEvent.Set();
            if (ValidateReplyAddrChan(rx) && !timeout) // yay, successful callback
            {
                if (rx.Length < 6)
                {
                    _errorCount++;
                    return;
                }
                if (rx[4] != '0' || rx[3] != '0')
                {
                    _errorCount++;
                    return;
                }
                // Stored as well as published, because HandleTMPMessage uses it to decide how to
                // stamp the next temperature.
                _isUnderrange = (rx[5] == '1');
                if (TagCreator != null && !string.IsNullOrWhiteSpace(TagIdPrefix))
                {
                    TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.Underrange.ToString()), _isUnderrange);
                }
            }
            else
            {
                _errorCount++;
            }
        }
        private void HandleAxMMessage(byte[] tx, byte[] rx, bool timeout)
        {
            _replyWaitEvent.Set();
            if (ValidateReplyAddrChan(rx) && !timeout) // yay, successful callback
            {
                if (tx.Length < 7 || rx.Length < 6)
                {
                    _errorCount++;
                    return;
                }
                int axC = tx[5] - (int)'0';
                if (axC < 1 || axC > 2)
                {
                    _errorCount++;
                    return;
                }
                if (rx[4] != '0' || rx[3] != '0')
                {
                    _errorCount++;
                    return;
                }
                // Same layout as HandleAxSMessage. Here the flag goes to the IsAlarmNHigh tags
                // instead of the AlarmN tags.
                bool setValue = (rx[5] == '1');
                if (TagCreator != null && !string.IsNullOrWhiteSpace(TagIdPrefix))
                {
                    TagCreator.UpdateTag(new TagId(this.TagIdPrefix, ((axC == 1) ? RegisterParam.IsAlarm1High : RegisterParam.IsAlarm2High).ToString()), setValue);
                }
            }
            else
            {
                _errorCount++;
            }
        }
        private void HandleOvrMessage(byte[] tx, byte[] rx, bool timeout)
        {
            _replyWaitEvent.Set();
            if (ValidateReplyAddrChan(rx) && !timeout) // yay, successful callback
            {
                if (rx.Length < 6)
                {
                    _errorCount++;
                    return;
                }
                if (rx[4] != '0' || rx[3] != '0')
                {
                    _errorCount++;
                    return;
                }
                // Stored for HandleTMPMessage in the same way as _isUnderrange.
                _isOverrange = (rx[5] == '1');
                if (TagCreator != null && !string.IsNullOrWhiteSpace(TagIdPrefix))
                {
                    TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.Overrange.ToString()), _isOverrange);
                }
            }
            else
            {
                _errorCount++;
            }
        }
        /// <summary>
        /// Decodes the combined status reply used on newer firmware. The reply must be exactly 7
        /// bytes: address, channel, four data characters and a check character.
        /// </summary>
        private void HandlePcsMessage(byte[] tx, byte[] rx, bool timeout)
        {
            _replyWaitEvent.Set();
            if (ValidateReplyAddrChan(rx) && !timeout) // yay, successful callback
            {
                if (rx.Length != 7)
                {
                    _errorCount++;
                    return;
                }
                // The check runs over bytes 1 to 5, channel included. Starting from 0xAA, each
                // byte XORs in its high nibble shifted down 4 and its low nibble shifted up 2.
                int checksum = 0xAA;
                for (int i = 0; i < 5; i++)
                {
                    //Top 4 bits to Bit 4:1, UUXX followed by the lower 4 bits
                    checksum ^= ((int)rx[i + 1]) >> 4;
                    checksum ^= ((int)rx[i + 1] & 0x0F) << 2;
                    // Each byte is converted in place to its value minus '0' after it has been
                    // added to the check. So rx is changed for any later reader, and bytes 2 to 5
                    // hold 6-bit values from here on.
                    rx[i + 1] -= (byte)'0';
                }
                // The expected check byte is the low 6 bits of the check value plus '0'. A
                // mismatch counts as an error and publishes nothing.
                if (rx[6] != (byte)((checksum & 0x3F) + (int)'0'))
                {
                    _errorCount++;
                    return;
                }
                byte[] outBytes = new byte[3];
                // Packs the four 6-bit values in bytes 2 to 5 into 24 bits across three bytes. For
                // example, values 0x20, 0x01, 0x24 and 0x00 give 0x80, 0x19 and 0x00: the C unit,
                // a temperature of 25 and no flags.
                outBytes[0] = (byte)((rx[2] << 2) + ((rx[3] & 0x30) >> 4));
                outBytes[1] = (byte)((rx[3] << 4) + ((rx[4] & 0x3C) >> 2));
                outBytes[2] = (byte)((rx[4] << 6) + ((rx[5] &0x3F) >> 0));
                bool isCelsius = (outBytes[0] & 0x80) != 0;
                // The temperature is 12 bits: the low nibble of byte 0 sits above all of byte 1,
                // giving 0 to 4095, and bit 0x40 of byte 0 makes it negative.
                int temperature = (outBytes[0] & 0x0F) << 8;
                temperature |= outBytes[1];
                temperature = ((outBytes[0] & 0x40) != 0) ? -temperature : temperature;
                bool isUnderRange = (outBytes[2] & 0x01) != 0;
                bool isOverRange = (outBytes[2] & 0x02) != 0;
                bool isFaulted = (outBytes[2] & 0x04) != 0;
                bool axM1 = (outBytes[2] & 0x08) != 0;
                bool axM2 = (outBytes[2] & 0x10) != 0;
                bool deweyPeakMode = (outBytes[2] & 0x20) != 0;
                bool critSetHigh = (outBytes[2] & 0x40) != 0;
                bool primSetHigh = (outBytes[2] & 0x80) != 0;
                if (TagCreator != null && !string.IsNullOrWhiteSpace(this.TagIdPrefix))
                {
                    // The third TimedDouble argument is true only when neither range bit is set.
                    // Unlike the TMP path, every status tag is updated from this one reply.
                    TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.Temperature.ToString()), new TimedDouble(temperature,DateTime.Now, !(isUnderRange || isOverRange)));
                    TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.TemperatureFast.ToString()), new TimedDouble(temperature, DateTime.Now, !(isUnderRange || isOverRange)));
                    TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.Underrange.ToString()), isUnderRange);
                    TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.Overrange.ToString()), isOverRange);
                    TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.Alarm1.ToString()), axM1);
                    TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.Alarm2.ToString()), axM2);
                    TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.IsAlarm1High.ToString()), critSetHigh);
                    TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.IsAlarm2High.ToString()), primSetHigh);
                    TagCreator.UpdateTag(new TagId(this.TagIdPrefix, RegisterParam.CorF.ToString()), isCelsius ? "C" : "F");
                }

            }
            else
            {
                _errorCount++;
            }
        }

        /// <summary>
        /// Tracks the poll timing for one command. ElapseTime counts down, a due command is marked
        /// ready, and the loop consumes that ready mark once and then sends the command.
        /// </summary>
        private class LmgPolledCommand
        {
            private int _timerCounter;
            private int _timerResetValue;
            private bool _pollReady;
            private byte[] _cmd;
            private LmgSerialPortIO.LMGReplyCallback _callback;
            private Lmg _device;

            /// <summary>
            /// Reading the flag clears it, so each due period produces exactly one send.
            /// </summary>
            internal bool isPollReady
            {
                get
                {
                    bool retVal = _pollReady;
                    _pollReady = false;
                    return retVal;
                }
            }
            internal int PollReadyIn { get { return _timerCounter; } }
            /// <summary>
            /// The reset value is added rather than assigned, so any overshoot carries into the
            /// next period. For example, with a 200 ms interval and 250 ms elapsed, the counter
            /// goes to -50, then back up to 150.
            /// </summary>
            internal void ElapseTime(int msInterval)
            {
                _timerCounter -= msInterval;
                if(_timerCounter <= 0)
                {
                    _pollReady = true;
                    _timerCounter += _timerResetValue;
                }
            }
            internal void Reset()
            {
                _timerCounter = _timerResetValue;
            }
            internal bool Poll(LmgSerialPortIO io)
            {
               return io.SendCommand(_cmd, _callback);
            }
            /// <summary>
            /// Starts ready, so every command is sent on the first pass of the loop, before any
            /// time has elapsed.
            /// </summary>
            internal LmgPolledCommand(byte[] command, int minInterval, LmgSerialPortIO.LMGReplyCallback callback)
            {
                _timerCounter = minInterval;
                _pollReady = true;
                _timerResetValue = minInterval;
                _cmd = command;
                _callback = callback;
            }
        }

        #endregion
        #region Fields
        private bool _runBgThread = true;
        #endregion

        private void UpdateBackgroundThread()
        {
            try
            {
                int prevErrorCount = 0;
                Stopwatch sessionTimer = new Stopwatch();
                Stopwatch intervalTimer = new Stopwatch();
                intervalTimer.Start();
                // The loop exits when _runBgThread is cleared, or when _pollingUpdateThread no
                // longer refers to this thread.
                while (_runBgThread && _pollingUpdateThread == Thread.CurrentThread)
                {
                    UpdateConfigurationTags();
                    int returningIn = 1000;
                    // This is the time since the last Restart, which includes the previous sleep
                    // and any reply waits, so every command's counter runs down by the real time
                    // that has passed.
                    int msIncrement = (int)intervalTimer.ElapsedMilliseconds;
                    if (_connectionStatus == DeviceLevel1Enumerations.ConnectionStatus.Connected)
                    {
                        for (int i = 0; i < _polledCommands.Length; i++)
                        {
                            _polledCommands[i].ElapseTime(msIncrement);
                            if (_polledCommands[i].isPollReady)
                            {
                                // Only one command is in flight at a time: the event is reset, the
                                // packet is sent, and the loop blocks until the handler or a
                                // disconnect sets the event.
                                _replyWaitEvent.Reset();
                                _polledCommands[i].Poll(_serialIO);
                                _replyWaitEvent.WaitOne();
                                // Checked after each poll. On reaching the limit, the rest of this
                                // pass is skipped and the loop drops into the disconnected branch
                                // on its next pass.
                                if (_errorCount >= ErrorCountFailLevel)
                                {
                                    _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Disconnected;
                                    // start a connection process loop.
                                    base.StartConnectionPolling();
                                    break; // stop polling
                                }
                            }
                            // The counter is read before any Reset. With a 200 ms interval and 450
                            // ms elapsed, the counter is still -50 after ElapseTime, so
                            // returningIn becomes -50 and is raised to 1 below, and the command's
                            // counter is reset to 200.
                            int currReturn = _polledCommands[i].PollReadyIn;
                            if (_polledCommands[i].PollReadyIn < returningIn)
                            {
                                returningIn = _polledCommands[i].PollReadyIn;
                            }
                            if (currReturn < 0)
                            {
                                _polledCommands[i].Reset();
                            }
                        }

                        intervalTimer.Restart();
                        // The sleep lasts until the soonest command is due, but never more than
                        // 1000 ms and never less than 1 ms.
                        if (returningIn < 1)
                        {
                            returningIn = 1; // set a min of 1ms
                        }
                        Thread.Sleep(returningIn);
                        // Start has no effect on a running Stopwatch, so the window is timed from
                        // the first error since it was last cleared, not from the latest one.
                        if (_errorCount != prevErrorCount)
                        {
                            sessionTimer.Start();
                            prevErrorCount = _errorCount;
                        }
                        // Once the window passes, all counted errors are forgotten and the
                        // stopwatch is stopped and cleared for the next error.
                        if (sessionTimer.ElapsedMilliseconds > ErrorCountFailTime)
                        {
                            _errorCount = 0;
                            prevErrorCount = 0;
                            sessionTimer.Stop();
                            sessionTimer.Reset();
                        }
                    }
                    else // in connection polling state, lets sleep a bit longer.
                    {
                        // Not connected: base connection polling is started again on each pass,
                        // once every 1000 ms, until the status changes or the loop is stopped.
                        base.StartConnectionPolling();
                        Thread.Sleep(returningIn);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // thread has been shutting down so we quietly fade away.
            }
            catch (Exception ex)
            {
                // Any other exception is logged and ends the thread. _pollingUpdateThread is not
                // cleared here, so StartUpdateTimer will not start a new thread until
                // StopUpdateTimer runs.
                ErrorLogService.Error(this.GetType(), "LMG background thread threw an exception", ex, "UpdateBackgroundThread");
            }
        }
    }
}
