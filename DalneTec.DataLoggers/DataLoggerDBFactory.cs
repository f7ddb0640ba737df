/*
 * Maps a type string to a logger instance: "SQLServer" gives a database logger, and "XML", "CSV",
 * "TSV" and "AlarmCSV" give file loggers. Matching is exact and case-sensitive, and any other
 * string, including null, returns null, so callers must check the result before using it.
 */
using DalneTec.Common.Logging;
using DalneTec.DataLoggers.SqlServer;

namespace DalneTec.DataLoggers
{
    /// <summary>
    /// factory to get datalogger instance.
    /// </summary>
    public static class DataLoggerDBFactory
    {
        /// <summary>
        /// Only the exact string "SQLServer" produces a logger; "sqlserver" or "SqlServer" returns
        /// null.
        /// </summary>
        public static IDatabase GetLoggingDBInstance(string type)
        {
            IDatabase logger = null;
            if (type == "SQLServer")
            {
                logger = new SqlServerLogger();
            }
            return logger;
        }
        /// <summary>
        /// get logger intance.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static IFileSystem GetLoggingFileInstance(string type)
        {
            IFileSystem logger = null;
            if (type == "XML")
            {
                logger = new Xml.XmlLogger();
            }
            else if (type == "CSV")
            {
                logger = new Csv.CsvLogger();
            }
            else if (type == "TSV")
            {
                logger = new Tsv.TsvLogger();
            }
            else if (type == "AlarmCSV")
            {
                logger = new Csv.AlarmCsvLogger();
            }
            return logger;
        }
    }
}
