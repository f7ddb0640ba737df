namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An Enum describing the LS2HD Exposure Mode
    /// </summary>
    public enum ExposureMode
    {
        /// <summary>
        /// Auto is zero and is therefore the default for an unset value.
        /// </summary>
        Auto = 0,
        Manual = 1
    }
}
