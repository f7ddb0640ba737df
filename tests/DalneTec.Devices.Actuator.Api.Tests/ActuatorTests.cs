/*
 * Checks the Actuator plug-in against a Modbus server on a free loopback port that holds 48
 * registers. The plug-in comes from the plug-in host, and its Modbus client's fixed port is
 * changed by reflection to the server's port. After it connects, the test waits for the polled
 * temperature, position and configuration tags, writes a set position and reads the register it
 * lands in. Last, it shuts the server down and waits for the connection status to fall back to
 * Ready.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level1;
using DalneTec.Modbus;
using DalneTec.Tags;
using Xunit;

namespace DalneTec.Devices.Actuator.Api.Tests;

public class ActuatorTests
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    [Fact]
    public void Reads_its_registers_over_Modbus_writes_the_set_position_and_drops_to_Ready_when_the_device_goes()
    {
        // A SPOT actuator: registers 1..48 (firmware 12, 700.2 degrees at position 651, unit 'C').
        var probe = new TcpListener(IPAddress.Loopback, 0);
        // Binding to port 0 lets the system pick a free port; it is read and the probe released so
        // the Modbus server can use it.
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var registers = Enumerable.Range(1, 48).ToDictionary(r => (ushort)r, r => new RegisterEntry((ushort)r));
        registers[1].Value = 12; registers[5].Value = 7002; registers[6].Value = 651; registers[35].Value = 0x43;
        var server = new ModbusServer(registers);
        // _endPoint is replaced right after construction, before the server starts listening, and
        // the wait below confirms it reached WaitingForConnection.
        typeof(ModbusServer).GetField("_endPoint", Private)!.SetValue(server, new IPEndPoint(IPAddress.Loopback, port));
        Assert.True(SpinWait.SpinUntil(() => server.State == ServerState.WaitingForConnection, 5000));

        var host = new DevicePluginsHost();
        host.Run();
        var actuator = host.GetDeviceInstance("Actuator");
        // The Modbus client is fixed to port 502; it is pointed at the stand-in's port.
        var client = typeof(Actuator).GetField("_client", Private)!.GetValue(actuator);
        typeof(ModbusClient).GetField("_modbusTcpPort", Private)!.SetValue(client, port);
        var store = new TagStore();
        actuator.TagCreator = new TagCreator(store);
        // The user device name Act1 is the first part of every TagId the test reads below.
        actuator.SetCommsSettings(new TCPCommsSettings(IPAddress.Loopback, port, null, null, IPMode.DHCP, "Act1", true, "Actuator", "Actuator"));
        actuator.RegisterAllTags();
        actuator.Connect();

        var temperature = new TagId("Act1", "CurrentTemperature");
        // Register 5 holds tenths of a degree: 7002 becomes 700.2.
        Assert.True(SpinWait.SpinUntil(() => store.ReadTagValue<TimedDouble>(temperature)?.Value == 700.2, 5000));
        Assert.Equal(DeviceLevel1Enumerations.ConnectionStatus.Connected, actuator.GetConnectionStatus());
        // Position is counted from 600 in tenths: register 651 gives (651 − 600) / 10 = 5.1.
        Assert.Equal(5.1, store.ReadTagValue<TimedDouble>(new TagId("Act1", "CurrentPosition")).Value);
        // Configuration tags follow on the two-second cycle.
        Assert.True(SpinWait.SpinUntil(() => store.ReadTagValue<string>(new TagId("Act1", "CorF")) == "C", 5000));
        Assert.Equal("12", store.ReadTagValue<string>(new TagId("Act1", "FirmwareVersion")));

        // The same scale in reverse: −5.1 is written as 600 + 10 × (−5.1) = 549 in register 24.
        actuator.SetCommand(new TagId("Act1", "SetPosition"), -5.1d);
        Assert.True(server.ReadRegister(24, out var position));
        Assert.Equal(549, position);

        // A request that gets no answer is retried for a few seconds before the client lets go.
        server.ShutDown();
        Assert.True(SpinWait.SpinUntil(() => actuator.GetConnectionStatus() == DeviceLevel1Enumerations.ConnectionStatus.Ready, 15000));
        actuator.Disconnect();
    }
}
