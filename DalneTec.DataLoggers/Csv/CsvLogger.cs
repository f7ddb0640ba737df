/*
 * Stores data tags as delimited text files under a log directory and reads them back, using the
 * current culture's list separator. Initialize must run first so the separator and base settings
 * are in place. Log lets one writer in at a time through _fileLock. It runs the base housekeeping
 * (archiving at the disk limit, waiting for the file, rolling, auto-archiving) before the
 * overridable WriteDelimited appends the lines. Query and QueryWithFilter read every file in the
 * directory, oldest first, and send errors to the error log.
 */
using DalneTec.Common.Logging;
using DalneTec.Common.Model;
using DalneTec.Common.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DalneTec.Common;

namespace DalneTec.DataLoggers.Csv
{
    public class CsvLogger : DataLoggerBase, IFileSystem, IDataLogger
    {
        public void Initialize(LogSettings logSettings)
        {
            // The separator is, for example, ',' under en-US and ';' under many European cultures,
            // and the query methods parse with the same value.
            _separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            InitializeBase(logSettings);
        }

        public void Log(Queue<DataTag> tags)
        {
            lock (_fileLock)
            {
                // An empty queue returns before any archiving or rolling takes place.
                if (!tags.Any())
                {
                    return;
                }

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

        public IEnumerable<DataTag> Query(
            DateTime dtFrom,
            DateTime dtTo)
        {
            List<DataTag> results = new List<DataTag>();

            try
            {
                DirectoryInfo directory = new DirectoryInfo(_logPath);
                // Ordering by UTC creation time returns records from older files before records
                // from newer ones.
                IOrderedEnumerable<FileInfo> files = directory.GetFiles()
                    .OrderBy(x => x.CreationTimeUtc);

                foreach (FileInfo file in files)
                {
                    results.AddRange(ReadDelimitedFile(_separator, file, dtFrom, dtTo));
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(),
                    "Error in querying data from file", ex);
            }

            // If an exception occurs partway, the records already gathered from earlier files are
            // still returned.
            return results;
        }

        public IEnumerable<DataTag> QueryWithFilter(
            DateTime dtFrom,
            DateTime dtTo,
            IEnumerable<TagId> tagIds)
        {
            List<DataTag> results = new List<DataTag>();

            try
            {
                DirectoryInfo directory = new DirectoryInfo(_logPath);
                IOrderedEnumerable<FileInfo> files = directory.GetFiles().OrderBy(x => x.CreationTimeUtc);
                // Each record's TagId string is matched against these names. An empty list yields
                // no records, and a null list throws inside the try, so the method returns an
                // empty result.
                List<string> tagNames = tagIds.Select(x => x.ToString()).ToList();

                foreach (FileInfo file in files)
                {
                    results.AddRange(ReadDelimitedFile(_separator, file, dtFrom, dtTo).Where(t => tagNames.Contains(t.TagId)));
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(),
                    "Error in querying data from file", ex);
            }

            return results;
        }

       
        /// <summary>
        /// Lets callers trigger archiving directly, outside the checks that Log makes.
        /// </summary>
        public void Archive()
        {
            ArchiveFiles();
        }
    }
}
