/*
 * Drives the System5 device plugin against an in-process Modbus server on a free loopback port.
 * ConnectedSystem5 builds the device through the plugin host and redirects its Modbus client
 * before connecting. The tests then read register values back as tags, write settings and commands
 * into registers, and shut the server down to watch the device fall back to Ready. A separate test
 * round-trips a calibration file through the writer and the reader.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using DalneTec.Devices.System5.Api.DeviceData;
using DalneTec.Devices.System5.Api.Settings;
using DalneTec.Modbus;
using DalneTec.Tags;
using Xunit;

namespace DalneTec.Devices.System5.Api.Tests;

public class System5Tests
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    [Fact]
    public void Publishes_its_registers_as_tags_writes_settings_and_drops_to_Ready_when_the_device_goes()
    {
        // Temperature 812.3 in register 51, unit 'C' in register 63, emissivity 1 0.9 in register 60.
        var server = StartServer(out var port);
        // Register values are scaled: 8123 reads as 812.3 and 900 reads as an emissivity of 0.9.
        server.WriteRegister(51, 8123);
        server.WriteRegister(63, 0x43);
        server.WriteRegister(60, 900);
        var store = new TagStore();
        var spot = ConnectedSystem5(port, store);

        Assert.True(SpinWait.SpinUntil(() => store.ReadTagValue<TimedDouble>(new TagId("Spot1", "Temperature"))?.Value == 812.3, 5000));
        Assert.Equal(DeviceLevel1Enumerations.ConnectionStatus.Connected, spot.GetConnectionStatus());
        Assert.Equal("C", store.ReadTagValue<string>(new TagId("Spot1", "CorF")));
        // The spot picture view looks its emissivity up by register name.
        var emissivityTag = ((System5)spot).TagIds[SpotThermometerEnumerations.SpotRegisterParam.Emissivity1];
        Assert.True(SpinWait.SpinUntil(() => store.ReadTagValue<double>(emissivityTag) == 0.9, 5000));

        ((System5)spot).SetEmissivity1(0.95);
        // An emissivity of 0.95 is stored scaled by 1000 as 950.
        Assert.True(server.ReadRegister(60, out var emissivity));
        Assert.Equal(950, emissivity);
        spot.SetCommand(new TagId("Spot1", "ToggleLed"), null);
        Assert.True(server.ReadRegister(90, out var led));
        Assert.Equal(1, led);

        // A request that gets no answer is retried for a few seconds before the client lets go.
        server.ShutDown();
        // Waits up to 15 s, long enough for the client's retries to run out.
        Assert.True(SpinWait.SpinUntil(() => spot.GetConnectionStatus() == DeviceLevel1Enumerations.ConnectionStatus.Ready, 15000));
        Assert.False(store.ReadTagValue<bool>(new TagId("Spot1", "IsConnected")));
        spot.Disconnect();
    }

    [Fact]
    public void A_shorter_name_written_over_a_longer_one_reads_back_alone()
    {
        var server = StartServer(out var port);
        var spot = (System5)ConnectedSystem5(port, new TagStore());
        // Names are written only once the device is connected.
        Assert.True(SpinWait.SpinUntil(() => spot.IsConnected, 5000));

        spot.SetName("Furnace8");
        spot.SetName("Spot1");

        // Reading back exactly Spot1 shows the leftover characters of the longer name were
        // cleared.
        Assert.Equal("Spot1", spot.GetName());
        server.ShutDown();
        spot.Disconnect();
    }

    [Fact]
    public void A_calibration_file_reads_back_the_materials_and_their_readings_in_order()
    {
        var steel = new MaterialCalibration { Name = "Steel" };
        // Each reading is inserted at the front, so the newer reading, reference 950, comes first
        // and the 900 reading second; the file keeps that order.
        steel.Readings.Insert(0, new MaterialCalibrationReading(new DateTime(2026, 1, 2, 3, 4, 5), 900, 880.5, 890, 15.25));
        steel.Readings.Insert(0, new MaterialCalibrationReading(new DateTime(2026, 1, 3, 3, 4, 5), 950, 930, 940, 15));
        var path = Path.GetTempFileName();

        ApcosFileWriter.WriteFile(path, new List<MaterialCalibration> { steel, new MaterialCalibration { Name = "Glass" } });
        var read = new ApcosFileReader(path).Calibrations.ToList();
        // The file is deleted before the asserts, so a failing assert leaves nothing behind.
        File.Delete(path);

        Assert.Equal(new[] { "Steel", "Glass" }, read.Select(x => x.Name));
        Assert.Equal(new[] { 950d, 900d }, read[0].Readings.Select(x => x.ReferenceTemp));
        Assert.Equal(880.5, read[0].Readings[1].Temp1);
        Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), read[0].Readings[1].Time);
        Assert.Empty(read[1].Readings);
    }

    /// <summary>
    /// A Modbus server on 127.0.0.1 with registers 1..200, standing in for the instrument.
    /// </summary>
    private static ModbusServer StartServer(out int port)
    {
        // Binding port 0 lets the system pick a free port, which is released at once for the
        // server to take.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = new ModbusServer(Enumerable.Range(1, 200).ToDictionary(r => (ushort)r, r => new RegisterEntry((ushort)r)));
        // The server's endpoint is set through its private field; the wait below passes only once
        // the server reports it is waiting for connections.
        typeof(ModbusServer).GetField("_endPoint", Private)!.SetValue(server, new IPEndPoint(IPAddress.Loopback, port));
        Assert.True(SpinWait.SpinUntil(() => server.State == ServerState.WaitingForConnection, 5000));
        return server;
    }

    /// <summary>
    /// The System5 as the program creates it, connecting to the server's port.
    /// </summary>
    private static Device ConnectedSystem5(int port, TagStore store)
    {
        var host = new DevicePluginsHost();
        host.Run();
        var spot = host.GetDeviceInstance("System5");
        // The Modbus client is fixed to port 502; it is pointed at the stand-in's port.
        var client = typeof(System5).GetField("_client", Private)!.GetValue(spot);
        typeof(ModbusClient).GetField("_modbusTcpPort", Private)!.SetValue(client, port);
        spot.TagCreator = new TagCreator(store);
        // The port set above overrides the 502 given here.
        spot.SetCommsSettings(new TCPCommsSettings(IPAddress.Loopback, 502, null, null, IPMode.V4, "Spot1", true, "System5", "SPOT"));
        spot.RegisterAllTags();
        spot.Connect();
        return spot;
    }
}
