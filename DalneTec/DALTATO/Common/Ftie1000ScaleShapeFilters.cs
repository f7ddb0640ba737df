namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Enum containing FTI/EA scaling filters.
    /// </summary>
    public enum Ftie1000ScaleShapeFilters
    {
        /// <summary>
        /// Standard is zero and is therefore the default for an unset value.
        /// </summary>
        Standard = 0,
        Borescope = 1
    }
}
