namespace DalneTec.Devices.System5.Api.Settings
{
    /// <summary>
    /// The lowest and highest emissivity a System5 accepts, each with a flag saying whether the
    /// limit is in force.
    /// </summary>
    public class EmissivitySettings
    {
        public EmissivitySettings(bool isLowLimit, bool isHighLimit, double lowLimit, double highLimit)
        {
            IsLowLimit = isLowLimit;
            IsHighLimit = isHighLimit;
            LowLimit = lowLimit;
            HighLimit = highLimit;
        }

        public bool IsLowLimit { get; }

        public bool IsHighLimit { get; }

        public double LowLimit { get; }

        public double HighLimit { get; }
    }
}
