namespace DalneTec.DALTATO.Common {

  /// <summary>
  /// Identifies the background mode.
  /// </summary>
  public enum BackgroundMode {
    /// <summary>
    /// Off is zero and is therefore the default for an unset value.
    /// </summary>
    Off = 0,
    Internal = 1,
    Comms = 2,
    IO = 3
  };

}
