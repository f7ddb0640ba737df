namespace DalneTec.Common
{
    /// <summary>
    /// Text formats shared by displays, logs and exports.
    /// </summary>
    public static class Formats
    {
        public const string DisplayTimeMillisecond = "HH:mm:ss.fff";
        public const string DisplayDateTimeLong = "yyyy-MM-dd HH:mm:ss.fff";
    }
}
