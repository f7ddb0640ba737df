/*
 * Keeps a camera's regions of interest, the rate-of-change period and parameter, and display
 * options, and saves them to XML. Regions are added through AddRoi and removed through RemoveRoi,
 * which raise the events. ClearRois, ImportRois and RemoveRois are built on those two methods.
 * FromXml fills the list directly, so loading raises no events.
 */
using System.Windows.Media;
using System.Xml.Linq;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;

namespace DalneTec.Common.Settings;

/// <summary>
/// A camera's regions of interest. ClearRois and ImportRois raise Remove for each region they
/// drop and Add for each they add.
/// </summary>
public class RoiConfiguration : IRoiConfiguration
{
    private readonly List<RegionOfInterest> _rois = new List<RegionOfInterest>();
    /// <summary>
    /// The rate-of-change period is one second until SetRocTimePeriod or FromXml sets it.
    /// _rocParameter starts at the enum's default value.
    /// </summary>
    private TimeSpan _rocTimePeriod = TimeSpan.FromSeconds(1);
    private AlarmParameter _rocParameter;

    public event EventHandler<RoiConfigurationChangedEventArgs>? PreviewRoiAdded;
    public event EventHandler<RoiConfigurationChangedEventArgs>? RoiConfigurationChanged;

    public Cameras CameraType { get; set; }
    public Color DisplayColor { get; set; } = Colors.White;
    public int RoiCount => _rois.Count;
    public IEnumerable<RegionOfInterest> Rois => _rois;
    public bool ShowRois { get; set; } = true;

    public void AddRoi(RegionOfInterest roi)
    {
        // PreviewRoiAdded fires before the region is in the list and RoiConfigurationChanged fires
        // after, so a preview handler still sees the old RoiCount.
        PreviewRoiAdded?.Invoke(this, new RoiConfigurationChangedEventArgs(roi, RoiChangeType.Add));
        _rois.Add(roi);
        RoiConfigurationChanged?.Invoke(this, new RoiConfigurationChangedEventArgs(roi, RoiChangeType.Add));
    }

    public void RemoveRoi(RegionOfInterest roi)
    {
        // The event is raised only when the region was in the list, so removing an absent region
        // does nothing.
        if (_rois.Remove(roi))
        {
            RoiConfigurationChanged?.Invoke(this, new RoiConfigurationChangedEventArgs(roi, RoiChangeType.Remove));
        }
    }

    /// <summary>
    /// Places the region's label at the region's position.
    /// </summary>
    public static void AssignRoiLabelPosition(RegionOfInterest roi)
    {
        roi.RoiLabel.Position = roi.Position;
    }

    public void ClearRois()
    {
        // Iterates over a snapshot, because RemoveRoi changes _rois and changing a List<T> while
        // enumerating it throws.
        foreach (var roi in _rois.ToList())
        {
            RemoveRoi(roi);
        }
    }

    /// <summary>
    /// Replaces the regions with copies of the imported ones, placed on deviceName when given.
    /// A null configuration only clears.
    /// </summary>
    public void ImportRois(RoiConfiguration importedRois, string? deviceName = null)
    {
        ClearRois();
        if (importedRois == null)
        {
            return;
        }
        CameraType = importedRois.CameraType;
        foreach (var roi in importedRois.Rois.ToList())
        {
            // Each region is rebuilt from its own XML rather than added as the same object. A
            // given deviceName replaces every region's device name.
            AddRoi(RegionOfInterest.FromXml(roi.AsXml(), deviceName ?? roi.DeviceName));
        }
    }

    /// <summary>
    /// Removes the regions whose ids are in the given configuration.
    /// </summary>
    public void RemoveRois(RoiConfiguration importedRois)
    {
        // Matches by Id, not by object, and takes a snapshot of the matches before removing them
        // from the list being searched.
        foreach (var roi in _rois.Where(x => importedRois.Rois.Any(y => y.Id == x.Id)).ToList())
        {
            RemoveRoi(roi);
        }
    }

    public RegionOfInterest? GetFirstApplicationRoi(RoiApplicationType applicationType)
    {
        return _rois.FirstOrDefault(x => x.RoiApplicationType == applicationType);
    }

    public RegionOfInterest? GetRoiBackgroundReferenceId(string roiBackgroundReferenceId)
    {
        return _rois.FirstOrDefault(x => x.Id == roiBackgroundReferenceId);
    }

    /// <summary>
    /// True when another region takes its background temperature from the region with this id.
    /// </summary>
    public bool IsRoiReferenced(string? id)
    {
        return id != null && _rois.Any(x => x.RoiBackgroundReferenceId == id);
    }

    public int GetNextFreeRoiNumberFromConfig()
    {
        // Returns the smallest number from 1 up that no region uses: with numbers 1, 2 and 4 in
        // use it returns 3, and with no regions it returns 1.
        var number = 1;
        while (_rois.Any(x => x.Number == number))
        {
            number++;
        }
        return number;
    }

    public TimeSpan GetRocTimePeriod(out AlarmParameter rocParameter)
    {
        rocParameter = _rocParameter;
        return _rocTimePeriod;
    }

    public void SetRocTimePeriod(TimeSpan timePeriod, AlarmParameter rocParameter)
    {
        _rocTimePeriod = timePeriod;
        _rocParameter = rocParameter;
    }

    public XElement AsXml()
    {
        // The camera type, parameter and period go in as text that FromXml reads back with
        // Enum.Parse and the TimeSpan cast. The colour's ToString form is read back by
        // ColorConverter.
        return new XElement("RoiConfiguration",
            new XElement("CameraType", CameraType),
            new XElement("DisplayColor", DisplayColor.ToString()),
            new XElement("ShowRois", ShowRois),
            new XElement("RocTimePeriod", _rocTimePeriod),
            new XElement("RocParameter", _rocParameter),
            new XElement("Rois", _rois.Select(x => x.AsXml())));
    }

    /// <summary>
    /// A null element gives an empty configuration.
    /// </summary>
    public static RoiConfiguration FromXml(XElement element, string deviceName)
    {
        var configuration = new RoiConfiguration();
        if (element != null)
        {
            // When the element is present, each of these children must be too. A missing child
            // gives null, on which Enum.Parse and the casts throw.
            configuration.CameraType = Enum.Parse<Cameras>((string)element.Element("CameraType"));
            configuration.DisplayColor = (Color)ColorConverter.ConvertFromString((string)element.Element("DisplayColor"));
            configuration.ShowRois = (bool)element.Element("ShowRois");
            configuration._rocTimePeriod = (TimeSpan)element.Element("RocTimePeriod");
            configuration._rocParameter = Enum.Parse<AlarmParameter>((string)element.Element("RocParameter"));
            configuration._rois.AddRange(element.Element("Rois").Elements().Select(x => RegionOfInterest.FromXml(x, deviceName)));
        }
        return configuration;
    }
}
