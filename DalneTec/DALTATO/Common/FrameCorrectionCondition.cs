namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Enum describing the various frame correction conditions
    /// </summary>
    public enum FrameCorrectionCondition
    {
        /// <summary>
        /// Include is zero and is therefore the default for an unset value.
        /// </summary>
        Include = 0,
        Ignore = 1
    }
}
