/*
 * Describes one ROI function block and copies it either through an XML round trip or by assigning
 * its fields.
 */
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings.ROIFunction;

/// <summary>
/// One ROI function working on a device's image.
/// </summary>
public class ROIFunctionBlockSettings
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string DeviceName { get; set; }
    public ROIFunctionTypes FunctionType { get; set; }
    public FunctionSetting FunctionSetting { get; set; }

    public ROIFunctionBlockSettings DeepClone()
    {
        return SettingsBase.FromXml<ROIFunctionBlockSettings>(SettingsBase.ToXml(this));
    }

    public void CopyFrom(ROIFunctionBlockSettings settings)
    {
        Id = settings.Id;
        Name = settings.Name;
        DeviceName = settings.DeviceName;
        FunctionType = settings.FunctionType;
        // This assigns the reference, so after CopyFrom both blocks share one FunctionSetting
        // object, and a change to it shows in both.
        FunctionSetting = settings.FunctionSetting;
    }
}
