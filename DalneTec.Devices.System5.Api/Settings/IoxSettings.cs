namespace DalneTec.Devices.System5.Api.Settings
{
    /// <summary>
    /// Settings of the IOX extension module: command input and output modes and the milliamp
    /// ranges of its analogue input and output. A struct, so a view that holds one before its
    /// first read sees zeros rather than null.
    /// </summary>
    public struct IoxSettings
    {
        public IoxSettings(short inputMode, short outputMode, short maInLow, short maInHigh, short maOutLow, short maOutHigh)
        {
            InputMode = inputMode;
            OutputMode = outputMode;
            MaInLow = maInLow;
            MaInHigh = maInHigh;
            MaOutLow = maOutLow;
            MaOutHigh = maOutHigh;
        }

        public short InputMode { get; }

        public short OutputMode { get; }

        public short MaInLow { get; }

        public short MaInHigh { get; }

        public short MaOutLow { get; }

        public short MaOutHigh { get; }
    }
}
