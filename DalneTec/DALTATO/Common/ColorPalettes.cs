namespace DalneTec.DALTATO.Common {

  /// <summary>
  /// Identifies the colour palettes.
  /// </summary>
  public enum ColorPalettes {
    /// <summary>
    /// Names count from one and values from zero: Palette1 is 0 and Palette6 is 5.
    /// </summary>
    Palette1 = 0,
    Palette2 = 1,
    Palette3 = 2,
    Palette4 = 3,
    Palette5 = 4,
    Palette6 = 5
  };

}
