/*
 * Describes how one device is reached over the network or a serial line, and round-trips it
 * through XML. AsXml lets SettingsBase write the plain properties, then appends the ROI, disabled
 * ROI, internal and optional ROI group sections under fixed names. FromXml removes those sections
 * from a copy before handing it to SettingsBase, and rebuilds each section from the original
 * element.
 */
using System.Net;
using System.Runtime.Serialization;
using System.Xml.Linq;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// How one device is reached (network or serial), and its ROIs.
/// </summary>
public class DeviceConfiguration
{
    public string DeviceName { get; set; }
    public string DeviceType { get; set; }
    public string DeviceSubType { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsTransient { get; set; }
    public IPAddress IPAddress { get; set; }
    public int Port { get; set; }
    public IPAddress SubnetMask { get; set; }
    public IPAddress Gateway { get; set; }
    public IPMode IPMode { get; set; }
    public int ComChannel { get; set; }
    public int LmgAddress { get; set; }
    public int CardChannel { get; set; }
    public int BaudRate { get; set; }
    public int DataBits { get; set; }
    public int Parity { get; set; }
    public int StopBits { get; set; }

    /// <summary>
    /// The properties marked this way are written and read by AsXml and FromXml themselves rather
    /// than by SettingsBase.
    /// </summary>
    [IgnoreDataMember]
    public RoiConfiguration RoiConfiguration { get; set; } = new RoiConfiguration();

    [IgnoreDataMember]
    public RoiConfiguration DisabledRoiConfiguration { get; set; } = new RoiConfiguration();

    [IgnoreDataMember]
    public RoiGroupSettings RoiGroupSettings { get; set; }

    /// <summary>
    /// Settings that a device's own user interface keeps, as XML.
    /// </summary>
    [IgnoreDataMember]
    public XElement InternalSettings { get; set; } = new XElement("InternalSettings");

    public XElement AsXml()
    {
        var element = SettingsBase.ToXml(this);
        // InternalSettings is added as a copy, so the stored element is not attached to the
        // returned tree.
        element.Add(new XElement("Rois", RoiConfiguration.AsXml()),
            new XElement("DisabledRois", DisabledRoiConfiguration.AsXml()),
            new XElement(InternalSettings));
        // No RoiGroups element is written when RoiGroupSettings is null, and FromXml turns its
        // absence back into null.
        if (RoiGroupSettings != null)
        {
            element.Add(new XElement("RoiGroups", SettingsBase.ToXml(RoiGroupSettings)));
        }
        return element;
    }

    public static DeviceConfiguration FromXml(XElement element)
    {
        var values = new XElement(element);
        // Every child without a namespace is removed from the copy, which includes the four
        // sections AsXml adds by plain name; the caller's element is left as it was.
        values.Elements().Where(x => x.Name.Namespace == XNamespace.None).Remove();
        var configuration = SettingsBase.FromXml<DeviceConfiguration>(values);
        configuration.RoiConfiguration = RoiConfiguration.FromXml(element.Element("Rois")?.Elements().FirstOrDefault(), configuration.DeviceName);
        configuration.DisabledRoiConfiguration = RoiConfiguration.FromXml(element.Element("DisabledRois")?.Elements().FirstOrDefault(), configuration.DeviceName);
        configuration.InternalSettings = element.Element("InternalSettings") ?? new XElement("InternalSettings");
        var roiGroups = element.Element("RoiGroups")?.Elements().FirstOrDefault();
        configuration.RoiGroupSettings = roiGroups == null ? null : SettingsBase.FromXml<RoiGroupSettings>(roiGroups);
        return configuration;
    }
}
