/*
 * Kinds of device change: add, remove, change, rename and reset.
 */
namespace DalneTec.Common.Settings;

public enum DeviceChangeType
{
    Add,
    Remove,
    Change,
    Renamed,
    Reset
}
