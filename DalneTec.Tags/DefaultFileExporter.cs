/*
 * Writes logged tag values from the data log service to export files as XML or delimited text. A
 * run queries tags, passes them to WriteToFile, and then closes the current writer, adding the XML
 * closing element first. Files are opened only by RollExportFile, which starts a new file whenever
 * the target path changes, giving one file per day when the output structure is Multiple. For
 * delimited output, values are grouped into one row per timestamp in the buffer _currentLine,
 * indexed in the column order of _tagHeaders. A row is flushed when the timestamp changes, when
 * the file rolls, or when the input ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using DalneTec.DALTATO.Common;
using DalneTec.DALTATO.Common.EntityDataModel;
using DalneTec.Common;
using System.Text;
using System.Threading.Tasks;
using System.Globalization;
using DalneTec.Tags.Resources;
using CommonServiceLocator;
using DalneTec.DALTATO.Common.SimpleExpressionEvaluator;

namespace DalneTec.Tags {
    public class DefaultFileExporter {
        /// <summary>
        /// Static, so every exporter instance shares it and writer calls from concurrent exports
        /// run one at a time. Monitor locks are reentrant, which lets WriteXml hold it while
        /// RollExportFile takes it again.
        /// </summary>
        static object _lock = new object();

        const string ExportFileName = "ExportFile";

        private DataExportConfiguration _config;
        private ProgressReporter _progressReporter;
        private DataLogService _logService;

        private List<TagId> _tagHeaders;
        private StreamWriter _streamWriter;
        private String _filePath;
        /// <summary>
        /// The constructor always overwrites this default with the caller's units.
        /// </summary>
        private TemperatureUnits _exportUnits = TemperatureUnits.F;
        /// <summary>
        /// One slot per entry in _tagHeaders; slot i holds the value for column i of the current
        /// row.
        /// </summary>
        private string[] _currentLine;
        /// <summary>
        /// Null means no row is buffered yet.
        /// </summary>
        private DateTime? _currentTime = null;

        public DefaultFileExporter(DataExportConfiguration config, ProgressReporter progressReporter, TemperatureUnits exportUnits) {
            _config = config;
            _progressReporter = progressReporter;
            _exportUnits = exportUnits;

            _logService = ServiceLocator.Current.GetInstance<DataLogService>();
            
            // Sorting by device keeps each device's tags next to each other, which WriteHeaders
            // and BuildDelimitedLine rely on to print each device name once before its group.
            // OrderBy is stable, so tags within one device keep their configured order.
            _tagHeaders = _config.Tags.OrderBy(x => x.DeviceName).ToList();
            _currentLine = new string[_tagHeaders.Count];

            // Creates the export directory if it is missing, so later StreamWriter calls have a
            // folder to write into.
            var fileInfo = new DirectoryInfo(_config.ExportPath);
            if (!fileInfo.Exists) {
                fileInfo.Create();
            }
        }

        /// <summary>
        /// Run dataexport (should ONLY be called when export was run from settings)
        /// </summary>
        public async Task RunExport()
        {
            _progressReporter.Progress = 5;
            _progressReporter.LogLine(StringResources.FileExporter_QueryingDatabase);

            // Limited by start date, end date and the configured tags, unlike the boot path, which
            // filters by start date only.
            var result = await this._logService.QueryFilter(_config.StartDate, _config.EndDate, _config.Tags);

            _progressReporter.Progress = 10;
            _progressReporter.LogLine(StringResources.FileExporter_Exporting);

            WriteToFile(result);

            // The writer is still null when the query returned no tags, because no file was ever
            // rolled open.
            lock (_lock) {
                if (_streamWriter != null) {
                    if (this._config.FileFormat == DataExportFileFormat.XML) {
                        _streamWriter.WriteLine("</DALTATOLoggedData>");
                    }
                    _streamWriter.Close();
                    _streamWriter.Dispose();
                }
            }

            _progressReporter.Progress = 100;
            _progressReporter.LogLine(StringResources.FileExporter_Complete);
        }

        /// <summary>
        /// Run dataexport from boot (Should ONLY be called when an export needs to happen when DALTATO is initiaing at boot)
        /// </summary>
        public async Task RunLoggedDataExport()
        {
            
            // Reports no progress, unlike RunExport.
            var result = await this._logService.QueryLog(_config.StartDate);
            WriteToFile(result);

            lock (_lock)
            {
                if (_streamWriter != null)
                {
                    if (this._config.FileFormat == DataExportFileFormat.XML)
                    {
                        _streamWriter.WriteLine("</DALTATOLoggedData>");
                    }
                    _streamWriter.Close();
                    _streamWriter.Dispose();
                }
            }
           
        }

        /// <summary>
        /// With Multiple structure and a tag time, the name gains the day, as in
        /// ExportFile_yyyy-MM-dd, so a change of day changes the path and starts a new file. With
        /// single structure or no time, the name stays "ExportFile" and one file is used for the
        /// whole run.
        /// </summary>
        private void RollExportFile(DateTime? tagTime) {
            try {
                var name = ExportFileName;

                if (_config.OutputStructure == DataExportOutputStructure.Multiple && tagTime.HasValue) {
                    name = $"{name}_{tagTime.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}";
                }

                if (_config.FileFormat == DataExportFileFormat.XML) {
                    var filePath = Path.Combine(_config.ExportPath, $"{name}.xml");


                    // Same path as the open file means nothing happens, so most calls return
                    // without touching the writer.
                    if (filePath != _filePath) {

                        _progressReporter.LogLine($"{StringResources.FileExporter_CreatingFile} {filePath}");
                        lock (_lock) {
                            if (_streamWriter != null) {
                                _streamWriter.WriteLine("</DALTATOLoggedData>");
                                _streamWriter.Close();
                                _streamWriter.Dispose();
                            }

                            _filePath = filePath;
                            // StreamWriter(path) overwrites a file that already exists at that
                            // path.
                            _streamWriter = new StreamWriter(filePath);
                            _streamWriter.Write("<?xml version=\"1.0\"?>\n");
                            _streamWriter.WriteLine("<DALTATOLoggedData xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");
                        }
                    }
                } else {
                    var filePath = Path.Combine(_config.ExportPath, $"{name}.csv");




                    if (filePath != _filePath) {
                        _progressReporter.LogLine($"{StringResources.FileExporter_CreatingFile} {filePath}");

                        lock (_lock) {
                            if (_streamWriter != null) {
                                // Writes the row still pending for the old file and resets the
                                // buffer, so values from before the roll don't end up in the new
                                // file.
                                _streamWriter.WriteLine(BuildDelimitedLine(_currentTime.Value, _config.Delimiter, _currentLine));
                                Array.Clear(_currentLine, 0, _currentLine.Length);
                                _currentTime = null;

                                _streamWriter.Close();
                                _streamWriter.Dispose();
                            }

                            _filePath = filePath;
                            _streamWriter = new StreamWriter(filePath);                            
                        }
                        // Called after the lock is released; WriteHeaders takes the lock itself.
                        this.WriteHeaders(_config.Delimiter);
                    }
                }
            } catch (Exception ex) {
                ErrorLogService.Error(this.GetType(), "Data Export initialize file Error", ex, "RollExportFile");
                // Rethrown after logging. WriteXml and WriteDelimited catch it, which ends their
                // loop for the remaining tags.
                throw; 
            }
        }

        private void WriteToFile(IEnumerable<DataTag> tags) {
            switch (this._config.FileFormat) {
                case DataExportFileFormat.CSV:
                    this.WriteDelimited(tags, _config.Delimiter);
                    break;
                case DataExportFileFormat.XML:
                    this.WriteXml(tags);
                    break;
                default:
                    // Any other format falls back to a comma whatever delimiter is configured.
                    this.WriteDelimited(tags, ',');
                    break;
            }
        }

        /// <summary>
        /// Builds "[Date]", "[Time]" and then one group per device: "[Device]" followed by one
        /// "[tag (units)]" column per tag. For tags A/t1, A/t2, B/t3 and a comma, there are two
        /// groups: "[Device],[t1 (...)],[t2 (...)]" and "[Device],[t3 (...)]".
        /// </summary>
        private void WriteHeaders(Char delimiter) {
            try {
                Dictionary<string, string> deviceNameToTagName = new Dictionary<string, string>();

                foreach (var tagHeader in this._tagHeaders) {
                    if (!deviceNameToTagName.ContainsKey(tagHeader.DeviceName)) {
                        deviceNameToTagName.Add(tagHeader.DeviceName, "[Device]");
                    }

                    deviceNameToTagName[tagHeader.DeviceName] += string.Format("{0}[{1} ({2} {3})]", delimiter, tagHeader.TagName, StringResources.Temp_Units_In_Header, AppendTemperatureUnitConverter(this._exportUnits));
                }

                var headerlineBuilder = new StringBuilder();
                headerlineBuilder.Append("[Date]");
                headerlineBuilder.Append(delimiter);
                headerlineBuilder.Append("[Time]");

                foreach (var pair in deviceNameToTagName.Values) {
                    headerlineBuilder.Append(delimiter);
                    headerlineBuilder.Append(pair);
                }

                lock (_lock) {
                    _streamWriter.WriteLine(headerlineBuilder.ToString());
                }
            } catch (Exception ex) {
                // Header errors are logged and not rethrown, so the data rows are still written.
                ErrorLogService.Error(this.GetType(), "Error in write to file", ex, "WriteHeaders");
            }
            
        }

        /// <summary>
        /// Writes one element per tag with no grouping by time. Times are converted to UTC and
        /// written in the round-trip "o" format.
        /// </summary>
        private void WriteXml(IEnumerable<DataTag> tags) {
            try {
                lock (_lock) {
                    foreach (var tag in tags) {
                        RollExportFile(tag.DateTime);
                        var tagLine = new XElement("Tag",
                                new XAttribute("Time", tag.DateTime.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)),
                                new XAttribute("Device", tag.DeviceName),
                                new XAttribute("TagID", tag.TagName),
                                new XAttribute("Value", this.ReadValue(tag)));

                        // DisableFormatting keeps each element on a single line.
                        this._streamWriter.WriteLine(tagLine.ToString(SaveOptions.DisableFormatting));
                    }
                }
            } catch (Exception ex) {
                ErrorLogService.Error(this.GetType(), "Error in write to file", ex, "WriteXml");
            }
        }

        private void WriteDelimited(IEnumerable<DataTag> tags, Char delimiter) {
            try {
                foreach (var logData in tags) {
                    RollExportFile(logData.DateTime);

                    if (!_currentTime.HasValue) {
                        _currentTime = logData.DateTime;
                    }

                    var time = logData.DateTime;

                    // Each timestamp makes one row only if tags arrive sorted by time. Times t1,
                    // t2, t1 give three rows, and the second t1 row starts from a cleared buffer.
                    if (time != _currentTime.Value) {
                        lock (_lock) {
                            _streamWriter.WriteLine(BuildDelimitedLine(_currentTime.Value, delimiter, _currentLine));   
                            Array.Clear(_currentLine, 0, _currentLine.Length);
                        }

                        _currentTime = time;
                    }
                    // Matched on both device and tag name. Tags not in the headers are skipped,
                    // and a duplicated header only ever receives values at its first index.
                    var index = _tagHeaders.FindIndex(x => x.DeviceName == logData.DeviceName && x.TagName == logData.TagName);

                    if (index >= 0) {
                        // A second value for the same tag at the same time overwrites the first.
                        _currentLine[index] = this.ReadValue(logData);
                    }
                }

                // Flushes the last buffered row. The buffer and _currentTime are left as they are.
                if (_currentTime.HasValue) {
                    lock (_lock) {
                        _streamWriter.WriteLine(BuildDelimitedLine(_currentTime.Value, delimiter, _currentLine));
                    }
                }
            } catch (Exception ex) {
                ErrorLogService.Error(this.GetType(), "Error in write to file", ex, "WriteDelimited");
            }
        }

        /// <summary>
        /// Layout: date, time, then for each device its name followed by its tag values, with "-"
        /// for empty slots. For headers A/t1, A/t2, B/t3 and line ["1.5", null, "7"] with a comma,
        /// this gives "date,time,A,1.5,-,B,7".
        /// </summary>
        private string BuildDelimitedLine(DateTime time, Char delimiter, string[] line) {
            var builder = new StringBuilder();
            // Only the pattern comes from the invariant culture. Formatting still uses the current
            // culture, whose date separator replaces "/".
            builder.Append(time.ToString(CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern));
            builder.Append(delimiter);
            builder.Append(time.ToString(Formats.DisplayTimeMillisecond));

            var lastDevice = "";
            var lineIndex = 0;
            foreach (var tag in _tagHeaders) {
                if (lastDevice != tag.DeviceName) {
                    lastDevice = tag.DeviceName;
                    builder.Append(delimiter);
                    builder.Append(lastDevice);
                }
                builder.Append(delimiter);
                if (string.IsNullOrWhiteSpace(line[lineIndex])) {
                    builder.Append("-");
                } else {
                    builder.Append(line[lineIndex]);
                }
                            
                lineIndex++;
            }

            return builder.ToString();
        }

        /// <summary>
        /// A null value gives "-". A tag with no data context, or with the FolderScript context, is
        /// printed as stored. Any other context is mapped to a temperature unit and converted to
        /// the export units before printing.
        /// </summary>
        private string ReadValue(DataTag dataTag) {
            if (dataTag.Value == null)
                return "-";

            if (dataTag.DataContext == null || dataTag.DataContext == (short)TagDataContext.FolderScript) {
                return dataTag.Value.ToString();
            }

            var unit = Helper.ConvertToTemperatureUnit((TagDataContext)dataTag.DataContext);

            return (TemperatureConverter.ConvertValue(dataTag.Value.Value, unit, _exportUnits)).ToString();
        }
        /// <summary>
        /// Appends the units in the case that there is no correct symbol to be shown.
        /// </summary>
        private String AppendTemperatureUnitConverter(TemperatureUnits unit) {
            // K returns "K" with no space or degree sign. Any other unit gets a leading space and
            // a degree sign, so F gives " °F".
            switch (unit) {
                case TemperatureUnits.K:
                    return unit.ToString() ?? "";
                default:
                   return $" °{unit}";
            }            
        }
    }
}
