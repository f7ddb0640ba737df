/*
 * A contract for a camera's set of regions of interest: adding, removing, clearing and importing
 * ROIs, finding the first ROI for an application type or the ROI with a background reference id,
 * checking whether an id is referenced, and writing the set as XML. Two events report changes, one
 * of them for preview additions. The Roc time period is set together with an AlarmParameter and
 * read back with one through an out parameter.
 */
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;

using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Linq;

namespace DalneTec.Common.Settings;

public interface IRoiConfiguration
{
    event EventHandler<RoiConfigurationChangedEventArgs>? PreviewRoiAdded;
    event EventHandler<RoiConfigurationChangedEventArgs>? RoiConfigurationChanged;

    Cameras CameraType { get; set; }
    Color DisplayColor { get; set; }
    int RoiCount { get; }
    IEnumerable<RegionOfInterest> Rois { get; }
    bool ShowRois { get; set; }

    void AddRoi(RegionOfInterest roi);
    XElement AsXml();
    void ClearRois();
    RegionOfInterest? GetFirstApplicationRoi(RoiApplicationType applicationType);
    TimeSpan GetRocTimePeriod(out AlarmParameter rocParameter);
    RegionOfInterest? GetRoiBackgroundReferenceId(string roiBackgroundReferenceId);
    void ImportRois(RoiConfiguration importedRois, string? deviceName = null);
    bool IsRoiReferenced(string? id);
    void RemoveRoi(RegionOfInterest roi);
    void RemoveRois(RoiConfiguration importedRois);
    void SetRocTimePeriod(TimeSpan timePeriod, AlarmParameter rocParameter);
}
