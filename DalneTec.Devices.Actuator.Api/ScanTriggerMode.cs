namespace DalneTec.Devices.Actuator.Api
{
    /// <summary>
    /// Scan trigger mode
    /// </summary>
    public enum ScanTriggerMode
    {
        /// <summary>
        /// Manual
        /// </summary>
        Manual,

        /// <summary>
        /// Threshold
        /// </summary>
        Threshold,

        /// <summary>
        /// Interval
        /// </summary>
        Interval
    }
}
