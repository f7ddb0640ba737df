namespace DalneTec.Processors.Logging
{
    /// <summary>
    /// This class is used transfer data from LogProcessChangedEvent
    /// </summary>
    public class ProcessConfigurationChangedEventArgs
    {
        /// <summary>
        /// Carries the affected log process and the kind of change.
        /// </summary>
        public ProcessConfigurationChangedEventArgs(LogProcessBase logProcess, ProcessChangeType processChangeType)
        {
            LogProcess = logProcess;
            ProcessChangeType = processChangeType;
        }

        public LogProcessBase LogProcess { get; }
        public ProcessChangeType ProcessChangeType { get; }
    }
}
