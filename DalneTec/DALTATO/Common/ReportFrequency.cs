namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An Enum representing the report frequency
    /// </summary>
    public enum ReportFrequency
    {
        /// <summary>
        /// Daily is zero and is therefore the default for an unset value.
        /// </summary>
        Daily = 0,
        Weekly = 1,
        Monthly = 2
    }

}
