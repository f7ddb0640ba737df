namespace DalneTec.DALTATO.Common
{
    using DalneTec.Common.Settings;

    /// <summary>
    /// Describes behavioural requirements for a logging strategy
    /// </summary>
    public interface IDataLoggingStrategy
    {
        /// <summary>
        ///  Start the logging process.
        /// </summary>
        void StartLogging();

        /// <summary>
        /// Configures the logging strategy based on the supplied configuration
        /// </summary>
        void DataLoggingStrategy(LoggingGroupConfiguration log);

        /// <summary>
        /// Stops the logging process.
        /// </summary>
        void StopLogging();

        /// <summary>
        /// Indicates if the log is currently active
        /// </summary>
        bool IsLogging { get; }

        /// <summary>
        /// Allows the user to edit the log settings.
        /// </summary>
        void EditLogging();

        /// <summary>
        /// Allows the user to remove the log settings.
        /// </summary>
        void RemoveLogging();
    }
}
