/*
 * Read-only metadata that a device reports: its type name, its category, and whether it is
 * transient or created at runtime.
 */
using DalneTec.Common.Enumerations;

namespace DalneTec.Devices.Api.Level1;

public interface IDeviceMetaDataCapabilities
{
    string DeviceType { get; }
    DeviceCategory Category { get; }
    bool IsTransient { get; }
    bool IsRuntimeCreated { get; }
}
