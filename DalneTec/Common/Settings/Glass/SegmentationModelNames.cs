/*
 * A single segmentation model name, valued 0, whose display text is held in a Description
 * attribute.
 */
using System.ComponentModel;

namespace DalneTec.Common.Settings.Glass;

public enum SegmentationModelNames
{
    [Description("TRADITIONAL MODEL")]
    TRADITIONAL_MODEL = 0
}
