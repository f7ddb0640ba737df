using System;
using DalneTec.Devices.IOModules.Beckhoff.Utilities;

namespace DalneTec.Devices.IOModules.Beckhoff.Packets;

/// <summary>
/// Reply to a type 1 log-in, always 144 bytes: the firmware version, then 16 entries each for the
/// analogue inputs, analogue outputs, digital inputs and digital outputs.
/// </summary>
public class ConfigurationResponse
{
    public const int ChannelsPerKind = 16;

    public class ChannelEntry
    {
        /// <summary>
        /// 8 when the channel is available for use in a configuration.
        /// </summary>
        public byte Status { get; set; }

        /// <summary>
        /// The slot number the channel belongs to.
        /// </summary>
        public byte Availability { get; set; }
    }

    /// <summary>
    /// Major version in the high byte, minor in the low byte.
    /// </summary>
    public int FirmwareVersion { get; set; }

    public ChannelEntry[] AIChannels { get; set; } = NewEntries();

    public ChannelEntry[] AOChannels { get; set; } = NewEntries();

    public ChannelEntry[] DIChannels { get; set; } = NewEntries();

    public ChannelEntry[] DOChannels { get; set; } = NewEntries();

    public static Version ToVersion(int firmwareVersion) => new((firmwareVersion >> 8) & 0xFF, firmwareVersion & 0xFF);

    public static ConfigurationResponse FromBytes(byte[] buffer)
    {
        var response = new ConfigurationResponse { FirmwareVersion = ByteConversion.ToInt32(buffer, 12) };
        var index = 16;
        foreach (var entries in new[] { response.AIChannels, response.AOChannels, response.DIChannels, response.DOChannels })
        {
            foreach (var entry in entries)
            {
                entry.Status = buffer[index++];
                entry.Availability = buffer[index++];
            }
        }
        return response;
    }

    private static ChannelEntry[] NewEntries()
    {
        var entries = new ChannelEntry[ChannelsPerKind];
        for (var i = 0; i < entries.Length; ++i)
        {
            entries[i] = new ChannelEntry();
        }
        return entries;
    }
}
