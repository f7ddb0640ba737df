/*
 * Runs the Modbus client against the library's own server and against socket peers scripted byte
 * by byte on the loopback interface. Reflection points the private endpoint and port fields of
 * both ends at a free port. The same means reaches private members of the internal TCP connection
 * so its connect callback can be driven directly. The scripted peers fix exactly what the client
 * receives, such as split, late or refused replies, and the outcome is read back as the client's
 * status and exception codes. Every server or listener started is stopped in a finally block.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

namespace DalneTec.Modbus.Tests;

public class ModbusTests
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    // Server and client are fixed to port 502; both are pointed at a free port on 127.0.0.1 instead.
    private static ModbusServer StartServer(out int port)
    {
        // Binding to port 0 lets the system pick a free port, and the probe is stopped at once so
        // the server can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // Registers 10 and 11 start at 7 and -3, and 12 at its default. Address 13 is absent,
        // which the refusal tests rely on.
        var server = new ModbusServer(new Dictionary<ushort, RegisterEntry> { [10] = new(10, 7), [11] = new(11, -3), [12] = new(12) });
        typeof(ModbusServer).GetField("_endPoint", Private)!.SetValue(server, new IPEndPoint(IPAddress.Loopback, port));
        // The state reads WaitingForConnection just before the listener starts: wait for the listener itself.
        var active = typeof(TcpListener).GetProperty("Active", Private)!;
        // Active is a non-public TcpListener property that turns true once Start has run, so the
        // wait ends only when connections can be accepted.
        Assert.True(SpinWait.SpinUntil(() => typeof(ModbusServer).GetField("_listener", Private)!.GetValue(server) is TcpListener listener
            && (bool)active.GetValue(listener)!, 5000));
        return server;
    }

    private static ModbusClient Connect(int port)
    {
        var client = new ModbusClient();
        // The port must be set before Connect, which opens the connection on it.
        typeof(ModbusClient).GetField("_modbusTcpPort", Private)!.SetValue(client, port);
        Assert.True(client.Connect(IPAddress.Loopback).Succeeded);
        return client;
    }

    [Fact]
    public void ClientReadsAndWritesTheServersRegisterTable()
    {
        var server = StartServer(out var port);
        var updates = new List<string>();
        server.RegisterTableUpdate += (_, e) => updates.Add(e.ToString());
        try
        {
            using var client = Connect(port);
            Assert.True(client.Read(10, 4, out var values).Succeeded);
            // Four registers from 10 cover 10 to 13. Register 12 reads as its default 0, and so
            // does 13 even though the table lacks it.
            Assert.Equal(new short[] { 7, -3, 0, 0 }, values);
            Assert.True(client.Write(12, 500).Succeeded);
            Assert.True(client.Write(10, 2, [1, -2]).Succeeded);
            Assert.True(client.Read(12, out var value).Succeeded);
            Assert.Equal(500, value);
            // ReadRegister reads the table directly and confirms that the second value of the
            // multiple write landed in 11.
            Assert.True(server.ReadRegister(11, out value));
            Assert.Equal(-2, value);
            // Each write raises one RegisterTableUpdate whose text gives its first and last
            // address: "12 - 12" for the single write, "10 - 11" for the two registers from 10.
            // The read raises none.
            Assert.Equal(["12 - 12", "10 - 11"], updates);
        }
        finally
        {
            server.ShutDown();
        }
    }

    [Fact]
    public void RefusedRequestsComeBackAsModbusExceptions()
    {
        var server = StartServer(out var port);
        try
        {
            using var client = Connect(port);
            var result = client.Write(13, 1); // not in the register table: illegal data address
            // The server answers with a Modbus exception, which the client maps to
            // InvalidParameters while keeping the raw exception code.
            Assert.Equal(StatusCode.InvalidParameters, result.StatusCode);
            Assert.Equal((byte)2, result.ExceptionCode);
            Assert.Throws<DeviceException>(() => client.Read(0, out _)); // register addresses start at one

            using var raw = new TcpClient { ReceiveTimeout = 2000 };
            raw.Connect(IPAddress.Loopback, port);
            // This is an MBAP header with transaction id 9, protocol 0, length 6 and unit 1,
            // followed by function 0x2B and four data bytes.
            raw.GetStream().Write([0, 9, 0, 0, 0, 6, 1, 0x2B, 0, 0, 0, 1]); // function 0x2B is not served
            var reply = new byte[9];
            raw.GetStream().ReadExactly(reply);
            // The reply keeps the transaction id and has length 3 for unit, function and exception
            // code. It sets the top bit of the function, 0x2B | 0x80 = 0xAB, as Modbus exception
            // replies do.
            Assert.Equal(new byte[] { 0, 9, 0, 0, 0, 3, 1, 0xAB, 1 }, reply); // illegal function
        }
        finally
        {
            server.ShutDown();
        }
    }

    // Starts an asynchronous request and returns the event that ends it.
    private static DeviceEventArgs Complete(ModbusClient client, Func<ModbusClient, DeviceEventArgs> begin)
    {
        var done = new TaskCompletionSource<DeviceEventArgs>();
        // TrySetResult keeps a second event from throwing, so the first event raised after the
        // Begin call decides the result.
        client.DeviceEvent += (_, e) => done.TrySetResult(e);
        // The Begin call must itself report success before its outcome arrives through
        // DeviceEvent.
        Assert.True(begin(client).Succeeded);
        Assert.True(done.Task.Wait(5000));
        return done.Task.Result;
    }

    [Fact]
    public void AnAsynchronousRequestThatIsRefusedEndsAsAModbusException()
    {
        var server = StartServer(out var port);
        try
        {
            using var client = Connect(port);
            // The same refusal as the synchronous write must surface through the completion event,
            // not through what BeginWrite returns.
            var result = Complete(client, c => c.BeginWrite(13, 1)); // not in the register table
            Assert.Equal(StatusCode.InvalidParameters, result.StatusCode);
            Assert.Equal((byte)2, result.ExceptionCode);
        }
        finally
        {
            server.ShutDown();
        }
    }

    [Fact]
    public void AnAsynchronousReplyInTwoSegmentsIsReadWhole()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var device = Task.Run(() =>
        {
            using var socket = listener.AcceptTcpClient();
            // The 12 bytes are the MBAP header plus the function, start address and count of a
            // read request.
            var request = new byte[12];
            socket.GetStream().ReadExactly(request);
            // Length 7 counts the unit id, function, byte count and four data bytes still to come,
            // so the client must keep reading after this first segment.
            socket.GetStream().Write([request[0], request[1], 0, 0, 0, 7, 1]); // the header first
            Thread.Sleep(200);
            // This is function 3 with byte count 4 and registers 0x0007 and 0xFFFD, the latter
            // being -3 as a signed short.
            socket.GetStream().Write([3, 4, 0, 7, 0xFF, 0xFD]);
            // Keeps the socket open until the client closes, so the client meets no end of stream
            // during the test.
            socket.GetStream().ReadByte(); // until the client closes
        });
        try
        {
            using var client = Connect(((IPEndPoint)listener.LocalEndpoint).Port);
            var result = Complete(client, c => c.BeginRead(10, 2));
            Assert.True(result.Succeeded);
            Assert.EndsWith("Data: 0x0007 0xFFFD", result.ToString("o", null));
        }
        finally
        {
            // The client is already disposed at this point, so stopping the listener lets the
            // device task's last ReadByte return and the task finish.
            listener.Stop();
        }
        Assert.True(device.Wait(5000));
    }

    [Fact]
    public void AConnectThatCompletesBeforeItsTimeoutTimerIsSetSucceeds()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        try
        {
            // A local device can answer before BeginConnect has set the timeout timer: the callback then finds none.
            var type = typeof(ModbusClient).Assembly.GetType("DalneTec.Modbus.TcpClientConnection")!;
            // TcpClientConnection is internal, so it is created through its non-public constructor
            // taking the address and port.
            var connection = Activator.CreateInstance(type, Private, null, [IPAddress.Loopback, port], null)!;
            var events = new List<DeviceEventArgs>();
            type.GetEvent("DeviceEvent", Private)!.GetAddMethod(true)!.Invoke(connection, [new EventHandler<DeviceEventArgs>((_, e) => events.Add(e))]);
            using var client = new TcpClient();
            // The test owns this TcpClient and connects it itself, so the connection object never
            // creates its timeout timer.
            type.GetField("_client", Private)!.SetValue(connection, client);
            var result = client.BeginConnect(IPAddress.Loopback, port, null, null);
            Assert.True(result.AsyncWaitHandle.WaitOne(5000));
            // Calling the callback directly with the completed result reproduces the case, and
            // exactly one successful DeviceEvent must follow.
            type.GetMethod("ConnectionCallback", Private)!.Invoke(connection, [result]);
            Assert.True(events.Single().Succeeded);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void AReplyLaterThanTheReadTimeoutDoesNotAnswerTheRetry()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var device = Task.Run(() =>
        {
            using var socket = listener.AcceptTcpClient();
            var request = new byte[12];
            // ReadAtLeast with throwOnEndOfStream false returns fewer than 12 bytes once the
            // client closes, which ends the loop. After the first pass delay is 0, so only the
            // first answer is late.
            for (var delay = 800; socket.GetStream().ReadAtLeast(request, 12, false) == 12; delay = 0)
            {
                Thread.Sleep(delay); // the first request is answered late, once the client has timed out
                // Length 5 covers the unit, function 3, byte count 2 and one register. That
                // register's value is the low byte of the request's transaction id, so each reply
                // names the request it answers.
                socket.GetStream().Write([request[0], request[1], 0, 0, 0, 5, 1, 3, 2, 0, request[1]]);
            }
        });
        try
        {
            using var client = Connect(((IPEndPoint)listener.LocalEndpoint).Port);
            Assert.True(client.Read(10, out var value).Succeeded);
            Assert.Equal(1, value); // the retry's transaction id, as the device echoes it
            // Getting 2 shows the late reply to the first request was not taken as the answer to
            // this one.
            Assert.True(client.Read(10, out value).Succeeded);
            Assert.Equal(2, value);
        }
        finally
        {
            listener.Stop();
        }
        Assert.True(device.Wait(5000));
    }
}
