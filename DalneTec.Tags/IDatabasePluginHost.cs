/*
 * Declares IDatabaseOperation, which exposes a database type string, and IDatabasePluginHost,
 * which hands out loggers and recording stores by that string; the time-based strategy calls Run
 * before GetLoggingInstance.
 */
using DalneTec.Common.Settings;
namespace DalneTec.Tags
{
    public interface IDatabaseOperation
    {
        string DBType
        {
            get;
        }
    }

    public interface IDatabasePluginHost
    {
        void Run();

        IDataLogger GetLoggingInstance(string DBType);

        IDataLogger GetLoggingInstance(string DBType, DataLogSettings dataLogSettings);

        IDataLogger GetLoggingInstance(string DBType, LogSettings logSettings);

        IRecordingDB GetRecordingInstance(string DBType);

      

    }
}
