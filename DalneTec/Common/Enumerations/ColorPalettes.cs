namespace DalneTec.Common.Enumerations;

/// <summary>
/// Values start at zero, so Palette1 is the default. Each of the first five members covers a normal
/// and an inverted palette, so whether the inverted one is shown must be carried outside this
/// value.
/// </summary>
public enum ColorPalettes
{
    /// <summary>
    /// Internal identification of the system selectable palette defining Ironbow and Inverted Ironbow palettes. Not to be confused with pre-recorded colour palette files.
    /// </summary>
    Palette1 = 0x00,


    /// <summary>
    /// Internal identification of the system selectable palette defining Gray Scale and Inverted Gray Scale palettes. Not to be confused with pre-recorded colour palette files.
    /// </summary>
    Palette2 = 0x01,

    /// <summary>
    /// Internal identification of the system selectable palette defining White Hot and Black Hot palettes. Not to be confused with pre-recorded colour palette files.
    /// </summary>
    Palette3 = 0x02,

    /// <summary>
    /// Internal identification of the system selectable palette defining Red Hot and Inverted Red Hot palettes. Not to be confused with pre-recorded colour palette files.
    /// </summary>
    Palette4 = 0x03,

    /// <summary>
    /// Internal identification of the system selectable palette defining Cool and Inverted Cool palettes. Not to be confused with pre-recorded colour palette files.
    /// </summary>
    Palette5 = 0x04,

    /// <summary>
    /// User defined palette. Not to be confused with recorded colour pallette files.
    /// </summary>
    Palette6 = 0x05
}
