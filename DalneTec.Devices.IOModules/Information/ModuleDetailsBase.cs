/*
 * Holds the details that module details classes derived from this one share, and gives a module's
 * channel counts from its type alone. CopyFromSettings fills all four properties from stored
 * settings. GetChannelCount reads only Type, so it gives the right counts as soon as Type is set.
 */
using DalneTec.Common.Settings;

namespace DalneTec.Devices.IOModules.Information;

/// <summary>
/// The details every module type shares: type, name, address and emulation.
/// </summary>
public abstract class ModuleDetailsBase
{
    public ModuleType Type { get; set; }

    public string Name { get; set; }

    public System.Net.IPAddress IpAddress { get; set; }

    public bool IsEmulated { get; set; }

    public ChannelCount GetChannelCount()
    {
        // Counts depend only on Type. Any type without a case here, CX9001 among them, gets a
        // ChannelCount with all four counts at zero. For example, E1214 gives 6 digital inputs and
        // 6 digital outputs.
        return Type switch
        {
            ModuleType.E1214 => new ChannelCount { DigitalInputs = 6, DigitalOutputs = 6 },
            ModuleType.E1240 => new ChannelCount { AnalogueInputs = 8 },
            ModuleType.E1241 => new ChannelCount { AnalogueOutputs = 4 },
            ModuleType.EL1004 => new ChannelCount { DigitalInputs = 4 },
            ModuleType.EL2624 => new ChannelCount { DigitalOutputs = 4 },
            ModuleType.EL3112 => new ChannelCount { AnalogueInputs = 2 },
            ModuleType.EL4014 => new ChannelCount { AnalogueOutputs = 4 },
            _ => new ChannelCount()
        };
    }

    public virtual void CopyFromSettings(IOManagerModuleSettings settings)
    {
        // The stored integer is cast straight to ModuleType, so a number that matches no member
        // still becomes the Type and then gets zero channels.
        Type = (ModuleType)settings.Type;
        // Name is always reset to the type name, replacing any earlier name.
        Name = Type.ToString();
        // IPAddress.Parse throws on null or malformed text, and by then Type and Name have already
        // been changed.
        IpAddress = System.Net.IPAddress.Parse(settings.IPAddress);
        IsEmulated = settings.IsEmulated;
    }
}
