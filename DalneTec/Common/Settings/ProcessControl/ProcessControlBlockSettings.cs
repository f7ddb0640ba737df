using System.Xml.Linq;
using DalneTec.Common.Enumerations;
using DalneTec.Processors.ProcessControl;

namespace DalneTec.Common.Settings.ProcessControl;

/// <summary>
/// One process control block: its function, the tags it reads and writes, and the threshold and
/// time function settings it uses. LastOutput and Changed are run-time state and are not saved.
/// </summary>
public class ProcessControlBlockSettings
{
    private static readonly ElementPair[] ElementPairs =
    {
        new ElementPair("Function", "ProcessFunctionType"),
        new ElementPair("Input", "InputTagName"),
        new ElementPair("Output", "OutputTagName"),
        new ElementPair("ProcessValue1", "ProcessValueTagName1"),
        new ElementPair("DataContext", "DataContext")
    };

    public ProcessFunctionTypes ProcessFunctionType { get; set; }
    public string InputTagName { get; set; }
    public string OutputTagName { get; set; }
    public string ProcessValueTagName1 { get; set; }
    public TagDataContext DataContext { get; set; }
    public ThresholdSettings ThresholdSettings { get; set; } = new ThresholdSettings();
    public TimeFunctionSettings TimeFunctionSettings { get; set; } = new TimeFunctionSettings();
    public object LastOutput { get; set; }
    public bool Changed { get; set; }

    /// <summary>
    /// Takes the other block's settings, with copies of its threshold and time function settings.
    /// </summary>
    public void CopyFrom(ProcessControlBlockSettings settings)
    {
        ProcessFunctionType = settings.ProcessFunctionType;
        InputTagName = settings.InputTagName;
        OutputTagName = settings.OutputTagName;
        ProcessValueTagName1 = settings.ProcessValueTagName1;
        DataContext = settings.DataContext;
        ThresholdSettings = settings.ThresholdSettings.ShallowCopy();
        TimeFunctionSettings = settings.TimeFunctionSettings.ShallowCopy();
    }

    public XElement ToXml()
    {
        var element = ElementPair.GetElementFromPairList(this, ElementPairs, "ProcessControlBlock");
        element.Add(ThresholdSettings.ToXml(), TimeFunctionSettings.ToXml());
        return element;
    }

    /// <summary>
    /// Missing values keep their defaults.
    /// </summary>
    public static ProcessControlBlockSettings FromXml(XElement element)
    {
        var settings = new ProcessControlBlockSettings();
        ElementPair.SetPropertiesFromPairList(settings, ElementPairs, element);
        settings.ThresholdSettings = ThresholdSettings.FromXml(element.Element("ThresholdSettings")) ?? new ThresholdSettings();
        settings.TimeFunctionSettings = TimeFunctionSettings.FromXml(element.Element("TimeSettings")) ?? new TimeFunctionSettings();
        return settings;
    }
}
