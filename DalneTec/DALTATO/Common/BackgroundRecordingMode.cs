namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Enum with all available background recording modes.
    /// </summary>
    public enum BackgroundRecordingMode
    {
        /// <summary>
        /// Manual is zero and is therefore the default for an unset value.
        /// </summary>
        Manual = 0,
        Triggered = 1,
        Continuous = 2,
        Signal = 3
    }
}
