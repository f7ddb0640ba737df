/*
 * Lists five frame image formats as plain values with no localized descriptions.
 */
namespace DalneTec.UI.Wpf.Enums;

public enum FrameImageFormat
{
    JPEG,
    PNG,
    BMP,
    CSV,
    IMGX
}
