using System.Net;
using System.Net.Sockets;
using System.Reflection;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api.IO;
using DalneTec.Devices.IOModules.Information;
using DalneTec.Devices.IOModules.Moxa;
using DalneTec.Modbus;
using DalneTec.Tags;
using Xunit;

namespace DalneTec.Devices.Api.Tests;

public class IoServerTests
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    [Fact]
    public void EmulatedIoServerMovesModuleAndModbusValuesThroughTheirTags()
    {
        var store = new TagStore();
        var creator = new TagCreator(store);
        var level = TagId.TagIdFromString("IO", "Level");
        var alarm = TagId.TagIdFromString("IO", "Alarm");
        var remote = TagId.TagIdFromString("IO", "Remote");
        creator.AddTag(level, "Level", 0.0, 0.0, 1000.0, TagAccess.ReadWrite, null, TagStatus.DataTag, false, true);
        creator.AddTag(alarm, "Alarm", false, false, true, TagAccess.ReadWrite, null, TagStatus.DataTag, false, true);
        creator.AddTag(remote, "Remote", false, false, true, TagAccess.ReadWrite, null, TagStatus.DataTag, false, true);
        IOManagerModuleSettings Module(ModuleType type) => new() { Type = (int)type, IPAddress = "127.0.0.1", IsEmulated = true, IsEnabled = true };
        // Every pair scales to 100..200, so the emulated Level value is checked against that range
        // and not against the tag's 0..1000.
        IOManagerPairSettings Pair(TagId tag, string id, int channel, DataType type, Direction direction) =>
            new() { TagId = tag.ToString(), InterfaceId = id, ChannelId = channel, DataType = (int)type, Direction = (int)direction, ScalingMinimum = 100, ScalingMaximum = 200, Units = "" };
        var settings = new TestSettings();
        settings.IOManagerSettings = new IOManagerSettings
        {
            Modules = [Module(ModuleType.E1240), Module(ModuleType.E1214)],
            Pairs = [Pair(level, "E1240_127.0.0.1", 0, DataType.Analogue, Direction.Input), Pair(alarm, "E1214_127.0.0.1", 2, DataType.Digital, Direction.Output),
                     Pair(alarm, IOPair.ModbusId, 40, DataType.Digital, Direction.Output), Pair(remote, IOPair.ModbusId, 41, DataType.Digital, Direction.Input)],
            Modbus = new IOManagerModbusSettings { ModbusType = 2 }
        };

        // Run builds the module manager, the pairs and the Modbus server from these settings.
        var server = IORunner.Run(true, store, settings);
        // The Modbus server listens on port 502 of every address 200 ms after it is made; it is pointed at a free port on 127.0.0.1.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var modbus = (ModbusServer)server.Modbus;
        // Set within the 200 ms before the server starts listening.
        typeof(ModbusServer).GetField("_endPoint", Private)!.SetValue(modbus, new IPEndPoint(IPAddress.Loopback, port));
        try
        {
            // One pair for each entry; Alarm counts twice, once for the module output and once for
            // Modbus.
            Assert.Equal(4, server.Pairs.Count);
            Assert.True(SpinWait.SpinUntil(() => store.ReadTagValue<double>(level) is >= 100 and <= 200, 5000));

            store.UpdateTag(alarm, true);
            // The module's communications object is private, so it is taken by reflection to read
            // the emulated outputs directly.
            var moxa = (IMoxaCommunications)typeof(MoxaModuleBase).GetField("_communications", Private)!.GetValue(server.ModuleManager.GetModule("E1214_127.0.0.1"));
            var outputs = new bool[6];
            // The read must return 0 and set output 2 of the six, the channel given to Alarm's
            // module pair.
            Assert.True(SpinWait.SpinUntil(() => moxa.GetDigitalOutputStates(ref outputs) == 0 && outputs[2], 5000));

            // The state reads WaitingForConnection just before the listener starts: wait for the listener itself.
            var active = typeof(TcpListener).GetProperty("Active", Private)!;
            Assert.True(SpinWait.SpinUntil(() => typeof(ModbusServer).GetField("_listener", Private)!.GetValue(modbus) is TcpListener listener
                && (bool)active.GetValue(listener)!, 5000));
            using var client = new ModbusClient();
            typeof(ModbusClient).GetField("_modbusTcpPort", Private)!.SetValue(client, port);
            Assert.True(client.Connect(IPAddress.Loopback).Succeeded);
            // Register 40 is paired with Alarm, set true above, so it reads 1.
            Assert.True(client.Read(40, out var value).Succeeded);
            Assert.Equal(1, value);
            // Register 41 is an input pair for Remote, so writing 1 there must set the tag true.
            Assert.True(client.Write(41, 1).Succeeded);
            Assert.True(SpinWait.SpinUntil(() => store.ReadTagValue<bool>(remote), 5000));
        }
        finally
        {
            // Runs even when an assertion fails, so the server does not keep running after the
            // test.
            server.Stop();
        }
    }
}
