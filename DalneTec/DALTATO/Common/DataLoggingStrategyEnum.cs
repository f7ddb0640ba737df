namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Identifies the possible logging strategy types.
    /// </summary>
    public enum DataLoggingStrategyEnum
    {
        /// <summary>
        /// Values are implicit: AllData 0, TimeBased 1, Conditional 2. Add new members only at the
        /// end.
        /// </summary>
        AllData, // all samples will be logged
        TimeBased,
        Conditional,
    }
}
