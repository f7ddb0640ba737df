// Stands in for Moxa's MXIO .NET library (class MXIO_CS), which is not served. It carries the
// ioLogik E1200 calls the Moxa module code makes over Modbus/TCP: digital inputs are discrete
// inputs and digital outputs coils from address 0; analogue channel i is a 32-bit float in input
// registers (inputs) or holding registers (outputs) 2i and 2i+1, high word first; the analogue
// input and output range codes are holding registers 1000+i and 1100+i; the firmware revision is
// input registers 5000-5001 and the module type input register 5002. The password is not sent.
using System.Net.Sockets;
using System.Text;

public static class MXIO_CS
{
    private const int Ok = 0;
    private const int TimeOut = 2001;
    private const int ConnectFailed = 2002;
    private const int NoConnection = 2003;
    private const int ModbusException = 2004;

    private static readonly Dictionary<int, TcpClient> _connections = new();
    private static int _lastHandle;
    private static int _transaction;

    public static int MXEIO_E1K_Connect(byte[] ipAddress, ushort port, uint timeout, out int handle, byte[] password)
    {
        handle = 0;
        var client = new TcpClient { ReceiveTimeout = (int)timeout, SendTimeout = (int)timeout };
        try
        {
            if (!client.ConnectAsync(Encoding.UTF8.GetString(ipAddress), port).Wait((int)timeout))
            {
                client.Dispose();
                return TimeOut;
            }
        }
        catch (Exception)
        {
            client.Dispose();
            return ConnectFailed;
        }

        lock (_connections)
        {
            handle = ++_lastHandle;
            _connections.Add(handle, client);
        }
        return Ok;
    }

    public static int MXEIO_CheckConnection(int handle, uint timeout, byte[] state)
    {
        var client = Find(handle);
        if (client == null)
        {
            return NoConnection;
        }
        state[0] = (byte)(client.Connected ? 0 : 1);
        return Ok;
    }

    public static int MXEIO_Disconnect(int handle)
    {
        lock (_connections)
        {
            if (!_connections.Remove(handle, out var client))
            {
                return NoConnection;
            }
            client.Dispose();
        }
        return Ok;
    }

    public static int E1K_DI_Reads(int handle, byte start, byte count, uint[] value) => ReadBits(handle, 2, start, count, value);

    public static int E1K_DO_Reads(int handle, byte start, byte count, uint[] value) => ReadBits(handle, 1, start, count, value);

    public static int E1K_DO_Writes(int handle, byte start, byte count, uint value)
    {
        var bytes = BitConverter.GetBytes(value)[..((count + 7) / 8)];
        return Request(handle, 15, [0, start, 0, count, (byte)bytes.Length, .. bytes], out _);
    }

    public static int E1K_AI_Reads(int handle, byte start, byte count, double[] values)
    {
        var registers = new ushort[count * 2];
        var error = ReadRegisters(handle, 4, start * 2, registers.Length, registers);
        for (var i = 0; error == Ok && i < count; ++i)
        {
            values[i] = BitConverter.Int32BitsToSingle(registers[2 * i] << 16 | registers[2 * i + 1]);
        }
        return error;
    }

    public static int E1K_AO_Writes(int handle, byte start, byte count, double[] values)
    {
        var registers = new ushort[count * 2];
        for (var i = 0; i < count; ++i)
        {
            var bits = BitConverter.SingleToInt32Bits((float)values[i]);
            registers[2 * i] = (ushort)(bits >> 16);
            registers[2 * i + 1] = (ushort)bits;
        }
        return WriteRegisters(handle, start * 2, registers);
    }

    public static int E1K_AI_GetRanges(int handle, byte start, byte count, ushort[] ranges) => ReadRegisters(handle, 3, 1000 + start, count, ranges);

    public static int E1K_AO_GetRanges(int handle, byte start, byte count, ushort[] ranges) => ReadRegisters(handle, 3, 1100 + start, count, ranges);

    public static int E1K_AO_SetRanges(int handle, byte start, byte count, ushort[] ranges) => WriteRegisters(handle, 1100 + start, ranges[..count]);

    public static int MXIO_ReadFirmwareRevision(int handle, byte[] version)
    {
        var registers = new ushort[2];
        var error = ReadRegisters(handle, 4, 5000, 2, registers);
        version[0] = (byte)(registers[0] >> 8);
        version[1] = (byte)registers[0];
        version[2] = (byte)(registers[1] >> 8);
        version[3] = (byte)registers[1];
        return error;
    }

    public static int MXIO_GetModuleType(int handle, byte slot, ushort[] moduleType) => ReadRegisters(handle, 4, 5002, 1, moduleType);

    private static TcpClient Find(int handle)
    {
        lock (_connections)
        {
            return _connections.GetValueOrDefault(handle);
        }
    }

    private static int ReadBits(int handle, byte function, byte start, byte count, uint[] value)
    {
        var error = Request(handle, function, [0, start, 0, count], out var reply);
        if (error == Ok)
        {
            var bytes = new byte[4];
            Array.Copy(reply, 1, bytes, 0, Math.Min((int)reply[0], 4));
            value[0] = BitConverter.ToUInt32(bytes);
        }
        return error;
    }

    private static int ReadRegisters(int handle, byte function, int start, int count, ushort[] into)
    {
        var error = Request(handle, function, [(byte)(start >> 8), (byte)start, 0, (byte)count], out var reply);
        for (var i = 0; error == Ok && i < count; ++i)
        {
            into[i] = (ushort)(reply[1 + 2 * i] << 8 | reply[2 + 2 * i]);
        }
        return error;
    }

    private static int WriteRegisters(int handle, int start, ushort[] registers)
    {
        var data = new List<byte> { (byte)(start >> 8), (byte)start, 0, (byte)registers.Length, (byte)(registers.Length * 2) };
        foreach (var register in registers)
        {
            data.Add((byte)(register >> 8));
            data.Add((byte)register);
        }
        return Request(handle, 16, data.ToArray(), out _);
    }

    private static int Request(int handle, byte function, byte[] data, out byte[] reply)
    {
        reply = null;
        var client = Find(handle);
        if (client == null || !client.Connected)
        {
            return NoConnection;
        }

        try
        {
            var transaction = Interlocked.Increment(ref _transaction);
            var stream = client.GetStream();
            stream.Write([(byte)(transaction >> 8), (byte)transaction, 0, 0, 0, (byte)(data.Length + 2), 1, function, .. data]);
            var header = new byte[7];
            stream.ReadExactly(header);
            var body = new byte[(header[4] << 8 | header[5]) - 1];
            stream.ReadExactly(body);
            if (body[0] != function)
            {
                return ModbusException;
            }
            reply = body[1..];
            return Ok;
        }
        catch (IOException)
        {
            return TimeOut;
        }
    }
}
