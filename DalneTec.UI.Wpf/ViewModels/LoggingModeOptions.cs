namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// A conditional logging mode offered by the recording settings: a configured trigger and its number.
    /// </summary>
    public class LoggingModeOptions
    {
        public int LoggingModeNumber { get; set; }

        public string LoggingModeName { get; set; }
    }
}
