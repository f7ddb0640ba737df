/*
 * MEF metadata attribute: an export marked with it exposes DeviceType, Category, IsTransient and
 * IsRuntimeCreated as metadata, read through IDeviceMetaDataCapabilities.
 */
using System.ComponentModel.Composition;
using DalneTec.Common.Enumerations;

namespace DalneTec.Devices.Api.Level1;

[MetadataAttribute]
[AttributeUsage(AttributeTargets.All)]
public class DeviceMetaData : Attribute, IDeviceMetaDataCapabilities
{
    public string DeviceType { get; set; }

    #region IDeviceMetaDataCapabilities

    public DeviceCategory Category { get; set; }
    public bool IsTransient { get; set; }
    public bool IsRuntimeCreated { get; set; }

    #endregion
}
