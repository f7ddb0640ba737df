/*
 * Themes: Light is pinned at 0 and Dark is 1.
 */
namespace DalneTec.Common.Enumerations;

public enum ThemeStyle
{
    Light = 0,
    Dark
}
