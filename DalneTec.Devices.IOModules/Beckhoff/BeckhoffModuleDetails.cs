/*
 * Holds the settings of one I/O module. CopyFromSettings fills the base fields first and then the
 * start pin, the pin availability flags and the pin indices. UniqueId joins type, IP address and
 * start pin into one key.
 */
namespace DalneTec.Devices.IOModules.Beckhoff;

using DalneTec.Devices.IOModules.Information;
using DalneTec.Common.Settings;

public class BeckhoffModuleDetails : ModuleDetailsBase, IModuleDetails
{
    public int StartPinIndex { get; set; }

    public bool[] IsPinAvailable { get; set; }

    public int[] PinIndices { get; set; }

    public string UniqueId
    {
        get
        {
            // Two modules with the same type and address get different keys only when their
            // StartPinIndex values differ.
            return $"{Type}_{IpAddress}_{StartPinIndex}";
        }
    }

    public override string ToString()
    {
        return $"{Name}, {IpAddress}, {IsEmulated}";
    }

    public override void CopyFromSettings(IOManagerModuleSettings settings)
    {
        base.CopyFromSettings(settings);
        StartPinIndex = settings.StartPin;
        IsPinAvailable = settings.IsPinAvailable;
        PinIndices = settings.PinIndices;
    }
}
