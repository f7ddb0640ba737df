/*
 * Keeps a device's ROI groups and forwards each group's IsEnabledChanged as
 * RoiGroupEnabledChanged. Groups are wired when they are in the list at construction or
 * deserialization, or when they are added through AddRoiGroup. RemoveRoiGroup unwires them.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using DalneTec.Common.Roi;

namespace DalneTec.Common.Settings;

/// <summary>
/// A device's ROI groups. RoiGroupEnabledChanged tells when one of them is enabled or disabled.
/// </summary>
public class RoiGroupSettings
{
    public RoiGroupSettings()
        : this(null, new ObservableCollection<RoiGroup>())
    {
    }

    public RoiGroupSettings(string deviceName, ObservableCollection<RoiGroup> roiGroupList)
    {
        DeviceName = deviceName;
        RoiGroupList = roiGroupList;
        WireGroups();
    }

    public event Action<RoiGroup, bool> RoiGroupEnabledChanged;

    public string DeviceName { get; set; }
    public ObservableCollection<RoiGroup> RoiGroupList { get; set; }

    public void AddRoiGroup(RoiGroup roiGroup)
    {
        roiGroup.IsEnabledChanged += OnRoiGroupEnabledChanged;
        RoiGroupList.Add(roiGroup);
    }

    public void RemoveRoiGroup(RoiGroup roiGroup)
    {
        // Unsubscribing first stops a removed group from still raising RoiGroupEnabledChanged
        // through this object.
        roiGroup.IsEnabledChanged -= OnRoiGroupEnabledChanged;
        RoiGroupList.Remove(roiGroup);
    }

    public void DeleteAllRoiGroups()
    {
        // Takes a snapshot of the list, since RemoveRoiGroup removes from the collection being
        // walked.
        foreach (var roiGroup in RoiGroupList.ToList())
        {
            RemoveRoiGroup(roiGroup);
        }
    }

    /// <summary>
    /// Rewires the groups after deserialization, where the constructor that calls WireGroups may
    /// not have run.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        WireGroups();
    }

    private void WireGroups()
    {
        foreach (var roiGroup in RoiGroupList)
        {
            roiGroup.IsEnabledChanged += OnRoiGroupEnabledChanged;
        }
    }

    private void OnRoiGroupEnabledChanged(RoiGroup roiGroup, bool isEnabled)
    {
        RoiGroupEnabledChanged?.Invoke(roiGroup, isEnabled);
    }
}
