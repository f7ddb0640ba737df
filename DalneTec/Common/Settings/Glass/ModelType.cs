/*
 * Three model types numbered from 1, so a default 0 matches none of them.
 */
namespace DalneTec.Common.Settings.Glass;

public enum ModelType
{
    Unet = 1,
    YOLOv8,
    Classification,
}
