/*
 * Exports logged tag readings, fetched through DataLogService, to CSV, delimited text or XML files
 * in the configured export folder. RunExport and RunLoggedDataExport each run a query, pass the
 * rows to WriteToFile, and then finish and close whichever file is still open. As each row is
 * written, RollExportFile opens the file that the row belongs to. With the Multiple output
 * structure there is one file per day; otherwise there is a single file. For delimited output,
 * consecutive readings that share a timestamp are gathered into _currentLine and written as one
 * row when the timestamp changes. Writer access is guarded by a static lock, which every exporter
 * instance shares.
 */
using DalneTec.Common;
using DalneTec.Common.Model;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Common.Enumerations;
using DalneTec.Processors.Logging;
using DalneTec.Processors.Resources;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace DalneTec.Processors
{
    public class DefaultFileExporter
    {
        /// <summary>
        /// Base name of every output file; a date suffix and an extension are added in
        /// RollExportFile.
        /// </summary>
        private const string ExportFileName = "ExportFile";

        private DataExportConfiguration _config;
        private ProgressReporter _progressReporter;
        private DataLogService _dataLogService;
        /// <summary>
        /// Tags sorted by device name; the order sets both the header columns and each slot of
        /// _currentLine.
        /// </summary>
        private List<TagId> _tagHeaders;
        private StreamWriter _streamWriter;
        /// <summary>
        /// Path of the file that is currently open; a new file is opened only when the computed
        /// path differs from it.
        /// </summary>
        private string _filePath;
        private TemperatureUnits _exportUnits = TemperatureUnits.C;

        /// <summary>
        /// Values for the pending delimited row, one slot per entry in _tagHeaders; empty slots
        /// print as "-".
        /// </summary>
        private string[] _currentLine;
        /// <summary>
        /// Timestamp of the pending row, or null when no row is pending.
        /// </summary>
        private DateTime? _currentTime;
        private static object _lock = new object();

        /// <summary>
        /// Only TXT output uses the configured delimiter; CSV and XML always fall back to a comma.
        /// </summary>
        private char Delimiter => _config.FileFormat == DataExportFileFormat.TXT ? _config.Delimiter : ',';

        public DefaultFileExporter(DataExportConfiguration config, ProgressReporter progressReporter, TemperatureUnits exportUnits)
        {
            _config = config;
            _progressReporter = progressReporter;
            _exportUnits = exportUnits;
            _dataLogService = ServiceLocator.Current.GetInstance<DataLogService>();
            // OrderBy is stable, so tags from one device stay adjacent in their configured order;
            // BuildDelimitedLine depends on this to emit each device name once.
            _tagHeaders = _config.Tags.OrderBy(x => x.DeviceName).ToList();
            _currentLine = new string[_tagHeaders.Count];

            DirectoryInfo di = new DirectoryInfo(_config.ExportPath);
            if (!di.Exists)
            {
                di.Create();
            }
        }

        public async Task RunExport()
        {
            // Progress moves from 5 (querying) to 10 (writing) to 100 (done).
            _progressReporter.Progress = 5;
            _progressReporter.LogLine(StringResources.FileExporter_QueryingDatabase);

            var tags = await _dataLogService.QueryFilter(_config.StartDate, _config.EndDate, _config.Tags);
            if (tags == null) return; // nothing to export
            
            _progressReporter.Progress = 10;
            _progressReporter.LogLine(StringResources.FileExporter_Exporting);

            WriteToFile(tags);
            // The last file is never closed by RollExportFile, so it is finished here. XML needs
            // its closing root tag so the document is well formed.
            lock(_lock)
            {
                if (_streamWriter != null)
                {
                    if (_config.FileFormat == DataExportFileFormat.XML)
                    {
                        _streamWriter.WriteLine("</LoggedData>");
                    }
                    _streamWriter.Close();
                    _streamWriter.Dispose();
                }
            }
            

            _progressReporter.Progress = 100;
            _progressReporter.LogLine(StringResources.FileExporter_Complete);
        }

        public async Task RunLoggedDataExport()
        {
            // Same flow as RunExport, but it reads the log from StartDate onward and reports no
            // progress.
            var tags = await _dataLogService.QueryLog(_config.StartDate);
            if (tags == null) return; // nothing to export

            WriteToFile(tags);
            lock (_lock)
            {
                if (_streamWriter != null)
                {
                    if (_config.FileFormat == DataExportFileFormat.XML)
                    {
                        _streamWriter.WriteLine("</LoggedData>");
                    }
                    _streamWriter.Close();
                    _streamWriter.Dispose();
                }
            }
        }
        /// <summary>
        /// Called once per row. A new file is opened only when the computed path changes, so with a
        /// single output structure the file is created on the first row and then reused. For
        /// example, with Multiple, a CSV row timestamped on some day goes to
        /// "ExportFile_yyyy-MM-dd.csv" for that day.
        /// </summary>
        private void RollExportFile(DateTime? tagTime)
        {
            try
            {
                string filename = ExportFileName;
                if (_config.OutputStructure == DataExportOutputStructure.Multiple && tagTime.HasValue)
                {
                    filename += "_" + tagTime.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }

                if (_config.FileFormat == DataExportFileFormat.XML)
                {
                    var xml = Path.Combine(_config.ExportPath, filename + ".xml");
                    if (xml != _filePath)
                    {
                        _progressReporter.LogLine(StringResources.FileExporter_CreatingFile + " " + xml);
                        lock(_lock)
                        {
                            if (_streamWriter != null)
                            {
                                // Closes the previous day's XML document before switching files.
                                _streamWriter.WriteLine("</LoggedData>");
                                _streamWriter.Close();
                                _streamWriter.Dispose();
                            }
                            _filePath = xml;
                            _streamWriter = new StreamWriter(xml);
                            _streamWriter.Write("<?xml version=\"1.0\"?>\n");
                            _streamWriter.WriteLine("<LoggedData xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");
                        }
                    }
                }
                else
                {
                    var csv = Path.Combine(_config.ExportPath, filename + ".csv");
                    if (csv != _filePath)
                    {
                        _progressReporter.LogLine(StringResources.FileExporter_CreatingFile + " " + csv);
                        lock (_lock)
                        {
                            if (_streamWriter != null)
                            {
                                // Flushes the pending row into the old file before it is closed,
                                // so a row never moves into the next day's file. Its state is then
                                // reset so the new file starts clean.
                                _streamWriter.WriteLine(BuildDelimitedLine(_currentTime.Value, Delimiter, _currentLine));
                                Array.Clear(_currentLine, 0, _currentLine.Length);
                                _currentTime = null;
                                _streamWriter.Close();
                                _streamWriter.Dispose();
                            }
                            _filePath = csv;
                            _streamWriter = new StreamWriter(csv);
                        }
                        // Each new delimited file gets its own two-part header.
                        WriteHeaders(Delimiter);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Data Export initialize file Error", ex, "RollExportFile");
                // Rethrown after logging; the Write methods log and rethrow it, so the export stops
                // at the failing file.
                throw;
            }
        }

        private void WriteToFile(IEnumerable<DataTag> tags)
        {
            switch (_config.FileFormat)
            {
                case DataExportFileFormat.XML:
                    WriteXml(tags);
                    break;
                case DataExportFileFormat.TXT:
                case DataExportFileFormat.CSV:
                default:
                    WriteDelimited(tags, Delimiter);
                    break;
            }
        }

        /// <summary>
        /// Builds a single header line: "[Date]" and "[Time]", then for each device a "[Device]"
        /// column followed by one column per tag of that device. For example, tags Dev1/T1, Dev1/T2
        /// and Dev2/T3 give [Date],[Time],[Device],[T1 (…)],[T2 (…)],[Device],[T3 (…)]. Failures
        /// are logged and not rethrown.
        /// </summary>
        private void WriteHeaders(char delimiter)
        {
            // device names in row 1
            // tag names in row 2
            try
            {
                var headers = new Dictionary<string, string>();

                foreach (var tag in _tagHeaders)
                {
                    if (!headers.ContainsKey(tag.DeviceName))
                    {
                        headers.Add(tag.DeviceName, "[Device]");
                    }
                    headers[tag.DeviceName] += $"{delimiter}[{tag.TagName} ({StringResources.Temp_Units_In_Header} {AppendTemperatureUnitConverter(_exportUnits)})]";
                }

                var header = new StringBuilder();
                header.Append("[Date]");
                header.Append(delimiter);
                header.Append("[Time]");

                foreach (var deviceHeader in headers.Values)
                {
                    header.Append(delimiter);
                    header.Append(deviceHeader);
                }

                lock(_lock)
                {
                    _streamWriter.WriteLine(header.ToString());
                }
            }
            catch (Exception ex)
            {
                // Unlike the other write methods, a header failure is swallowed, and the export
                // goes on.
                ErrorLogService.Error(GetType(), "Error in write to file", ex, "WriteHeaders");
            }      
        }

        /// <summary>
        /// Writes one self-contained &lt;Tag&gt; element per row inside the root opened by
        /// RollExportFile.
        /// </summary>
        private void WriteXml(IEnumerable<DataTag> tags)
        {
            try
            {
                lock(_lock)
                {
                    foreach (var logData in tags)
                    {
                        RollExportFile(logData.DateTime);

                        var xml = new XElement("Tag",
                            new XAttribute("Time", logData.DateTime.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)),
                            new XAttribute("Device", logData.DeviceName),
                            new XAttribute("TagID", logData.TagName),
                            new XAttribute("Value", ReadValue(logData, CultureInfo.CurrentCulture))
                        );
                        _streamWriter.WriteLine(xml.ToString(SaveOptions.DisableFormatting));
                    }
                }
               
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in write to file", ex, "WriteXml");
                throw;
            }
        }

        /// <summary>
        /// Groups rows into lines by timestamp. A line is written whenever a row's time differs
        /// from the pending time. For example, rows (t1,A), (t1,B), (t2,A) give a t1 line holding A
        /// and B, then a t2 line holding A. Only consecutive rows with equal times share a line.
        /// </summary>
        private void WriteDelimited(IEnumerable<DataTag> tags, char delimiter)
        {
            try
            {
                foreach (var logData in tags)
                {
                    RollExportFile(logData.DateTime);

                    if (!_currentTime.HasValue)
                    {
                        _currentTime = logData.DateTime;
                    }

                    if (logData.DateTime != _currentTime.Value)
                    {
                        lock(_lock)
                        {
                            _streamWriter.WriteLine(BuildDelimitedLine(_currentTime.Value, delimiter, _currentLine));
                            Array.Clear(_currentLine, 0, _currentLine.Length);
                        }
                        _currentTime = logData.DateTime;
                    }

                    // Rows for a tag that is not in the configuration are skipped.
                    var idx = _tagHeaders.FindIndex(x => x.DeviceName == logData.DeviceName && x.TagName == logData.TagName);
                    if (idx >= 0)
                    {
                        // With a comma delimiter, values are formatted with the invariant culture
                        // so that a decimal comma cannot split a field.
                        _currentLine[idx] = ReadValue(logData, delimiter == ',' ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture);
                    }
                }

                // Writes the final pending row, which no later timestamp change would flush.
                if (_currentTime.HasValue)
                {
                    lock(_lock)
                    {
                        _streamWriter.WriteLine(BuildDelimitedLine(_currentTime.Value, delimiter, _currentLine));
                    } 
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in write to file", ex, "WriteDelimited");
                throw;
            }
        }

        /// <summary>
        /// Writes date and time, then the device name before the first tag of each device, then one
        /// value per tag. For example, line ["1.5", null, "3"] for Dev1/T1, Dev1/T2 and Dev2/T3
        /// gives date,time,Dev1,1.5,-,Dev2,3, which lines up with the header columns.
        /// </summary>
        private string BuildDelimitedLine(DateTime time, char delimiter, string[] line)
        {
            var sb = new StringBuilder();
            sb.Append(time.ToString(CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern));
            sb.Append(delimiter);
            sb.Append(time.ToString(Formats.DisplayTimeMillisecond));

            var previousDevice = "";
            var idx = 0;

            foreach (var tag in _tagHeaders)
            {
                if (previousDevice != tag.DeviceName)
                {
                    previousDevice = tag.DeviceName;
                    sb.Append(delimiter);
                    sb.Append(previousDevice);
                }
                sb.Append(delimiter);
                if (string.IsNullOrWhiteSpace(line[idx]))
                {
                    sb.Append("-");
                }
                else
                {
                    sb.Append(line[idx]);
                }
                idx++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// A missing value becomes "-". A DataContext of null or 0 means the value is written
        /// unconverted. Any other context is mapped to its temperature unit and converted into the
        /// export units.
        /// </summary>
        private string ReadValue(DataTag dataTag, IFormatProvider formatProvider)
        {
            if (!dataTag.Value.HasValue)
            {
                return "-";
            }

            if (dataTag.DataContext == null || dataTag.DataContext == 0)
            {
                return dataTag.Value.Value.ToString(formatProvider);
            }

            var tagUnit = Helper.ConvertToTemperatureUnit((TagDataContext)dataTag.DataContext);

            return TemperatureConverter.ConvertValue(dataTag.Value.Value, tagUnit, _exportUnits, false).ToString(formatProvider);
        }

        /// <summary>
        /// Fahrenheit is shown as the bare unit name; any other unit gets a leading space and a
        /// degree sign, for example " °C".
        /// </summary>
        private static string AppendTemperatureUnitConverter(TemperatureUnits unit)
        {
            return $"{((unit != TemperatureUnits.F) ? $" °{unit}" : $"{unit}")}";
        }
    }
}
