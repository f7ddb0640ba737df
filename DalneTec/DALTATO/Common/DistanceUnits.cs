namespace DalneTec.DALTATO.Common {

  /// <summary>
  /// Enum containing the distance units options.
  /// </summary>
  public enum DistanceUnits {
    /// <summary>
    /// Metres is zero and is therefore the default for an unset value.
    /// </summary>
    Metres = 0,
    Feet = 1,
    Inches = 2
  };

}
