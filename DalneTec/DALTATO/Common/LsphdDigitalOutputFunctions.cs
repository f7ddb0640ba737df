namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An enum describing the functions for an LSPHD D Output
    /// </summary>
    public enum LsphdDigitalOutputFunctions
    {
        /// <summary>
        /// ZoneAlarm is zero and is therefore the default for an unset value.
        /// </summary>
        ZoneAlarm = 0,
        AmbientHiAlarm = 1,
        AmbientHiWarning = 2,
        AmbientLowWarning = 3,
        ProductTrigger = 4,
        CommsOutput = 5,
        ProductAlarm = 6
    }
}
