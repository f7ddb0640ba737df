namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Enum describing the various frame correction limits
    /// </summary>
    public enum FrameCorrectionLimit
    {
        /// <summary>
        /// Above is zero and is therefore the default for an unset value.
        /// </summary>
        Above = 0,
        Below = 1
    }
}
