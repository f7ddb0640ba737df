/*
 * Lists the two image types, PNG and IMGX, as plain values.
 */
namespace DalneTec.UI.Wpf.ViewModels.Glass;

public enum ImageType
{
    PNG,
    IMGX
}
