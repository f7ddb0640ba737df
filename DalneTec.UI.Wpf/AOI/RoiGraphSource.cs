/*
 * Keeps shapes in the graph source's items and line-type regions in its links, and RoiNodes joins
 * both into one sequence. AddRoi, RemoveRoi and UpdateRoi find nodes in that sequence by Id.
 * Border colours are applied when a node is added and applied again whenever RoiSettings or
 * DetectorROIColor is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.DisplaySettings;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace DalneTec.UI.Wpf.AOI;

/// <summary>
/// The regions of interest of one device as diagram items: shapes are the items and line-type
/// regions the links. Borders take the display colour, and the detector region ("SDS" prefix)
/// the detector colour.
/// </summary>
public class RoiGraphSource : ObservableGraphSourceBase<RegionOfInterestShape, RegionOfInterestConnection>, IDisposable
{
    private const string DetectorRoiPrefix = "SDS";

    /// <summary>
    /// May be null; used only to reserve the numbers of disabled regions.
    /// </summary>
    private readonly RoiConfiguration _disabledRoiConfiguration;
    private RoiSettings _roiSettings;
    private Brush _detectorRoiColor;

    public RoiGraphSource(RoiConfiguration roiConfiguration, RoiConfiguration disabledRoiConfiguration, RoiSettings roiSettings, string deviceName, bool isLiveControl)
    {
        RoiConfiguration = roiConfiguration;
        _disabledRoiConfiguration = disabledRoiConfiguration;
        _roiSettings = roiSettings;
        DeviceName = deviceName;
    }

    public string DeviceName { get; }

    public RoiConfiguration RoiConfiguration { get; }

    /// <summary>
    /// Items come first, then links. The sequence is built again on every access, so it always
    /// reflects the current collections.
    /// </summary>
    public IEnumerable<IRegionOfInterestNode> RoiNodes => InternalItems.Cast<IRegionOfInterestNode>().Concat(InternalLinks);

    /// <summary>
    /// The lowest number used neither by a drawn region nor by a disabled one.
    /// </summary>
    public int NextRoiNumber
    {
        get
        {
            // Numbers from the configuration count as well as those of drawn nodes, so a
            // configured region that is not drawn keeps its number. For example, used numbers {1,
            // 2, 4} give 3, and none at all gives 1.
            var used = RoiNodes.Select(n => n.Number).Concat(RoiConfiguration.Rois.Select(r => r.Number));
            if (_disabledRoiConfiguration != null)
                used = used.Concat(_disabledRoiConfiguration.Rois.Select(r => r.Number));
            var numbers = used.ToHashSet();
            var number = 1;
            while (numbers.Contains(number))
                number++;
            return number;
        }
    }

    public RoiSettings RoiSettings
    {
        get => _roiSettings;
        set
        {
            // Every node is recoloured. The detector node keeps the detector colour when one is
            // set.
            _roiSettings = value;
            foreach (var node in RoiNodes)
                SetBorderColor(node);
        }
    }

    public Brush DetectorROIColor
    {
        get => _detectorRoiColor;
        set
        {
            _detectorRoiColor = value;
            // Only the first node whose display name starts with "SDS" is recoloured.
            var detectorNode = GetSDSRoiNode();
            if (detectorNode != null)
                SetBorderColor(detectorNode);
        }
    }

    /// <summary>
    /// Adds the node unless a node of the same region is drawn already.
    /// </summary>
    public bool AddRoi(IRegionOfInterestNode roiNode)
    {
        // The Id check spans both items and links, so a region cannot be drawn twice.
        if (RoiNodes.Any(n => n.Id == roiNode.Id))
            return false;
        SetBorderColor(roiNode);
        // Any node that is not a connection is cast to a shape; another node type throws
        // InvalidCastException.
        if (roiNode is RegionOfInterestConnection connection)
            AddLink(connection);
        else
            AddNode((RegionOfInterestShape)roiNode);
        return true;
    }

    public void RemoveRoi(RegionOfInterest roi)
    {
        // ToList takes a snapshot because removing a node changes the collections that RoiNodes
        // enumerates.
        foreach (var node in RoiNodes.Where(n => n.Id == roi.Id).ToList())
        {
            if (node is RegionOfInterestConnection connection)
                RemoveLink(connection);
            else
                RemoveItem((RegionOfInterestShape)node);
        }
    }

    public void UpdateRoi(RegionOfInterest roi)
    {
        // Nodes are updated in place, so the live sequence can be enumerated directly.
        foreach (var node in RoiNodes.Where(n => n.Id == roi.Id))
        {
            if (node is RegionOfInterestConnection connection)
                connection.UpdateFromRoi();
            else
                ((RegionOfInterestShape)node).UpdateFromRoi();
        }
    }

    public IRegionOfInterestNode GetSDSRoiNode()
    {
        // A node with a null display name never matches.
        return RoiNodes.FirstOrDefault(n => n.DisplayName?.StartsWith(DetectorRoiPrefix) == true);
    }

    public void SetSDSRoiNodeIsAllowedToDelete(bool isAllowedToDelete)
    {
        // Only a detector drawn as a shape has this flag; a detector drawn as a connection is left
        // unchanged.
        if (GetSDSRoiNode() is RegionOfInterestShape detectorShape)
            detectorShape.IsRoiAllowedToDelete = isAllowedToDelete;
    }

    public void Dispose()
    {
        InternalItems.Clear();
        InternalLinks.Clear();
    }

    private void SetBorderColor(IRegionOfInterestNode node)
    {
        // The detector colour wins only when it is set. If both the detector colour and the
        // settings are null, the border stays as it was. Each node gets its own SolidColorBrush.
        if (_detectorRoiColor != null && node.DisplayName?.StartsWith(DetectorRoiPrefix) == true)
            node.BorderColor = _detectorRoiColor;
        else if (_roiSettings != null)
            node.BorderColor = new SolidColorBrush(_roiSettings.DisplayColor);
    }
}
