/*
 * Holds the process control blocks in order and saves them as one XML element with one child per
 * block.
 */
using System.Xml.Linq;

namespace DalneTec.Common.Settings.ProcessControl;

/// <summary>
/// The process control blocks, in the order they run.
/// </summary>
public class ProcessControlSettings
{
    public List<ProcessControlBlockSettings> processControlBlocks { get; } = new List<ProcessControlBlockSettings>();

    public XElement ToXml()
    {
        return new XElement("ProcessControlSettings", processControlBlocks.Select(x => x.ToXml()));
    }

    public static ProcessControlSettings FromXml(XElement element)
    {
        var settings = new ProcessControlSettings();
        // Every child element is read as a block, in document order, so the order ToXml wrote is
        // kept.
        settings.processControlBlocks.AddRange(element.Elements().Select(ProcessControlBlockSettings.FromXml));
        return settings;
    }
}
