namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Enum describing the flame direction
    /// </summary>
    public enum GlassFlameDirection
    {
        /// <summary>
        /// None is zero and is therefore the default for an unset value.
        /// </summary>
        None = 0,
        Left = 1,
        Right = 2
    }
}
