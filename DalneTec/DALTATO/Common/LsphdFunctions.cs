namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An Enum describing the possible LSPHD Functions
    /// </summary>
    public enum LsphdFunctions
    {
        /// <summary>
        /// Off is zero and is therefore the default for an unset value.
        /// </summary>
        Off = 0,
        Min = 1,
        Average = 2,
        Peak = 3,
        Quantile = 4,
        AvgThreshold = 5,
        MaxMin = 6
    }
}
