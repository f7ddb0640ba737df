/*
 * Writes alarm temperature readings to a delimited text file, one line per tag. WriteDelimited
 * first turns the whole queue into formatted lines. It then appends them to _filePath in one pass
 * while holding the shared DataLoggerBase._lock. BuildHeaders and BuildLine produce the same four
 * columns in the same order: date, time, data source and temperature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DalneTec.Common;
using DalneTec.Common.Logging;
using DalneTec.Common.Model;

namespace DalneTec.DataLoggers.Csv
{
    public class AlarmCsvLogger : CsvLogger
    {
        /// <summary>
        /// Null entries are dequeued and dropped, and the queue is always empty on return, even
        /// when the file write then fails.
        /// </summary>
        protected override void WriteDelimited(Queue<DataTag> tags, string delimiter)
        {
            List<string> logsToBeWritten = new List<string>();
            while (tags.Count > 0)
            {
                DataTag td = tags.Dequeue();
                if (td != null)
                {
                    logsToBeWritten.Add(BuildLine(td.DateTime, delimiter, td));
                }
            }

            try
            {
                // Opening in append mode keeps the lines already in the file and creates the file
                // if it does not exist.
                using (StreamWriter sw = new StreamWriter(_filePath, true))
                {
                    lock (DataLoggerBase._lock)
                    {
                        foreach (string log in logsToBeWritten)
                        {
                            sw.WriteLine(log);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are written to the error log and not rethrown, so Log returns normally.
                ErrorLogService.Error(GetType(), "Error in write to file", ex);
            }
        }

        protected override string BuildHeaders(string delimiter)
        {
            StringBuilder headers = new StringBuilder();

            headers.Append("[Date]");
            headers.Append(delimiter);
            headers.Append("[Time]");
            headers.Append(delimiter);
            headers.Append("[Data Source]");
            headers.Append(delimiter);
            // With delimiter ',' the header reads [Date],[Time],[Data Source],[Temperature
            // (unit)], where the unit comes from TemperatureUnit, and each BuildLine row fills the
            // same four columns.
            headers.Append($"[Temperature ({TemperatureUnit})]");

            return headers.ToString();
        }

        private string BuildLine(DateTime time, string delimiter, DataTag logData)
        {
            StringBuilder line = new StringBuilder();

            // The date uses the fixed yyyy-MM-dd pattern, while the time column's pattern comes
            // from Formats.DisplayTimeMillisecond.
            line.Append(time.ToString("yyyy-MM-dd"));
            line.Append(delimiter);
            line.Append(time.ToString(Formats.DisplayTimeMillisecond));
            line.Append(delimiter);
            line.Append(logData.TagId);
            line.Append(delimiter);
            line.Append(ReadValue(logData));

            return line.ToString();
        }
    }
}
