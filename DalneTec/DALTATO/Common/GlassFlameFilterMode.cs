namespace DalneTec.DALTATO.Common
{
  /// <summary>
  /// An Enum describing the filter mode
  /// </summary>
  public enum GlassFlameFilterMode
  {
    /// <summary>
    /// Pixel is zero and is the default. Frame is one.
    /// </summary>
    Pixel = 0, Frame = 1
  }
}
