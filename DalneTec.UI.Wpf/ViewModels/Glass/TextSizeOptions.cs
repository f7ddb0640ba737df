/*
 * Maps size names to fixed values from 10 to 16, in steps of 2.
 */
namespace DalneTec.UI.Wpf.ViewModels.Glass;
public enum TextSizeOptions
{
    Small = 10,
    Medium = 12,
    Large = 14,
    ExtraLarge = 16
}
