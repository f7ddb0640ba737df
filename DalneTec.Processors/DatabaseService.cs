/*
 * Thin pass-through that hands a storage type name to DataLoggerDBFactory and returns its database
 * or file-system logger.
 */
using DalneTec.Common.Logging;
using DalneTec.DataLoggers;

namespace DalneTec.Processors
{
    public class DataBaseService
    {
        public IDatabase GetLoggingDBInstance(string dbType)
        {
            return DataLoggerDBFactory.GetLoggingDBInstance(dbType);
        }
        public IFileSystem GetLoggingFileInstance(string dbType)
        {
            return DataLoggerDBFactory.GetLoggingFileInstance(dbType);
        }

    }
}
