using System.Net;
using System.Net.Sockets;
using DalneTec.Common.Settings;
using DalneTec.Devices.IOModules.Beckhoff;
using DalneTec.Devices.IOModules.Information;
using Xunit;

namespace DalneTec.Devices.IOModules.Tests;

public class IOModulesTests
{
    // Created from its settings as IORunner creates the modules.
    private static IIOModule Create(ModuleType type, bool isEmulated)
    {
        var details = ModuleManager.ModuleTypeToDetails(type);
        details.CopyFromSettings(new IOManagerModuleSettings { Type = (int)type, IPAddress = "127.0.0.1", IsEmulated = isEmulated, AnalogueIoRange = 1 });
        var module = ModuleManager.CreateModule(details);
        Assert.True(module.Connect().Succeeded);
        return module;
    }

    [Fact]
    public void EmulatedModulesGiveTheirDetailsAndGeneratedChannelValues()
    {
        var moxa = Create(ModuleType.E1240, true);
        Assert.Equal(("E1240_127.0.0.1", new Version(1, 2, 3, 4), 8), (moxa.UniqueId, moxa.FirmwareVersion, moxa.AICount));
        var analogue = moxa.GetAnalogueInputs();
        Assert.True(analogue.Succeeded);
        Assert.All(analogue.Value, v => Assert.InRange(v, 4.0, 20.0));
        // More than one distinct value shows the inputs are generated rather than one fixed
        // reading.
        Assert.True(analogue.Value.Distinct().Count() > 1);
        var digital = Create(ModuleType.E1214, true).GetDigitalInputs();
        Assert.True(digital.Succeeded);
        Assert.Equal(6, digital.Value.Length);

        var coupler = (CX9001)Create(ModuleType.CX9001, true);
        var terminal = Create(ModuleType.EL3112, true);
        Assert.Equal(("CX9001_127.0.0.1_0", new Version(2, 1), 2), (coupler.UniqueId, coupler.FirmwareVersion, terminal.AICount));
        Assert.True(coupler.Communications.InputOutput(new short[16], new short[16], out var ai, out var di));
        Assert.All(ai, v => Assert.InRange(v, (short)1, short.MaxValue));
        Assert.All(di, v => Assert.InRange(v, (short)0, (short)1));
        Assert.All(terminal.GetAnalogueInputs().Value, v => Assert.InRange(v, 0.0, 20.0));
    }

    private static byte[] Message(int type, params byte[][] fields)
    {
        var body = fields.SelectMany(f => f).ToArray();
        // Layout: a 4-byte type, a 4-byte total length that includes the 12-byte header, four zero
        // bytes, then the fields end to end; one 4-byte field gives length 16.
        return [.. BitConverter.GetBytes(type), .. BitConverter.GetBytes(12 + body.Length), 0, 0, 0, 0, .. body];
    }

    private static short[] Shorts(byte[] buffer, ref int index)
    {
        // A 16-bit count comes first, then that many shorts; with count 2 at index 4, the values
        // sit at 6 and 8 and index ends at 10.
        var values = new short[BitConverter.ToInt16(buffer, index)];
        for (var i = 0; i < values.Length; ++i)
        {
            values[i] = BitConverter.ToInt16(buffer, index + 2 + 2 * i);
        }
        index += 2 + 2 * values.Length;
        return values;
    }

    // A stand-in coupler with one EL3112 (analogue inputs 0 and 1) and one EL2624 (digital outputs
    // 0 to 3) in slot 1; it answers the analogue inputs with the analogue outputs plus one.
    private static async Task RunStandInCoupler(TcpListener listener, List<short[]> received)
    {
        // Serves one client at a time; only stopping the listener ends this loop.
        while (true)
        {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var header = new byte[12];
            // A read shorter than 12 bytes, such as 0 when the client closes, ends this
            // connection.
            while (await stream.ReadAsync(header) == 12)
            {
                var body = new byte[BitConverter.ToInt32(header, 4) - 12];
                await stream.ReadExactlyAsync(body);
                byte[] reply;
                // Type 11001 with 1 at body offset 4 asks for the terminal list; the test later
                // reads this reply as firmware 3.5 with the EL3112 and EL2624 terminals.
                if (BitConverter.ToInt32(header, 0) == 11001 && BitConverter.ToInt32(body, 4) == 1)
                {
                    var channels = new byte[128];
                    channels[0] = channels[2] = channels[96] = channels[98] = channels[100] = channels[102] = 8;
                    channels[1] = channels[3] = channels[97] = channels[99] = channels[101] = channels[103] = 1;
                    reply = Message(11013, BitConverter.GetBytes(0x0305), channels);
                }
                else if (BitConverter.ToInt32(header, 0) == 11001)
                {
                    reply = Message(11002, BitConverter.GetBytes(0));
                }
                else
                {
                    // Anything else is a channel exchange: after four bytes come the analogue
                    // output array and then the digital output array, recorded in that order.
                    var index = 4;
                    var analogue = Shorts(body, ref index);
                    received.Add(analogue);
                    received.Add(Shorts(body, ref index));
                    // The reply holds count 2, the first two analogue outputs plus one, then a
                    // zero count, so outputs 100 and 200 come back as 101 and 201.
                    reply = Message(11004, [2, 0], BitConverter.GetBytes((short)(analogue[0] + 1)), BitConverter.GetBytes((short)(analogue[1] + 1)), [0, 0]);
                }
                await stream.WriteAsync(reply);
            }
        }
    }

    [Fact]
    public void EthernetCouplerLogsInListsItsTerminalsAndExchangesChannels()
    {
        // The coupler code must reach this fixed port for the test to pass.
        var listener = new TcpListener(IPAddress.Loopback, 22200);
        listener.Start();
        var received = new List<short[]>();
        // Not awaited; it runs until the finally block stops the listener.
        _ = RunStandInCoupler(listener, received);
        try
        {
            var terminals = new ModuleManager().GetBeckhoffIOModules(IPAddress.Loopback);
            Assert.True(terminals.Succeeded, terminals.FullDescription);
            Assert.Equal(["EL3112_127.0.0.1_0", "EL2624_127.0.0.1_0"], terminals.Value.Select(t => t.UniqueId));
            Assert.Equal([0, 1], terminals.Value[0].PinIndices);

            var coupler = (CX9001)Create(ModuleType.CX9001, false);
            Assert.Equal(new Version(3, 5), coupler.FirmwareVersion);
            var outputs = new short[16];
            outputs[0] = 100;
            outputs[1] = 200;
            var digitalOutputs = new short[16];
            digitalOutputs[2] = 1;
            Assert.True(coupler.Communications.InputOutput(outputs, digitalOutputs, out var ai, out _));
            Assert.Equal([101, 201], ai);
            // Each exchange sent all 16 analogue outputs and then all 16 digital outputs.
            Assert.Equal([outputs, digitalOutputs], received);
            Assert.Equal(digitalOutputs, coupler.Communications.DOCurrent);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void UnreachableCouplerGivesTheConnectionError()
    {
        var coupler = new CX9001(new BeckhoffEthernetCommunications { IpAddress = IPAddress.Loopback });
        var error = coupler.Connect();
        Assert.Equal(ModuleError.Error.Failure, error.ErrorCode);
        Assert.Equal(Resources.StringResources.Unable_to_connect_to_module, error.Description);
        Assert.StartsWith("SocketException", error.Extended);
        Assert.False(coupler.IsConnected);
    }
}
