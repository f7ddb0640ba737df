/*
 * Exchanges I/O data with a Beckhoff module over TCP port 22200. The required call order is
 * Connect, then LogIn, then repeated InputOutput. LogIn sends the log-in packet twice,
 * reconnecting in between, to learn the firmware version and the channel configuration and then
 * obtain the PLC id. It turns these into module descriptions and remembers the partner id and slot
 * for later exchanges. Every request goes through SendPacket, which writes the packet and reads
 * back one complete response into a shared buffer. Failures are reported by a false or null return
 * plus LastError, and a failed exchange sets a flag that CheckConnection reports until the next
 * successful Connect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DalneTec.Devices.IOModules.Beckhoff.Packets;
using DalneTec.Devices.IOModules.Beckhoff.Utilities;
using DalneTec.Devices.IOModules.Information;
using DalneTec.Devices.IOModules.Resources;

namespace DalneTec.Devices.IOModules.Beckhoff;

public class BeckhoffEthernetCommunications : IBeckhoffCommunications, IDisposable
{
    public IPAddress IpAddress { get; set; } = IPAddress.Parse("192.168.1.201");

    /// <summary>
    /// TcpClient.Connected reflects the socket state as of its last operation, not a live check of
    /// the peer.
    /// </summary>
    public bool IsConnected => _client?.Connected ?? false;

    public bool IsLoggedIn { get; private set; }

    public Version FirmwareVersion { get; private set; }

    public string LastError { get; private set; }

    public short[] AOCurrent => _analogueOutputs.Clone() as short[];

    public short[] DOCurrent => _digitalOutputs.Clone() as short[];

    private bool _alreadyDisposed;

    /// <summary>
    /// Set by a failed or error-answered InputOutput and cleared only by a successful Connect.
    /// </summary>
    private bool _commsFailed;

    /// <summary>
    /// A single 64 KiB buffer is reused for every response; SendPacket copies each message out so
    /// the returned array is not overwritten by the next call.
    /// </summary>
    private readonly byte[] _receiveBuffer = new byte[65536];

    private readonly short[] _analogueOutputs = new short[16];

    private readonly short[] _digitalOutputs = new short[16];

    private readonly object _syncObj = new object();

    private TcpClient _client;

    private const int Port = 22200;

    /// <summary>
    /// A response whose header carries this message type holds an ErrorResponse instead of the
    /// expected reply.
    /// </summary>
    private const int ErrorMessageType = 11000;

    /// <summary>
    /// The size field in this message's header is not used; SendPacket reads a fixed 144 bytes for
    /// it instead.
    /// </summary>
    private const int DeviceConfigurationMessageType = 11013;

    private int _partnerId;

    /// <summary>
    /// Holds the PLC id from the log-in response plus one; InputOutput subtracts the one again when
    /// addressing the module.
    /// </summary>
    private int _slotNumber;

    public bool Connect()
    {
        try
        {
            LastError = null;
            // The lock only serialises concurrent Connect calls; no other member takes it.
            lock (_syncObj)
            {
                if (IsConnected)
                {
                    LastError = StringResources.There_is_already_connection;
                    return false;
                }

                // The 3000 ms receive timeout makes a blocking read in SendPacket throw when the
                // module stops answering, instead of hanging.
                _client = new TcpClient(AddressFamily.InterNetwork)
                {
                    Client =
                {
                    SendTimeout = 1000,
                    ReceiveTimeout = 3000,
                }
                };
                // Waiting on the async handle bounds the connection attempt to 3 seconds.
                var async = _client.BeginConnect(IpAddress, Port, null, null);

                bool success = async.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(3));
                if (!success)
                {
                    _client.Close();
                    LastError = StringResources.Unable_to_connect_to_module;
                    return false;
                }

                try
                {
                    // EndConnect rethrows a failed attempt, such as a refused connection, as a
                    // SocketException.
                    _client.EndConnect(async);
                }
                catch (SocketException ex)
                {
                    _client.Close();
                    LastError = "SocketException: " + ex.Message;
                    return false;
                }

                _commsFailed = false;
                return true;
            }
        }
        catch (Exception e)
        {
            LastError = e.Message;
            return false;
        }
    }

    public bool Disconnect()
    {
        try
        {
            LastError = null;
            // Disconnecting an already closed link is reported as a failure with a message, not
            // treated as a no-op.
            if (!IsConnected)
            {
                LastError = StringResources.The_module_is_already_disconnected;
                return false;
            }

            // Cleared before the socket closes, so CheckConnection and InputOutput stop treating
            // the session as active.
            IsLoggedIn = false;

            _client?.Close();
            _client?.Dispose();
            _client = null;

            return true;
        }
        catch (Exception e)
        {
            LastError = e.Message;
            return false;
        }
    }

    public bool CheckConnection()
    {
        // No traffic is sent: the result is true only when a client exists, its socket is
        // connected, a log-in succeeded and no exchange has failed since the last Connect.
        try
        {
            if (_client == null)
            {
                return false;
            }

            if (_client.Client.Connected == false)
            {
                return false;
            }

            if (IsLoggedIn == false)
            {
                return false;
            }

            return !_commsFailed;
        }
        catch (Exception e)
        {
            LastError = e.Message;
            return false;
        }
    }

    public List<BeckhoffModuleDetails> LogIn(int partnerId, int deviceId)
    {
        try
        {
            LastError = null;

            // Saved before anything is sent, because InputOutput puts it in every later packet
            // header.
            _partnerId = partnerId;

            var packet = new LogInPacket
            {
                Header = { PartnerId = (short)partnerId },
                DeviceId = deviceId,
                LogInType = 1
            };
            // The helper's address is only a fallback; the socket's own local address is preferred
            // because it is the interface the module actually sees.
            IPAddress address = NetworkHelper.GetLocalIpAddress();
            if (_client.Client.LocalEndPoint is IPEndPoint endpoint)
            {
                address = endpoint.Address;
            }

            byte[] addressBytes = address.GetAddressBytes();
            packet.IpAddress = ((uint)addressBytes[0] << 24) + ((uint)addressBytes[1] << 16) + ((uint)addressBytes[2] << 8) + addressBytes[3];

            byte[] buffer = packet.ToBytes();
            byte[] data = SendPacket(buffer);

            // Initially a log-in as per normal is needed to determine the firmware version
            if (Header.FromBytes(data).MessageType == ErrorMessageType)
            {
                var error = ErrorResponse.FromBytes(data);
                LastError = error.ToString();
                return null;
            }

            // The first reply supplies the channel tables used by GetModules as well as the
            // firmware version.
            var config = ConfigurationResponse.FromBytes(data);
            FirmwareVersion = ConfigurationResponse.ToVersion(config.FirmwareVersion);

            // For some firmware versions, there is a bug which can be resolved by disconnecting and
            // reconnecting after obtaining the firmware version
            Disconnect();
            Connect();

            // The second log-in uses type 0, and its reply is read as a LogInResponse carrying the
            // PLC id.
            packet.LogInType = 0;
            buffer = packet.ToBytes();
            data = SendPacket(buffer);

            if (Header.FromBytes(data).MessageType == ErrorMessageType)
            {
                var error = ErrorResponse.FromBytes(data);
                LastError = error.ToString();
                return null;
            }

            // Disconnect above cleared this flag, so it is set only once the second log-in
            // succeeds.
            IsLoggedIn = true;

            var response = LogInResponse.FromBytes(data);

            return GetModules(config, response);
        }
        catch (Exception e)
        {
            LastError = e.Message;
            return null;
        }
    }

    public bool InputOutput(short[] analogueOutputs, short[] digitalOutputs, out short[] analogueInputs, out short[] digitalInputs)
    {
        LastError = null;
        analogueInputs = null;
        digitalInputs = null;

        try
        {
            // Without a log-in this returns true with both input arrays null, so callers must
            // allow for null inputs on success.
            if (!IsLoggedIn)
            {
                return true;
            }

            var packet = new InputOutputPacket
            {
                Header = { PartnerId = (short)_partnerId },
                PlcId = _slotNumber - 1,
                AnalogueOutputs = analogueOutputs,
                DigitalOutputs = digitalOutputs
            };

            byte[] buffer = packet.ToBytes();
            byte[] data = SendPacket(buffer);

            if (Header.FromBytes(data).MessageType == ErrorMessageType)
            {
                var error = ErrorResponse.FromBytes(data);
                LastError = error.ToString();
                // An error reply marks the link failed, so CheckConnection returns false until the
                // next Connect.
                _commsFailed = true;
                return false;
            }

            // Save for checking current output during validation
            Array.Copy(analogueOutputs, 0, _analogueOutputs, 0, analogueOutputs.Length);
            // Outputs are recorded only after a non-error reply; more than 16 values makes
            // Array.Copy throw, which the catch turns into a comms failure.
            Array.Copy(digitalOutputs, 0, _digitalOutputs, 0, digitalOutputs.Length);

            var response = InputOutputResponse.FromBytes(data);
            analogueInputs = response.AnalogueInputs;
            digitalInputs = response.DigitalInputs;

            return true;
        }
        catch (Exception e)
        {
            _commsFailed = true;
            LastError = e.Message;
            return false;
        }
    }

    /// <summary>
    /// Returns null when not connected. Otherwise it writes the whole packet, reads the fixed-size
    /// header and then keeps reading until the size the header announces has arrived.
    /// </summary>
    private byte[] SendPacket(byte[] packet)
    {
        if (!IsConnected)
        {
            return null;
        }

        NetworkStream networkStream = _client.GetStream();

        networkStream.Write(packet, 0, packet.Length);

        int numBytesRead = 0;
        numBytesRead += networkStream.Read(_receiveBuffer, 0, (int)Header.Size);

        var header = Header.FromBytes(_receiveBuffer);
        if (header.MessageType == DeviceConfigurationMessageType)
        {
            // This message type is always read as 144 bytes, whatever size its header states.
            header.MessageSize = 144;
        }

        int remaining = (int)header.MessageSize - (int)Header.Size;

        while (remaining > 0)
        {
            // A Read may return fewer bytes than requested, hence the loop; a return of 0 means
            // the peer closed the stream and ends reading early.
            int bytesRead = networkStream.Read(_receiveBuffer, numBytesRead, remaining);
            if (bytesRead == 0)
            {
                break;
            }

            numBytesRead += bytesRead;
            remaining -= bytesRead;
        }

        // The copy is MessageSize bytes long even if reading stopped early.
        var inputBytes = new byte[header.MessageSize];

        Array.Copy(_receiveBuffer, inputBytes, inputBytes.Length);

        return inputBytes;
    }

    /// <summary>
    /// Describes the modules for each channel kind in a fixed order: analogue in with 2 pins per
    /// module, then analogue out, digital in and digital out with 4 pins each.
    /// </summary>
    private List<BeckhoffModuleDetails> GetModules(ConfigurationResponse configuration, LogInResponse login)
    {
        var modules = new List<BeckhoffModuleDetails>();

        // Also stores the slot number that InputOutput needs, so this must run before the first
        // exchange.
        _slotNumber = login.PlcId + 1;

        modules.AddRange(GetModules(_slotNumber, configuration.AIChannels, 2, ModuleType.EL3112));
        modules.AddRange(GetModules(_slotNumber, configuration.AOChannels, 4, ModuleType.EL4014));
        modules.AddRange(GetModules(_slotNumber, configuration.DIChannels, 4, ModuleType.EL1004));
        modules.AddRange(GetModules(_slotNumber, configuration.DOChannels, 4, ModuleType.EL2624));

        return modules;
    }

    /// <summary>
    /// Pins with status 8 count as present: they are true when assigned to this slot and false when
    /// assigned elsewhere, and other statuses give null. Modules start at present pins whose index
    /// is a multiple of pinsPerModule. Available pins are numbered consecutively across modules,
    /// and unavailable ones get -1. Example with 4 pins per module, all status 8 and availabilities
    /// 1,1,2,1,1,1,1,1 for slot 1: there are two modules, starting at 0 and 4, with indices
    /// 0,1,-1,2 and 3,4,5,6.
    /// </summary>
    private List<BeckhoffModuleDetails> GetModules(int slotNumber, ConfigurationResponse.ChannelEntry[] channels, int pinsPerModule, ModuleType moduleType)
    {
        List<bool?> isPinAvailable = new();

        foreach (var channel in channels)
        {
            if (channel.Status != 8) // Available (for use in a configuration)
            {
                isPinAvailable.Add(null);
            }
            else
            {
                isPinAvailable.Add(channel.Availability == slotNumber);
            }
        }

        // Integer division, so a trailing group smaller than pinsPerModule adds no module.
        int numModules = isPinAvailable.Count(a => a.HasValue) / pinsPerModule;

        // Find the module start pins
        List<BeckhoffModuleDetails> details = new(numModules);
        List<int> startPins = new(numModules);

        for (var i = 0; i < isPinAvailable.Count; ++i)
        {
            if (isPinAvailable[i].HasValue && (i % pinsPerModule) == 0)
            {
                startPins.Add(i);
            }
        }

        // Starts at -1 so the first available pin gets index 0; numbering restarts on each call,
        // i.e. per channel kind.
        int numAvailablePins = -1;
        for (int i = 0; i < numModules; ++i)
        {
            int pin = startPins[i];
            bool[] isAvailable = new bool[pinsPerModule];
            int[] pinIndices = new int[pinsPerModule];

            for (int j = pin; j < pin + pinsPerModule; ++j)
            {
                isAvailable[j - pin] = isPinAvailable[j].GetValueOrDefault();

                if (isAvailable[j - pin])
                {
                    ++numAvailablePins;
                    pinIndices[j - pin] = numAvailablePins;
                }
                else
                {
                    pinIndices[j - pin] = -1;
                }
            }

            details.Add(new BeckhoffModuleDetails
            {
                Type = moduleType,
                Name = moduleType.ToString(),
                StartPinIndex = pin,
                IsPinAvailable = isAvailable,
                PinIndices = pinIndices,
                IpAddress = IpAddress,
                IsEmulated = false
            });
        }

        return details;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The flag makes repeated Dispose calls harmless; only the TCP client is released.
    /// </summary>
    private void Dispose(bool isDisposing)
    {
        if (_alreadyDisposed)
        {
            return;
        }

        if (isDisposing)
        {
            _client?.Dispose();
        }

        _alreadyDisposed = true;
    }
}
