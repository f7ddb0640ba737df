/*
 * Writes data tags to tab-separated files and reads them back by time range, relying on
 * DataLoggerBase for paths, rolling, archiving and delimited parsing. Log works under the shared
 * file lock. It archives when the disk limit is reached, waits for the file, rolls and
 * auto-archives, and only then writes, so each batch goes to the current file. Queries scan every
 * file in the log folder, oldest first, and return what they gathered even if one step fails.
 */
using DalneTec.Common;
using DalneTec.Common.Logging;
using DalneTec.Common.Model;
using DalneTec.Common.Settings;

namespace DalneTec.DataLoggers.Tsv
{
    public class TsvLogger : DataLoggerBase, IFileSystem
    {
        /// <summary>
        /// Initialize.
        /// </summary>
        /// <param name="logSettings"></param>
        public void Initialize(LogSettings logSettings)
        {
            // The tab is stored once and passed to both WriteDelimited and ReadDelimitedFile, so
            // written and queried files use the same delimiter.
            _separator = "\t";
            InitializeBase(logSettings);
        }

        /// <summary>
        /// Log data.
        /// </summary>
        /// <param name="tags"></param>
        public void Log(Queue<DataTag> tags)
        {
            lock (_fileLock)
            {
                // An empty queue returns before any archiving, rolling or file access takes place.
                if (!tags.Any())
                    return;

                if (IsDiskLimitReached)
                {
                    ArchiveFiles();
                }

                WaitForFile();

                RollFile(false);
                AutoArchive();

                WriteDelimited(tags, _separator);
            }
        }

        /// <summary>
        /// Query
        /// </summary>
        /// <param name="dtFrom"></param>
        /// <param name="dtTo"></param>
        /// <returns></returns>
        public IEnumerable<DataTag> Query(DateTime dtFrom, DateTime dtTo)
        {
            List<DataTag> tags = new List<DataTag>();
            try
            {
                // Files are read in creation-time order, so results come out oldest file first.
                // Any exception stops the scan, and the tags collected up to that point are still
                // returned.
                foreach (FileInfo logFile in new DirectoryInfo(_logPath).GetFiles().OrderBy(x => x.CreationTimeUtc))
                {
                    tags.AddRange(ReadDelimitedFile(_separator, logFile, dtFrom, dtTo));
                }

            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in querying data from file", ex, System.Reflection.MethodBase.GetCurrentMethod()!.Name);
            }

            return tags;
        }


        /// <summary>
        /// QueryWithFilter
        /// </summary>
        /// <param name="dtFrom"></param>
        /// <param name="dtTo"></param>
        /// <param name="tagIds"></param>
        /// <returns></returns>
        public IEnumerable<DataTag> QueryWithFilter(DateTime dtFrom, DateTime dtTo, IEnumerable<TagId> tagIds)
        {
            List<DataTag> tags = new List<DataTag>();
            try
            {
                var logFiles = new DirectoryInfo(_logPath).GetFiles().OrderBy(x => x.CreationTimeUtc);
                // Each tag's TagId string is compared with TagId.ToString() of the requested ids,
                // so both must use the same text form. An empty tagIds gives an empty result.
                List<string> tagNames = tagIds.Select(x => x.ToString()).ToList();
                foreach (FileInfo logFile in logFiles)
                {
                    tags.AddRange(ReadDelimitedFile(_separator, logFile, dtFrom, dtTo)
                        .Where(t => tagNames.Contains(t.TagId)));
                }

            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in querying data from file", ex, System.Reflection.MethodBase.GetCurrentMethod()!.Name);
            }

            return tags;
        }

        /// <summary>
        /// Archive
        /// </summary>
        public void Archive()
        {
            ArchiveFiles();
        }

    }
}
