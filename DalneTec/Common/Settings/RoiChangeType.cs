/*
 * Kinds of ROI change: add, remove or change.
 */
namespace DalneTec.Common.Settings;

public enum RoiChangeType
{
    Add,
    Remove,
    Change
}
