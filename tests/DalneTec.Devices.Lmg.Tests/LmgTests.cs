/*
 * Runs the LMG device plugin against an emulated card over a socat pseudo-terminal pair. The test
 * thread plays the card on the LMG link, and the plugin is given the same number as its serial
 * port, which matches the COM link. The test waits for the polled temperature and unit tags, then
 * clears _answering so the card stops replying, and waits for the device to report Disconnected.
 */
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using DalneTec.Common;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level1;
using DalneTec.Tags;
using Xunit;
using static DalneTec.Devices.Api.Level1.LmgSerialCommsSettings;
using static DalneTec.Devices.Api.Level1.SerialCommsSettings;

namespace DalneTec.Devices.Lmg.Tests;

public class LmgTests
{
    /// <summary>
    /// The test thread writes this and the card thread reads it, hence volatile; once it is false,
    /// frames still arrive but none gets a reply.
    /// </summary>
    private volatile bool _answering = true;

    /// <summary>
    /// An LMG card on the far end of a pseudo-terminal pair: each request 02 address R channel
    /// command 03 gets 02 address channel reply 03.
    /// </summary>
    private void RunLmg(SerialPort lmg)
    {
        var request = new List<byte>();
        while (lmg.IsOpen)
        {
            int b;
            // ReadTimeout is 50 ms, so a timeout just loops back to check IsOpen.
            try { b = lmg.ReadByte(); } catch { continue; }
            request.Add((byte)b);
            if (b != 3 || !_answering) continue;
            // Seven bytes is the shortest full frame: 02, address, R, channel, three command
            // letters, 03; counting from the end keeps any stray leading bytes out.
            if (request.Count >= 7)
            {
                var command = Encoding.ASCII.GetString(request.ToArray(), request.Count - 4, 3);
                // TMP answers 1234.5C, which the plugin splits into the 1234.5 temperature and the
                // C unit checked below.
                var reply = command switch { "TMP" => "1234.5C", "VER" => "1.0.0", _ => "x000" };
                lmg.Write([2, request[^7], request[^5], .. Encoding.ASCII.GetBytes(reply), 3], 0, reply.Length + 4);
            }
            request.Clear();
        }
    }

    [Fact]
    public void Polls_the_temperature_over_its_serial_port_and_drops_a_card_that_stops_answering()
    {
        // A number tied to the process ID keeps parallel runs from sharing socat links.
        var number = 7000 + Environment.ProcessId % 1000;
        var dir = Environment.CurrentDirectory;
        using var socat = Process.Start("socat", $"pty,raw,echo=0,link={dir}/COM{number} pty,raw,echo=0,link={dir}/LMG{number}");
        // Waits up to 5 s for socat to create both links.
        for (var i = 0; i < 50 && !(File.Exists($"{dir}/LMG{number}") && File.Exists($"{dir}/COM{number}")); i++)
            Thread.Sleep(100);
        using var card = new SerialPort($"{dir}/LMG{number}", 9600) { ReadTimeout = 50 };
        card.Open();
        new Thread(() => RunLmg(card)) { IsBackground = true }.Start();

        var host = new DevicePluginsHost();
        host.Run();
        var lmg = host.GetDeviceInstance("LMG");
        var store = new TagStore();
        lmg.TagCreator = new TagCreator(store);
        lmg.SetCommsSettings(new LmgSerialCommsSettings(5, LmgCardChannel.A, number, SerialBaudRate.Baud9600,
            SerialDataBit.Eight, Parity.None, StopBits.One, "Lmg1", true));
        lmg.RegisterAllTags();
        lmg.Connect();

        var temperature = new TagId("Lmg1", "Temperature");
        // Waits up to 30 s for the first polled value.
        for (var i = 0; i < 300 && store.ReadTagValue<TimedDouble>(temperature)?.Value != 1234.5; i++)
            Thread.Sleep(100);
        Assert.Equal(DeviceLevel1Enumerations.ConnectionStatus.Connected, lmg.GetConnectionStatus());
        Assert.Equal(1234.5, store.ReadTagValue<TimedDouble>(temperature)?.Value);
        Assert.Equal("C", store.ReadTagValue<string>(new TagId("Lmg1", "CorF")));

        _answering = false;
        for (var i = 0; i < 50 && lmg.GetConnectionStatus() == DeviceLevel1Enumerations.ConnectionStatus.Connected; i++)
            Thread.Sleep(100);
        Assert.Equal(DeviceLevel1Enumerations.ConnectionStatus.Disconnected, lmg.GetConnectionStatus());

        lmg.Disconnect();
        Thread.Sleep(500);
        card.Close();
        socat.Kill();
    }
}
