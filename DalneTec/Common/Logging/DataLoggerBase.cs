/*
 * Base for loggers that keep one active data file and roll, archive and read it. InitializeBase
 * must run first, since it fixes the folder, the Archive subfolder, the extension and the
 * time-stamped file name. RollFile then starts the file, or renames it aside and starts a new one
 * at the same path once it is too big, too old or forced. UpdateFileHeaders writes an XML skeleton
 * or a delimited header line for each new file. WriteDelimited turns queued tag values into rows
 * that ReadDelimitedLine can parse back, and the static _lock serializes writes and moves across
 * all instances.
 */
using DalneTec.Common.Model;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Common.Enumerations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DalneTec.Common.Localization;
using System.Windows;
using System.Threading;
using CommonServiceLocator;

namespace DalneTec.Common.Logging
{
    public abstract class DataLoggerBase
    {
        protected const string LogFileName = "LandData";

        /// <summary>
        /// Size limit for the active file; RollFile archives the file once its length exceeds this.
        /// </summary>
        private const long MAXLOGSIZEBYTES = 100 * 1024 * 1024; //100 MB

        /// <summary>
        /// Age limit in days, measured from the file's creation time in RollFile.
        /// </summary>
        private const int MAXFILEDURATION = 1;

        /// <summary>
        /// Percentage of the drive that may be used before IsDiskLimitReached reports true.
        /// </summary>
        private const int MAXDISKUSE = 100;

        protected string _filePath;
        protected string _logPath;
        private string _archiveLogPath;
        private string _ext;
        /// <summary>
        /// Read when building headers but not assigned in this class.
        /// </summary>
        protected string _separator;

        /// <summary>
        /// Tag columns in file order, set from the log settings by UpdateFileHeaders for CSV and
        /// TSV. WriteDelimited does nothing while this is null.
        /// </summary>
        protected List<TagId> _tagHeaders;

        private SettingsBase _settings;
        private LogSettings _logSettings;

        protected bool IsDiskLimitReached
        {
            get
            {
                // Network drives are not checked and never count as full.
                if (Helper.IsNetworkDrive(_filePath))
                {
                    return false;
                }
                var drive = new DriveInfo(Path.GetPathRoot(_filePath));
                // The limit is the free space left once MAXDISKUSE percent of the drive is used;
                // with MAXDISKUSE at 100 it is 0 bytes.
                double limit = drive.TotalSize - drive.TotalSize * MAXDISKUSE / 100;
                return drive.AvailableFreeSpace < limit;
            }
        }

        protected object _fileLock = new object();

        /// <summary>
        /// Falls back to Celsius until InitializeBase has fetched the settings.
        /// </summary>
        protected TemperatureUnits TemperatureUnit => _settings?.DisplaySettings.TemperatureUnits ?? TemperatureUnits.C;

        protected DataLoggerBase()
        {
        }

        /// <summary>
        /// Returns true when the file is missing or can be opened for read-write while sharing only
        /// read access. Otherwise it retries every 500 ms and returns false on the 11th failure,
        /// after ten sleeps of about 5 seconds in total.
        /// </summary>
        protected bool WaitForFile()
        {
            var p = _filePath;
            var tc = 0;
            while (true)
            {
                tc++;
                try
                {
                    if (File.Exists(p))
                    {
                        //Try to open the file and get an exclusive art of the file
                        using (var fs = new FileStream(p, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 100))
                        {
                            fs.ReadByte();
                            break;
                        }
                    }

                    return true;
                }
                catch (Exception ex) //faild to open the file, must be busy
                {
                    ErrorLogService.Error(this.GetType(), "WaitForFile " + p + " failed to get an exclusive lock", ex, "WaitForFile");
                    // tc is already 11 on the eleventh failed attempt, which is why ten sleeps
                    // happen before giving up.
                    if (tc > 10)
                    {
                        ErrorLogService.Error(this.GetType(), "WaitForFile " + p + " giving up after 10 tries.", ex, "WaitForFile");
                        return false;
                    }
                    Thread.Sleep(500);
                }
            }

            return true;

        }

        /// <summary>
        /// Starts the file if it is missing. Otherwise it archives the file when forced, when it is
        /// larger than MAXLOGSIZEBYTES or when it is more than MAXFILEDURATION days old, then
        /// starts a new file at the same path.
        /// </summary>
        protected void RollFile(bool force)
        {
            if (!File.Exists(_filePath))
            {
                InitLogFile();
                return;
            }

            var fileInfo = new FileInfo(_filePath);
            try
            {
                var length = fileInfo.Length;

                if (force || length > MAXLOGSIZEBYTES || DateTime.Now.Subtract(fileInfo.CreationTime).TotalDays > MAXFILEDURATION)
                {
                    // The archived name is LandData-<created>__<last written><ext> in _logPath,
                    // with each time in Constants.DateTimeFileFormat and invariant culture.
                    var firstDt = fileInfo.CreationTime;
                    var lastDt = fileInfo.LastWriteTime;
                    string destPath = Path.Combine(_logPath,
                        LogFileName + "-" + firstDt.ToString(Constant.Constants.DateTimeFileFormat, System.Globalization.CultureInfo.InvariantCulture) + "__" +
                        lastDt.ToString(Constant.Constants.DateTimeFileFormat, System.Globalization.CultureInfo.InvariantCulture) + _ext);
                    MoveFile(_filePath, destPath);
                    // After the move InitLogFile finds no file at _filePath, so it writes fresh
                    // headers.
                    InitLogFile();
                }

            }
            catch (Exception ex)
            {
                ErrorLogService.Error(this.GetType(), "Error in storing the file", ex, "RollFile");
            }
        }

        /// <summary>
        /// Must run before the other members, since it sets the paths, settings and file name they
        /// use. Enum.Parse throws if the configured FileType string names no FileType member.
        /// </summary>
        protected void InitializeBase(LogSettings logSettings)
        {
            _logSettings = logSettings;
            _logPath = logSettings.LogStorageConfiguration.FilePath;
            _archiveLogPath = Path.Combine(_logPath, "Archive");
            // Requires the ServiceLocator to be configured with a SettingsBase before this call.
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            var fileType =
                (FileType)
                    Enum.Parse(typeof(FileType), logSettings.LogStorageConfiguration.FileType);
            _ext = GetFileExtension(fileType);
            var now = DateTime.Now.ToString(Constant.Constants.DateMilliSecFileFormat);
            // The tag value goes into the name only when inclusion is on and both tag name and
            // value are set. That gives LandData <value> <now><ext>, and otherwise LandData
            // <now><ext>.
            if (logSettings.IsIncludeTagValueInFileName && logSettings.TagNameForFileName != null &&
                logSettings.TagValueForFileName != null)
            {
                var tagValue = logSettings.TagValueForFileName;
                _filePath = Path.Combine(_logPath, LogFileName + " " + tagValue + " " + now + _ext);
            }
            else
            {
                _filePath = Path.Combine(_logPath, LogFileName + " " + now + _ext);
            }
        }

        /// <summary>
        /// XML and CSV get their own extensions; any other value gets .txt.
        /// </summary>
        public static string GetFileExtension(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.XML:
                    return ".xml";
                case FileType.CSV:
                    return ".csv";
                default:
                    return ".txt";
            }
        }

        private void InitLogFile()
        {
            try
            {
                var dir = new FileInfo(_filePath).Directory;
                if (!dir.Exists)
                {
                    dir.Create();
                }

                UpdateFileHeaders();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(this.GetType(), "Data Logger initialize file Error", ex,
                    "InitLogFile");
            }
        }

        private void UpdateFileHeaders()
        {
            // Only the strings XML, CSV and TSV are handled; any other file type gets no header.
            var fileType = _logSettings.LogStorageConfiguration.FileType;
            if (fileType == "XML")
            {
                // An existing XML file is left as it is; a new one gets the declaration and an
                // empty LoggedData root.
                if (!File.Exists(_filePath))
                {
                    lock (_lock)
                    {
                        using (var writer = new StreamWriter(_filePath))
                        {
                            writer.Write("<?xml version=\"1.0\"?>\n");
                            writer.WriteLine("<LoggedData xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\n</LoggedData>");
                        }
                        // Resetting the creation time makes RollFile's age check count from now.
                        File.SetCreationTime(_filePath, DateTime.Now);
                    }
                }
            }
            else if (fileType == "CSV" || fileType == "TSV")
            {
                // The column list is refreshed from the settings each time, so a changed tag set
                // shows up as a different first line.
                _tagHeaders = _logSettings.TagIDs;
                string newHeaders = BuildHeaders(_separator);
                if (File.Exists(_filePath))
                {
                    try
                    {
                        //if first line of file is different to new header we should delete the existing one
                        string existingHeaders;
                        using (var reader = new StreamReader(_filePath))
                        {
                            existingHeaders = reader.ReadLine();
                        }
                        if (!newHeaders.Equals(existingHeaders))
                        {
                            // A differing header forces a roll. RollFile then calls InitLogFile
                            // again, which finds no file and writes the new header.
                            RollFile(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLogService.Error(this.GetType(), "Error reading log file", ex,
                            "UpdateFileHeaders");
                    }
                }
                else
                {
                    WriteHeaders(newHeaders);
                }
            }
        }

        /// <summary>
        /// Each distinct DeviceName gets one group led by [Device]. With delimiter "," and tags
        /// A/T1, A/T2, B/T3 this gives [Date],[Time],[Device],[T1],[T2],[Device],[T3],[Temperature
        /// Unit in(C)]. The brackets are what ReadDelimitedHeader strips back off.
        /// </summary>
        protected virtual string BuildHeaders(string delimiter)
        {
            var deviceList = new Dictionary<string, string>();
            foreach (var tagHeader in _tagHeaders)
            {
                if (!deviceList.ContainsKey(tagHeader.DeviceName))
                {
                    deviceList.Add(tagHeader.DeviceName, "[Device]");
                }
                deviceList[tagHeader.DeviceName] += delimiter + "[" + tagHeader.TagName + "]";
            }
            var templineBuilder = new StringBuilder();
            templineBuilder.Append("[Date]");
            templineBuilder.Append(delimiter);
            templineBuilder.Append("[Time]");
            foreach (var deviceHeaders in deviceList.Values)
            {
                templineBuilder.Append(delimiter);
                templineBuilder.Append(deviceHeaders);
            }
            templineBuilder.Append(delimiter);
            templineBuilder.Append($"[Temperature Unit in({TemperatureUnit})]");
            return templineBuilder.ToString();
        }

        private void WriteHeaders(string headers)
        {
            try
            {
                using (var writer = new StreamWriter(_filePath, true))
                {
                    lock (_lock)
                    {
                        writer.WriteLine(headers);
                    }
                }
                // The creation time is reset so the age limit counts from the header write.
                File.SetCreationTime(_filePath, DateTime.Now);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(this.GetType(), "Error in write to file", ex, "WriteHeaders");
            }
        }

        /// <summary>
        /// Moves the other files matching *&lt;ext&gt; in _logPath into the Archive subfolder,
        /// oldest creation time first. A failure is logged and stops the remaining moves.
        /// </summary>
        protected void ArchiveFiles()
        {
            try
            {
                var currentFile = new FileInfo(_filePath);
                var info = new DirectoryInfo(_logPath);
                var files = info.GetFiles("*" + currentFile.Extension).OrderBy(p => p.CreationTime);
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
                ErrorLogService.Error(this.GetType(), "Error in archiving files to archive folder", ex,
                    "ArchiveFiles");
            }
        }

        /// <summary>
        /// Works like ArchiveFiles but for files of any extension, moving only those created at
        /// least 100 days ago.
        /// </summary>
        protected void AutoArchive()
        {
            try
            {
                var currentFile = new FileInfo(_filePath);
                var info = new DirectoryInfo(_logPath);
                var files = info.GetFiles().OrderBy(p => p.CreationTime);
                foreach (var file in files)
                {
                    if (file.Name != currentFile.Name)
                    {
                        if (file.CreationTime <= DateTime.Now.AddDays(-100))
                        {
                            MoveFile(file.FullName, Path.Combine(_archiveLogPath, file.Name));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLogService.Error(this.GetType(), "Error in checking for auto archive", ex,
                    "AutoArchive");
            }
        }

        /// <summary>
        /// Returns tags with dtFrom &lt;= time &lt; dtTo. Reading stops at the first tag later than
        /// dtTo, which assumes rows are in time order, and a tag exactly at dtTo is skipped without
        /// stopping. Any error, including a null first line from an empty file, is logged and the
        /// tags gathered so far are returned.
        /// </summary>
        protected List<DataTag> ReadDelimitedFile(string del, FileInfo fileInfo, DateTime dtFrom, DateTime dtTo)
        {
            var returnList = new List<DataTag>();
            try
            {
                // _readLock is static, so only one read runs at a time across all loggers.
                lock (_readLock)
                {
                    using (var reader = new StreamReader(fileInfo.FullName))
                    {
                        var headers = ReadDelimitedHeader(del, reader.ReadLine());
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            List<DataTag> dataTags = ReadDelimitedLine(del, line, headers);
                            if (dataTags == null) continue;
                            foreach (var dataTag in dataTags)
                            {
                                if (dataTag.DateTime > dtTo)
                                    return returnList;
                                if (dataTag.DateTime < dtFrom || dataTag.DateTime < dtFrom || dataTag.DateTime >= dtTo)
                                    continue;
                                returnList.Add(dataTag);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                ErrorLogService.Error(GetType(), "Error in reading data from file", exc,
                    "ReadDelimitedFile");
            }
            return returnList;
        }

        /// <summary>
        /// Parses one row written by BuildDelimitedLine. It returns null for rows with fewer than 3
        /// fields or with no headers. It returns an empty list when the first headers are not Date
        /// and Time or when the timestamp does not parse.
        /// </summary>
        private static List<DataTag> ReadDelimitedLine(string del, string line, List<string> headers)
        {
            var values = line.Split(new[] { del }, StringSplitOptions.None);
            if (values.Length < 3 || headers == null) return null;
            var tags = new List<DataTag>();
            if (headers[0] == "Date" && headers[1] == "Time")
            {
                var dateTimeFormat = "yyyy-MM-dd " + Formats.DisplayTimeMillisecond;
                if (DateTime.TryParseExact(values[0] + " " + values[1], dateTimeFormat,
                    System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AssumeLocal, out var date))
                {
                    var deviceName = "";
                    // A Device column sets the device for the values after it. Other columns
                    // become tags only once a device is known and only if they parse as numbers,
                    // so '-' placeholders and the final temperature unit column are skipped.
                    for (var i = 2; i < values.Length; i++)
                    {
                        if (headers[i] == "Device")
                        {
                            deviceName = values[i];
                        }
                        else if (!string.IsNullOrWhiteSpace(deviceName) && double.TryParse(values[i], out var value))
                        {
                            var tag = new DataTag
                            {
                                DateTime = date,
                                DeviceName = deviceName,
                                TagName = headers[i],
                                Value = value
                            };
                            tags.Add(tag);
                        }
                    }
                }
            }
            return tags;
        }
        /// <summary>
        /// Strips the first and last character of each field, turning "[Date]" into "Date". Fewer
        /// than 3 fields gives null, which makes every row parse to null.
        /// </summary>
        private static List<string> ReadDelimitedHeader(string del, string header)
        {
            var fields = header.Split(new[] { del }, StringSplitOptions.None);
            return fields.Length < 3 ? null : fields.Select(x => x.Substring(1, x.Length - 2)).ToList();
        }
        /// <summary>
        /// Empties the queue into rows. A new row starts when the timestamp changes. The part
        /// buffer is never cleared, so a tag with no new value repeats its last one.
        /// </summary>
        protected virtual void WriteDelimited(Queue<DataTag> tags, string delimiter)
        {
            if (_tagHeaders == null) return;
            var lines = new List<string>();
            var part = new string[_tagHeaders.Count];
            DateTime? time = null;
            // Example: queue T1@t0, T2@t0, T1@t1 gives a row for t0 with T1 and T2, then a row for
            // t1 with the new T1 and T2 repeated.
            while (tags.Count > 0)
            {
                var tag = tags.Dequeue();
                if (tag == null) continue;
                if (time == null)
                    time = tag.DateTime;
                if (tag.DateTime != (DateTime)time)
                {
                    lines.Add(BuildDelimitedLine((DateTime)time, delimiter, part));
                    time = tag.DateTime;
                }
                // The position in _tagHeaders picks the column; tags whose id is not listed there
                // are dropped.
                var index = _tagHeaders.IndexOf(TagId.TagIdFromString(tag.TagId));
                if (index >= 0) part[index] = ReadValue(tag);
            }
            // The last timestamp has no later change to flush it, so its row is added here.
            if (time != null)
                lines.Add(BuildDelimitedLine((DateTime)time, delimiter, part));
            try
            {
                // Rows are built outside the lock and appended under the static _lock shared by
                // all loggers.
                using (var writer = new StreamWriter(_filePath, true))
                {
                    lock (_lock)
                    {
                        foreach (var line in lines)
                        {
                            writer.WriteLine(line);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(this.GetType(), "Error in write to file", ex, "WriteDelimited");
            }
        }

        /// <summary>
        /// Does nothing if the source is gone. When the target exists it tries the name with 0 to
        /// 10 appended and _ext as extension, e.g. a0.csv, then a1.csv. If all of those are taken,
        /// File.Move throws, which the callers catch and log.
        /// </summary>
        private void MoveFile(string currentFile, string newFile)
        {
            if (!File.Exists(currentFile)) return;
            var dir = new FileInfo(newFile).Directory;
            if (!dir.Exists)
            {
                dir.Create();
            }
            var tempFile = newFile;

            var i = 0;
            while (File.Exists(tempFile) && i <= 10)
            {
                var path = new FileInfo(newFile);
                var fileName = Path.GetFileNameWithoutExtension(path.Name) + i;
                tempFile = Path.Combine(path.DirectoryName, fileName + _ext);
                i++;
            }
            newFile = tempFile;
            lock (_lock)
            {
                File.Move(currentFile, newFile);
            }
        }

        /// <summary>
        /// Groups the values per device in order of first appearance, which matches the Device
        /// columns from BuildHeaders.
        /// </summary>
        private string BuildDelimitedLine(DateTime time, string delimiter, string[] line)
        {
            var templineBuilder = new StringBuilder();
            templineBuilder.Append(time.ToString("yyyy-MM-dd"));
            templineBuilder.Append(delimiter);
            templineBuilder.Append(time.ToString(Formats.DisplayTimeMillisecond));
            // Each group writes the device name in the column headed [Device], then its values in
            // _tagHeaders order.
            foreach (var group in Enumerable.Range(0, _tagHeaders.Count).GroupBy(i => _tagHeaders[i].DeviceName))
            {
                templineBuilder.Append(delimiter);
                templineBuilder.Append(group.Key);
                foreach (var i in group)
                {
                    templineBuilder.Append(delimiter);
                    // Empty cells become '-', which ReadDelimitedLine skips as non-numeric.
                    if (string.IsNullOrWhiteSpace(line[i]))
                        templineBuilder.Append('-');
                    else
                        templineBuilder.Append(line[i]);
                }
            }
            templineBuilder.Append(delimiter);
            // Fills the column under the temperature unit header with the unit's name.
            templineBuilder.Append(TemperatureUnit);
            return templineBuilder.ToString();
        }

        /// <summary>
        /// Null gives '-'. A DataContext of null or 0 writes the value unchanged, and any other
        /// context names the source temperature unit, from which the value is converted to the
        /// display unit.
        /// </summary>
        protected string ReadValue(DataTag dataTag)
        {
            if (dataTag.Value == null) return "-";
            if (dataTag.DataContext == null || dataTag.DataContext == 0)
                return dataTag.Value.ToString();

            var sourceUnit = Helper.ConvertToTemperatureUnit((TagDataContext)dataTag.DataContext);
            return TemperatureConverter.ConvertValue((double)dataTag.Value, sourceUnit, TemperatureUnit, false).ToString();
        }

        /// <summary>
        /// Static, so writes, header creation and file moves are serialized across every logger
        /// instance in the process.
        /// </summary>
        protected static object _lock = new object();
        protected static volatile object _readLock = new object();
    }
}
