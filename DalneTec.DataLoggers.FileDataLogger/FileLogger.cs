/*
 * Writes batches of tag readings to rolling log files as XML, list-separated text or tab-separated
 * text, and reads them back for time-range queries; it is exported through MEF as the IDataLogger
 * named FileLogger. Initialize must run first, because it fixes the folder, the extension and the
 * live file path that every other method uses. Each Log call checks disk space, waits until the
 * file can be opened, rolls the file over on size, age or a header change, moves old files into an
 * Archive subfolder, and then drains the queue into the file. The query methods scan every file
 * directly in the log folder in creation order and keep readings from dtFrom up to, but not
 * including, dtTo. Writes and moves share one static lock across instances, and reads use a second
 * one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using DalneTec.Common;
using DalneTec.Common.Constant;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.DALTATO.Common;
using DalneTec.DALTATO.Common.EntityDataModel;
using DalneTec.Tags;
using CommonServiceLocator;
using TagDataContext = DalneTec.Common.Enumerations.TagDataContext;

namespace DalneTec.DataLoggers.FileDataLogger
{
    /// <summary>
    /// Registers the class for MEF composition under the IDataLogger contract with DBType metadata
    /// FileLogger, so a host can pick this logger by that key.
    /// </summary>
    [Export(typeof(IDataLogger))]
    [ExportMetadata("DBType", "FileLogger")]
    internal class FileLogger : IDataLogger
    {
        /// <summary>
        /// Base name of the live file, which adds a space and the start time, and of rolled files,
        /// which add a dash and the start and end times joined by two underscores.
        /// </summary>
        internal const string LogFileName = "LandData";
        /// <summary>
        /// Format of the date column in delimited rows. ReadDelimitedLine parses with the same
        /// pattern, so if this changes, existing rows no longer parse and are skipped.
        /// </summary>
        internal const string LogFileDatePattern = "yyyy-MM-dd";
        /// <summary>
        /// Static, so every instance in the process serializes file creation, header writes, record
        /// writes and moves on this one object.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Serializes readers in ReadDelimitedFile and ReadXmlFile. It is separate from _lock, so a
        /// query does not wait for a write in progress.
        /// </summary>
        private static volatile object _readLock = new object();
        /// <summary>
        /// Age in days, measured from the file's creation time, after which RollFile rolls the live
        /// file.
        /// </summary>
        private int _maxFileDuration = 1;
        private long _maxLogSizeBytes;
        /// <summary>
        /// IsDiskLimitReached uses this value as a percentage, and AutoArchive uses it as a number
        /// of days.
        /// </summary>
        private int _maxDiskUse = 100; //Percent
        /// <summary>
        /// Full path of the live file, set once per Initialize call. Rolled-over files are
        /// recreated under this same name, and each new initialization starts a new name.
        /// </summary>
        private string _filePath;
        private string _ext;
        /// <summary>
        /// The culture's list separator, for example a comma under en-US or a semicolon under
        /// de-DE. Reading uses the same value, so a CSV written under one culture may not split
        /// correctly under another.
        /// </summary>
        private string _csvSep;
        private bool _isStorageTypeChanged;
        /// <summary>
        /// Column order for delimited rows, copied from the settings in UpdateFileHeaders. It is
        /// filled only for the CSV and TSV types, and WriteDelimited needs it to be set.
        /// </summary>
        private List<TagId> _tagHeaders;
        private string _logPath;
        private string _archiveLogPath;
        private LogSettings _config;

        private Common.SettingsBase _settings;

        #region IDataLogger implementation
        /// <summary>
        /// Only records settings and computes names. No file is touched until the first Log call,
        /// whose RollFile creates the file through InitLogFile.
        /// </summary>
        public void Initialize(LogSettings logSettings)
        {
            _config = logSettings;
            _logPath = logSettings.LogStorageConfiguration.FilePath;
            // Archive folder under the log folder, joined with a backslash.
            _archiveLogPath = _logPath + @"\Archive\";
            // 100 MiB; RollFile rolls the live file once it grows larger than this.
            _maxLogSizeBytes = 100L * 1024 * 1024;
            // These settings supply the display temperature unit, which ReadValue converts to and
            // the unit column records.
            _settings = ServiceLocator.Current.GetInstance<Common.SettingsBase>();

            // Any type other than XML or CSV, including TSV, gets .txt and is written
            // tab-separated.
            switch (logSettings.LogStorageConfiguration.FileType)
            {
                case "XML":
                    _ext = ".xml";
                    break;
                case "CSV":
                    _ext = ".csv";
                    break;
                default:
                    _ext = ".txt";
                    break;
            }
            var sTimestamp = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
            _filePath = Path.Combine(logSettings.LogStorageConfiguration.FilePath, LogFileName + " " + sTimestamp + _ext);
            _csvSep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        }

        /// <summary>
        /// Creates the log folder and, for XML, a file holding only the declaration and an empty
        /// root element, then checks the delimited header. RollFile calls it when the live file is
        /// missing, so a new XML file always starts at the bare length that WriteXml looks for.
        /// </summary>
        private void InitLogFile()
        {
            try
            {
                var directory = new FileInfo(_filePath).Directory;
                if (!directory.Exists)
                {
                    directory.Create();
                }

                // The existence check stops an existing XML file's records from being overwritten
                // by a new empty root.
                if (_config.LogStorageConfiguration.FileType == "XML" && !File.Exists(_filePath))
                {
                    lock (_lock)
                    {
                        using (var s = new StreamWriter(_filePath))
                        {
                            s.Write("<?xml version=\"1.0\"?>\n");
                            s.WriteLine(
                                "<DALTATOLoggedData xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\n</DALTATOLoggedData>");
                        }

                        // Resetting the creation time makes RollFile's age limit count from now
                        // for this reused path.
                        File.SetCreationTime(_filePath, DateTime.Now);
                    }
                }

                UpdateFileHeaders();
            }
            catch (Exception ex)
            {
                // Failures are only logged. The next Log call tries again through RollFile if the
                // file is still missing.
                ErrorLogService.Error(GetType(), "Data Logger initialize file Error", ex, "InitLogFile");
            }
        }

        /// <summary>
        /// For CSV and TSV, compares the first line of the live file with headers built from the
        /// current tag list. A mismatch rolls the file, so one file never mixes column layouts, and
        /// a missing file gets the header as its first line. RollFile(true) moves the file away and
        /// calls InitLogFile again, which then finds no file and writes the header, so the
        /// recursion ends after one round.
        /// </summary>
        private void UpdateFileHeaders()
        {
            var logType = _config.LogStorageConfiguration.FileType;
            if (_isStorageTypeChanged)
            {
                _isStorageTypeChanged = false;
                switch (logType)
                {
                    case "XML":
                        _ext = ".xml";
                        break;
                    case "CSV":
                        _ext = ".csv";
                        break;
                    default:
                        _ext = ".txt";
                        break;
                }
                _filePath = Path.Combine(logType, LogFileName + _ext);
            }

            if (logType == "CSV" || logType == "TSV")
            {
                // The headers always follow the latest settings, so a changed tag list is caught
                // here.
                _tagHeaders = _config.TagIDs;
                var del = logType == "CSV" ? _csvSep : "\t";
                var headers = BuildHeaders(del);
                if (File.Exists(_filePath))
                {
                    try
                    {
                        string oldHeaders;
                        using (StreamReader s = new StreamReader(_filePath))
                        {
                            // Only the first line is compared. An empty file reads as null, which
                            // differs from any header and forces a roll.
                            oldHeaders = s.ReadLine();
                        }
                        if (headers != oldHeaders)
                        {
                            RollFile(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLogService.Error(GetType(), "Error reading log file", ex, "UpdateFileHeaders");
                    }
                }
                else
                {
                    WriteHeaders(headers);
                }
            }
        }

        /// <summary>
        /// Groups tag names under their device. With a comma separator, tags t1 and t2 of device A,
        /// and tag t1 of device B, it returns
        /// [Date],[Time],[Device],[t1],[t2],[Device],[t1],[Unit]. ReadDelimitedHeader strips the
        /// brackets, and ReadDelimitedLine relies on the names Date, Time, Device and Unit.
        /// </summary>
        private string BuildHeaders(string delimiter)
        {
            var deviceTags = new Dictionary<string, string>();
            foreach (var h in _tagHeaders)
            {
                if (!deviceTags.ContainsKey(h.DeviceName))
                {
                    deviceTags.Add(h.DeviceName, "[Device]");
                }
                deviceTags[h.DeviceName] += delimiter + "[" + h.TagName + "]";
            }
            var sb = new StringBuilder();
            sb.Append("[Date]");
            sb.Append(delimiter);
            sb.Append("[Time]");
            foreach (var v in deviceTags.Values)
            {
                sb.Append(delimiter);
                sb.Append(v);
            }
            sb.Append(delimiter);
            sb.Append("[Unit]");
            return sb.ToString();
        }

        /// <summary>
        /// Rolls the live file when forced, when it is larger than _maxLogSizeBytes, or when it is
        /// older than _maxFileDuration days. The file is renamed in the log folder to
        /// LandData-start__end, built from its creation and last write times, and a fresh file is
        /// then created at the same path. A missing file is simply created.
        /// </summary>
        private void RollFile(bool force)
        {
            if (!File.Exists(_filePath))
            {
                InitLogFile();
                return;
            }
            var f = new FileInfo(_filePath);
            try
            {
                var currentSize = f.Length;
                //limits reached resets the file
                if (force || currentSize > _maxLogSizeBytes || DateTime.Now.Subtract(f.CreationTime).TotalDays > _maxFileDuration)
                {
                    var start = f.CreationTime;
                    var end = f.LastWriteTime;
                    // Rolled files stay in the log folder, so Query keeps reading them until they
                    // are moved into Archive.
                    var storeTo = Path.Combine(_logPath, LogFileName + "-" + start.ToString(Constants.DateTimeFileFormat, CultureInfo.InvariantCulture)
                                                                    + "__" + end.ToString(Constants.DateTimeFileFormat, CultureInfo.InvariantCulture) + _ext);
                    MoveFile(_filePath, storeTo);
                    InitLogFile();
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in storing the file", ex, "RollFile");
            }
        }

        /// <summary>
        /// Appends the header line. It runs only when the file does not exist yet, so the header
        /// becomes the first line, and the creation time is reset for the age check.
        /// </summary>
        private void WriteHeaders(string headers)
        {
            try
            {
                using (var s = new StreamWriter(_filePath, true))
                {
                    lock (_lock)
                    {
                        s.WriteLine(headers);
                    }
                }
                File.SetCreationTime(_filePath, DateTime.Now);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in write to file", ex, "WriteHeaders");
            }
        }

        /// <summary>
        /// Moves a file, creating the target folder and avoiding name clashes. If the target
        /// exists, it tries the original name with 0, then 1, up to 10 appended before the
        /// extension, each time built from the original name, so x.csv becomes x0.csv and then
        /// x1.csv, never x01.csv. If the last of these names also exists, File.Move throws and the
        /// caller's catch logs it. A missing source returns silently.
        /// </summary>
        private void MoveFile(string currentFile, string newFile)
        {
            if (!File.Exists(currentFile))
            {
                return;
            }
            var directory = new FileInfo(newFile).Directory;
            if (!directory.Exists)
            {
                directory.Create();
            }
            var destFile = newFile;
            for (var cnt = 0; File.Exists(destFile) && cnt <= 10; cnt++)
            {
                var fi = new FileInfo(newFile);
                var name = Path.GetFileNameWithoutExtension(fi.Name) + cnt;
                destFile = Path.Combine(fi.DirectoryName, name + _ext);
            }

            newFile = destFile;

            lock (_lock)
            {
                File.Move(currentFile, newFile);
            }
        }

        /// <summary>
        /// Writes one batch and drains the queue, so the caller gets it back empty. An empty queue
        /// returns before any disk check. The order of steps frees space first, then rolls the file
        /// before the batch is written, so the batch goes into the file that is current after
        /// rolling.
        /// </summary>
        public void Log(Queue<DataTag> tags)
        {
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
            WriteToFile(tags);
        }

        /// <summary>
        /// True when free space drops below the share of the drive that _maxDiskUse leaves unused.
        /// On a 500 GB drive with a value of 80, the limit is 500 minus 400, or 100 GB of free
        /// space. The drive checked is the one holding the live file.
        /// </summary>
        private bool IsDiskLimitReached
        {
            get
            {
                var driveInfo = new DriveInfo(Path.GetPathRoot(_filePath));
                var limitBytes = driveInfo.TotalSize - (driveInfo.TotalSize * _maxDiskUse / 100);
                return driveInfo.AvailableFreeSpace < limitBytes;
            }
        }

        /// <summary>
        /// Moves every file in the log folder that has the live file's extension into the Archive
        /// subfolder, except the live file itself. Files with other extensions stay where they are.
        /// </summary>
        private void ArchiveFiles()
        {
            try
            {
                var currentFile = new FileInfo(_filePath);
                var directory = new DirectoryInfo(_logPath);
                var files = directory.GetFiles("*" + currentFile.Extension).OrderBy(p => p.CreationTime); ;
                foreach (var file in files)
                {
                    if (file.Name != currentFile.Name)
                    {
                        MoveFile(file.FullName, Path.Combine(_archiveLogPath, file.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in archiving files to archive folder", ex, "ArchiveFiles");
            }
        }

        /// <summary>
        /// Polls until the live file can be opened for read and write while other processes may
        /// only read it. It makes up to eleven attempts with half a second between them, about five
        /// seconds in all. A missing file counts as acquired. It reads one byte and closes the file
        /// at once, so it holds no lock afterwards.
        /// </summary>
        private bool WaitForFile()
        {
            var acquired = true;
            var curFile = _filePath;
            var count = 0;
            while (true)
            {
                count++;
                try
                {
                    if (File.Exists(curFile))
                    {
                        using (var fs = new FileStream(curFile, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 100))
                        {
                            fs.ReadByte();
                            break;
                        }
                    }
                    acquired = true;
                    break;
                }
                catch (Exception ex)
                {
                    ErrorLogService.Error(GetType(), "WaitForFile " + curFile + " failed to get an exclusive lock", ex, "WaitForFile");
                    if (count > 10)
                    {
                        ErrorLogService.Error(GetType(), "WaitForFile " + curFile + " giving up after 10 tries.", ex, "WaitForFile");
                        acquired = false;
                        break;
                    }
                    Thread.Sleep(500);
                }
            }
            return acquired;
        }

        /// <summary>
        /// Moves files from the log folder into Archive once their creation time is at least
        /// _maxDiskUse days old; with the value 100, a rolled file stays queryable for 100 days.
        /// Unlike ArchiveFiles, it does not filter by extension.
        /// </summary>
        private void AutoArchive()
        {
            try
            {
                var currentFile = new FileInfo(_filePath).Name;
                var directory = new DirectoryInfo(_logPath);
                var files = directory.GetFiles().OrderBy(p => p.CreationTime);
                foreach (var file in files)
                {
                    if (file.Name != currentFile)
                    {
                        if (file.CreationTime <= DateTime.Now.AddDays(-_maxDiskUse))
                        {
                            MoveFile(file.FullName, Path.Combine(_archiveLogPath, file.Name));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in checking for auto archive", ex, "AutoArchive");
            }
        }

        /// <summary>
        /// Chooses the writer from the configured type at write time. Any type other than XML or
        /// CSV is written tab-separated, matching the .txt extension chosen in Initialize.
        /// </summary>
        private void WriteToFile(Queue<DataTag> tags)
        {
            switch (_config.LogStorageConfiguration.FileType)
            {
                case "XML":
                    WriteXml(tags);
                    break;
                case "CSV":
                    WriteDelimited(tags, _csvSep);
                    break;
                default:
                    WriteDelimited(tags, "\t");
                    break;
            }
        }

        /// <summary>
        /// Inserts each record before the closing root tag by rewinding over that tag and writing
        /// the record followed by a new closing tag. The file is therefore a complete XML document
        /// after every record, and each record sits on its own line, which ReadXmlLine depends on.
        /// </summary>
        private void WriteXml(Queue<DataTag> tags)
        {
            try
            {
                // FileMode.Open requires the file that InitLogFile created, and FileShare.Read
                // lets queries read while records are being written.
                using (var stream = File.Open(_filePath, FileMode.Open, FileAccess.Write, FileShare.Read))
                {
                    lock (_lock)
                    {
                        // The rewind of the line break after the closing tag applies only to the
                        // first record of this call, and only while the file still has its bare
                        // header (161 characters and a line break). Without the flag, a
                        // second record written before the length changes on disk would rewind too
                        // far and overwrite data.
                        var firstWriteToEmptyFile = true;
                        while (tags.Count > 0)
                        {
                            var fi = new FileInfo(_filePath);
                            //seek to end of file and overwrite the closing root tag
                            if (fi.Length == 161 + Environment.NewLine.Length && firstWriteToEmptyFile)
                            {
                                stream.Position = stream.Length - 20 - Environment.NewLine.Length;
                                firstWriteToEmptyFile = false;
                            }
                            else
                            {
                                // Every record appends "\n</DALTATOLoggedData>" with no trailing
                                // newline. Rewinding the 20 bytes of the closing tag puts the next
                                // record after the previous one's line break, each on its own
                                // line, so the reader can parse the file line by line.
                                stream.Position = stream.Length - 20;
                            }
                            var item = tags.Dequeue();
                            if (item != null)
                            {
                                var id = TagId.TagIdFromString(item.TagId);
                                // Time is stored in UTC round-trip format, the first format
                                // ParseXmlDateTime tries.
                                var node = new XElement("Tag",
                                    new XAttribute("Time", item.DateTime.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)),
                                    new XAttribute("Device", id.DeviceName),
                                    new XAttribute("TagID", id.TagName),
                                    new XAttribute("Value", ReadValue(item)));
                                //close root element and \n for the next write try seek operation.
                                var data = node.ToString(SaveOptions.DisableFormatting) + "\n</DALTATOLoggedData>";
                                // ASCII encoding keeps one byte per character, which the fixed
                                // rewinds depend on. Any non-ASCII character in a
                                // device name, tag name or value is written as '?'.
                                stream.Write(Encoding.ASCII.GetBytes(data), 0, Encoding.ASCII.GetByteCount(data));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in write to file", ex, "WriteXml");
            }
        }

        /// <summary>
        /// Packs readings into rows. Consecutive readings with the same timestamp fill one row, and
        /// a new timestamp flushes that row, so readings with equal times must be adjacent in the
        /// queue to share a row. The line array is not cleared between rows, so a tag missing at a
        /// later time repeats its last value, and only a tag not seen in this batch prints '-'. For
        /// example, t1=1 and t2=2 at 10:00:00, then t1=3 at 10:00:01, give the rows 1,2 and 3,2.
        /// </summary>
        private void WriteDelimited(Queue<DataTag> tags, string delimiter)
        {
            var writeData = new List<string>();
            var line = new string[_tagHeaders.Count];
            DateTime? currentDateTime = null;
            while (tags.Count > 0)
            {
                var item = tags.Dequeue();
                if (item == null)
                {
                    continue;
                }
                if (!currentDateTime.HasValue)
                {
                    currentDateTime = item.DateTime;
                }
                if (item.DateTime != currentDateTime.Value)
                {
                    writeData.Add(BuildDelimitedLine(currentDateTime.Value, delimiter, line));
                    currentDateTime = item.DateTime;
                }
                var id = TagId.TagIdFromString(item.TagId);
                // Readings whose tag is not in _tagHeaders are dropped, because the row has no
                // column for them.
                var index = _tagHeaders.IndexOf(id);
                if (index >= 0)
                {
                    line[index] = ReadValue(item);
                }

            }
            if (currentDateTime.HasValue)
            {
                writeData.Add(BuildDelimitedLine(currentDateTime.Value, delimiter, line));
            }
            try
            {
                // All rows are appended through one writer under _lock. The rows are built first,
                // so the lock is held only for the writes themselves.
                using (var w = new StreamWriter(_filePath, true))
                {
                    lock (_lock)
                    {
                        foreach (var s in writeData)
                        {
                            w.WriteLine(s);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in write to file", ex, "WriteDelimited");
            }
        }

        private string ReadValue(DataTag dataTag)
        {
            if (dataTag.Value == null)
            {
                return "-";
            }
            if (dataTag.DataContext == null || dataTag.DataContext == (short)TagDataContext.None)
            {
                return dataTag.Value.ToString();
            }
            var tempUnit = Helper.ConvertToTemperatureUnit((TagDataContext)dataTag.DataContext);
            var val = dataTag.Value.Value;
            return TemperatureConverter.ConvertValue(val, tempUnit, _settings.DisplaySettings.TemperatureUnits).ToString();
        }

        /// <summary>
        /// Writes the date and the time, then, for each tag in _tagHeaders order, the device name
        /// whenever it changes followed by the value or '-', and finally the current display
        /// temperature unit. These columns match BuildHeaders only while each device's tags are
        /// adjacent in _tagHeaders.
        /// </summary>
        private string BuildDelimitedLine(DateTime time, string delimiter, string[] line)
        {
            var sb = new StringBuilder();
            sb.Append(time.ToString(LogFileDatePattern));
            sb.Append(delimiter);
            sb.Append(time.ToString(Formats.DisplayTimeMillisecond));
            var device = "";
            for (var i = 0; i < _tagHeaders.Count; i++)
            {
                var t = _tagHeaders[i];
                if (device != t.DeviceName)
                {
                    device = t.DeviceName;
                    sb.Append(delimiter);
                    sb.Append(device);
                }
                sb.Append(delimiter);
                if (string.IsNullOrWhiteSpace(line[i]))
                {
                    sb.Append("-");
                }
                else
                {
                    sb.Append(line[i]);
                }
            }
            sb.Append(delimiter);
            sb.Append(_settings.DisplaySettings.TemperatureUnits);
            return sb.ToString();
        }


        public IEnumerable<TagId> QueryTagsAvailable(DateTime dtFrom, DateTime dtTo)
        {
            return new List<TagId>();
        }

        /// <summary>
        /// Reads every file directly in the log folder, but not the Archive subfolder, in creation
        /// order. Files of any extension are read, and unknown extensions are treated as
        /// tab-separated. A read or parse error ends only that file's contribution.
        /// </summary>
        public IEnumerable<DataTag> Query(DateTime dtFrom, DateTime dtTo)
        {
            var foundData = new List<DataTag>();
            try
            {
                var directory = new DirectoryInfo(_logPath);
                var files = directory.GetFiles().OrderBy(x => x.CreationTimeUtc);
                foreach (var file in files)
                {
                    foundData.AddRange(ReadFile(file, dtFrom, dtTo));
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in querying data from file", ex, "Query");
            }
            return foundData;
        }

        /// <summary>
        /// Runs the same scan as Query, keeping readings whose TagId string equals the ToString
        /// form of one of the given ids.
        /// </summary>
        public IEnumerable<DataTag> QueryWithFilter(DateTime dtFrom, DateTime dtTo, IEnumerable<TagId> tagIds)
        {
            var foundData = new List<DataTag>();
            try
            {
                var directory = new DirectoryInfo(_logPath);
                var files = directory.GetFiles().OrderBy(x => x.CreationTimeUtc);
                var tagNames = tagIds.Select(x => x.ToString()).ToList();
                foreach (var file in files)
                {
                    foundData.AddRange(ReadFile(file, dtFrom, dtTo).Where(t => tagNames.Contains(t.TagId)));
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in querying data from file", ex, "QueryWithFilter");
            }
            return foundData;
        }

        private List<DataTag> ReadFile(FileInfo fileInfo, DateTime dtFrom, DateTime dtTo)
        {
            var type = GetLogType(fileInfo.Extension);
            if (type == "XML")
            {
                return ReadXmlFile(fileInfo, dtFrom, dtTo);
            }
            return ReadDelimitedFile(type, fileInfo, dtFrom, dtTo);
        }

        /// <summary>
        /// Maps the extension back to a type, mirroring Initialize. Both .txt and any other
        /// extension are read as tab-separated.
        /// </summary>
        private string GetLogType(string ext)
        {
            switch (ext)
            {
                case ".xml":
                    return "XML";
                case ".csv":
                    return "CSV";
                default:
                    return "TSV";
            }
        }

        /// <summary>
        /// Reads one delimited file under _readLock and returns the readings from dtFrom up to, but
        /// not including, dtTo. Rows are expected in time order, so the first reading after dtTo
        /// ends the file early. Any exception, such as an unparsable number, stops this file and
        /// returns what was collected so far.
        /// </summary>
        private List<DataTag> ReadDelimitedFile(string logType, FileInfo fileInfo, DateTime dtFrom, DateTime dtTo)
        {
            var foundData = new List<DataTag>();
            try
            {
                lock (_readLock)
                {
                    using (var reader = new StreamReader(fileInfo.FullName))
                    {
                        var del = logType == "CSV" ? _csvSep : "\t";
                        // The first line is the header. An empty file gives null here, the Split
                        // call then throws, and the file yields nothing.
                        var headers = ReadDelimitedHeader(del, reader.ReadLine());
                        string s;
                        while ((s = reader.ReadLine()) != null)
                        {
                            var lines = ReadDelimitedLine(del, s, headers);
                            if (lines == null)
                            {
                                continue;
                            }
                            foreach (var item in lines)
                            {
                                if (item.DateTime > dtTo)
                                {
                                    return foundData;
                                }
                                if (item.DateTime < dtFrom || item.DateTime >= dtTo)
                                {
                                    continue;
                                }
                                foundData.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                ErrorLogService.Error(GetType(), "Error in reading data from file", ex, "ReadDelimitedFile");
            }
            return foundData;
        }

        /// <summary>
        /// Splits the header and strips the first and last character of each column, turning [t1]
        /// into t1. A header with fewer than three columns returns null, which causes every row of
        /// that file to be skipped.
        /// </summary>
        private List<string> ReadDelimitedHeader(string del, string header)
        {
            var sa = header.Split(new string[] { del }, StringSplitOptions.None);
            if (sa.Length < 3)
            {
                return null;
            }
            return sa.Select(x => x.Substring(1, x.Length - 2)).ToList();
        }

        /// <summary>
        /// Turns one row into readings. Date and Time must head the first two columns and parse
        /// with the patterns used to write them; otherwise the row gives an empty list. Each Device
        /// column sets the device for the columns after it. Unit columns, '-' values and columns
        /// before the first Device are skipped.
        /// </summary>
        private List<DataTag> ReadDelimitedLine(string del, string line, List<string> headers)
        {
            var sa = line.Split(new string[] { del }, StringSplitOptions.None);
            if (sa.Length < 3 || headers == null)
            {
                return null;
            }
            var list = new List<DataTag>();
            if (headers[0] == "Date" && headers[1] == "Time")
            {
                var dt = LogFileDatePattern + " " + Formats.DisplayTimeMillisecond;
                DateTime t;
                // Parsing uses the current culture here as well, so a time written under another
                // culture may fail to parse, and the row is then dropped.
                if (DateTime.TryParseExact(sa[0] + " " + sa[1], dt, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out t))
                {
                    var device = "";
                    for (var i = 2; i < sa.Length && i < headers.Count; i++)
                    {
                        if (headers[i] == "Device")
                        {
                            device = sa[i];
                        }
                        else if (!string.IsNullOrWhiteSpace(device) && headers[i] != "Unit")
                        {
                            if (sa[i] != "-")
                            {
                                var tag = new DataTag
                                {
                                    DateTime = t,
                                    DeviceName = device,
                                    TagName = headers[i],
                                    Value = Convert.ToDouble(sa[i])
                                };
                                list.Add(tag);
                            }
                        }
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// XML counterpart of ReadDelimitedFile. It reads the file line by line rather than as a
        /// whole document and keeps the same range, early-stop and error rules.
        /// </summary>
        private List<DataTag> ReadXmlFile(FileInfo fileInfo, DateTime dtFrom, DateTime dtTo)
        {
            var foundData = new List<DataTag>();
            try
            {
                lock (_readLock)
                {
                    using (var reader = new StreamReader(fileInfo.FullName))
                    {
                        string s;
                        while ((s = reader.ReadLine()) != null)
                        {
                            var item = ReadXmlLine(s);
                            if (item == null)
                            {
                                continue;
                            }
                            if (item.DateTime > dtTo)
                            {
                                return foundData;
                            }
                            if (item.DateTime < dtFrom || item.DateTime >= dtTo)
                            {
                                continue;
                            }
                            foundData.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                ErrorLogService.Error(GetType(), "Error in reading data from file", ex, "ReadXmlFile");
            }
            return foundData;
        }

        private DataTag ReadXmlLine(string line)
        {
            // Skips the lines holding the declaration, the root's opening tag (which carries the
            // XMLSchema namespace) and the closing tag. Every other line must be one complete Tag
            // element, or XElement.Parse throws.
            if (!line.Contains("xml version") && !line.Contains("XMLSchema") && !line.Contains("</DALTATOLoggedData>"))
            {
                //Log data
                var xml = XElement.Parse(line);
                var ts = xml.Attribute("Time");
                var value = (string)xml.Attribute("Value");
                // A Tag without a Time attribute is skipped, and a missing Value or a '-' reads as
                // no value.
                return ts != null
                    ? new DataTag
                    {
                        DateTime = ParseXmlDateTime(ts.Value),
                        DeviceName = (string)xml.Attribute("Device"),
                        TagName = (string)xml.Attribute("TagID"),
                        Value = value == null || value == "-" ? (double?)null : Convert.ToDouble(value)
                    }
                    : null;
            }
            return null;
        }

        /// <summary>
        /// Tries the round-trip format first, then three fixed month-first patterns. A string
        /// ending in Z comes back converted to local time, so comparisons with dtFrom and dtTo
        /// happen in local time. If nothing matches, the result is DateTime.MinValue, which falls
        /// before any dtFrom other than MinValue, so the reading is skipped without ending the
        /// scan.
        /// </summary>
        private DateTime ParseXmlDateTime(string timeToParse)
        {
            DateTime parsedTime = default(DateTime);
            if (DateTime.TryParseExact(timeToParse, "o", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out parsedTime))
                return parsedTime;
            if (DateTime.TryParseExact(timeToParse, "MM/dd/yy HH:mm:ss:fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedTime))
                return parsedTime;
            if (DateTime.TryParseExact(timeToParse, "MM-dd-yy HH:mm:ss:fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedTime))
                return parsedTime;
            DateTime.TryParseExact(timeToParse, "MM/dd/yy hh:mm:ss:fff tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedTime);
            return parsedTime;
        }

        /// <summary>
        /// Archives the data.
        /// </summary>
        public void Archive()
        {
            // Performs the same move that Log triggers when the disk limit is reached.
            ArchiveFiles();
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// Deletes the logged data.
        /// </summary>
        /// <param name="dtFrom">The dt from.</param>
        /// <param name="dtTo">The dt to.</param>
        public void DeleteLoggedData(DateTime dtFrom, DateTime dtTo)
        {
        }

        /// <summary>
        /// Deletes the logged data.
        /// </summary>
        /// <param name="dtFrom">The dt from.</param>
        public void DeleteLoggedData(DateTime dtFrom)
        {
        }

        /// <summary>
        /// Queries the specified dt from.
        /// </summary>
        /// <param name="dtFrom">The dt from.</param>
        /// <returns></returns>
        public IEnumerable<DataTag> Query(DateTime dtFrom)
        {
            return null;
        }

        /// <summary>
        /// The tag store's logging groups give their folder and their devices' tags; the file type
        /// is the storage type they set in the data management settings.
        /// </summary>
        public void Initialize(DataLogSettings dataLogSettings)
        {
            // Delegates to Initialize(LogSettings), so this path also starts a new timestamped
            // file. The tag ids come from each device's tags in device order, and that order sets
            // the delimited column order.
            Initialize(new LogSettings
            {
                TagIDs = dataLogSettings.Devices.SelectMany(d => d.Tags).Select(t => TagId.TagIdFromString(t.TagName)).ToList(),
                LogStorageConfiguration = new LogStorageConfiguration
                {
                    FilePath = dataLogSettings.LogPath,
                    FileType = ServiceLocator.Current.GetInstance<Common.SettingsBase>().DataManagementSettings.StorageType
                }
            });
        }

        #endregion IDataLogger implementation
    }
}
