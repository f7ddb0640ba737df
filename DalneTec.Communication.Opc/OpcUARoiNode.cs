/*
 * Builds the folder for one region of interest with seven read-only variables. Maximum, mean and
 * minimum temperatures are doubles that start at 0.0, and the four alarm and warning statuses are
 * bools that start false.
 */
using DalneTec.Common.Roi;
using Opc.UaFx;

namespace DalneTec.Communication.Opc;

internal class OpcUARoiNode
{
    private readonly OpcFolderNode _rootNode;
    private readonly RegionOfInterest _roi;

    /// <summary>
    /// The folder is named by DisplayName, which RemoveRoiNode looks up, and is attached under the
    /// given Rois folder.
    /// </summary>
    public OpcUARoiNode(OpcFolderNode? roisFolderNode, RegionOfInterest roi)
    {
        _roi = roi;
        _rootNode = new OpcFolderNode(roisFolderNode, _roi.DisplayName);
    }

    /// <summary>
    /// Each variable is attached to the folder through its parent argument, which is why the
    /// instances are discarded here. Every variable is named by the string of its TagId and carries
    /// that TagId in Tag, which the node manager's pair removal and write handling read. The folder
    /// is returned unpublished, and the caller adds it.
    /// </summary>
    public IOpcNode CreateRoiNodes()
    {
        // -------------- Measurements ------------------
        // ------ Max -------------
        _ = new OpcDataVariableNode<double>(_rootNode, _roi.MaxTagId.ToString(), 0.0)
        { Tag = _roi.MaxTagId, AccessLevel = OpcAccessLevel.CurrentRead, Description = "Current roi maximum temperature" };

        // ------ Mean -------------
        _ = new OpcDataVariableNode<double>(_rootNode, _roi.MeanTagId.ToString(), 0.0)
        { Tag = _roi.MeanTagId, AccessLevel = OpcAccessLevel.CurrentRead, Description = "Current roi mean temperature" };

        // ------ Min -------------
        _ = new OpcDataVariableNode<double>(_rootNode, _roi.MinTagId.ToString(), 0.0)
        { Tag = _roi.MinTagId, AccessLevel = OpcAccessLevel.CurrentRead, Description = "Current roi minimum temperature" };

        // ------ High alarm limit -------------
        _ = new OpcDataVariableNode<bool>(_rootNode, _roi.HighAlarmTagId.ToString(), false)
        { Tag = _roi.HighAlarmTagId, AccessLevel = OpcAccessLevel.CurrentRead, Description = "Roi high alarm status value" };

        // ------ High warning limit -------------
        _ = new OpcDataVariableNode<bool>(_rootNode, _roi.HighWarningTagId.ToString(), false)
        { Tag = _roi.HighWarningTagId, AccessLevel = OpcAccessLevel.CurrentRead, Description = "Roi high warning status value" };

        // ------ Low warning limit -------------
        _ = new OpcDataVariableNode<bool>(_rootNode, _roi.LowWarningTagId.ToString(), false)
        { Tag = _roi.LowWarningTagId, AccessLevel = OpcAccessLevel.CurrentRead, Description = "Roi low warning status value" };

        // ------ Low alarm limit -------------
        _ = new OpcDataVariableNode<bool>(_rootNode, _roi.LowAlarmTagId.ToString(), false)
        { Tag = _roi.LowAlarmTagId, AccessLevel = OpcAccessLevel.CurrentRead, Description = "Roi low alarm status value" };

        return _rootNode;
    }
}
