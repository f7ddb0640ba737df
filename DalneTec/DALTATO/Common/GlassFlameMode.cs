namespace DalneTec.DALTATO.Common
{

    /// <summary>
    /// An Enum describing the Glass Mode
    /// </summary>
    public enum GlassFlameMode
    {
        /// <summary>
        /// Alternating is zero and is therefore the default for an unset value.
        /// </summary>
        Alternating = 0,
        Continuous = 1
    }
}
