/*
 * Stores data tags as one-line Tag elements inside a LoggedData root and reads them back by time
 * range. Log takes the file lock, archives at the disk limit, waits, rolls and auto-archives.
 * WriteXml then appends each tag by overwriting the closing root tag at the end of the file and
 * writing it again, so it relies on the file ending in "</LoggedData>". Reading goes line by line
 * rather than parsing the whole document, and each file keeps the tags in [dtFrom, dtTo).
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Linq;
using DalneTec.Common;
using DalneTec.Common.Logging;
using DalneTec.Common.Model;
using DalneTec.Common.Settings;

namespace DalneTec.DataLoggers.Xml
{
    /// <summary>
    /// Writes to xml file.
    /// </summary>
    public class XmlLogger : DataLoggerBase, IFileSystem
    {
        /// <summary>
        /// Initialize.
        /// </summary>
        /// <param name="logSettings"></param>
        public void Initialize(LogSettings logSettings)
        {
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
                if (!tags.Any())
                    return;

                if (IsDiskLimitReached)
                {
                    ArchiveFiles();
                }

                WaitForFile();

                RollFile(false);
                AutoArchive();

                WriteXml(tags);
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
                foreach (FileInfo logFile in new DirectoryInfo(_logPath).GetFiles().OrderBy(x => x.CreationTimeUtc))
                {
                    tags.AddRange(ReadXmlFile(logFile, dtFrom, dtTo));
                }
                
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in querying data from file", ex, System.Reflection.MethodBase.GetCurrentMethod()!.Name);
            }

            return tags;
        }

        public IEnumerable<DataTag> QueryWithFilter(DateTime dtFrom, DateTime dtTo, IEnumerable<TagId> tagIds)
        {
            List<DataTag> tags = new List<DataTag>();
            try
            {
                var logFiles = new DirectoryInfo(_logPath).GetFiles().OrderBy(x => x.CreationTimeUtc);
                List<string> tagNames = tagIds.Select(x => x.ToString()).ToList();
                foreach (FileInfo logFile in logFiles)
                {
                    tags.AddRange(ReadXmlFile(logFile, dtFrom, dtTo)
                        .Where(t => tagNames.Contains(t.TagId)));
                }

            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in querying data from file", ex, System.Reflection.MethodBase.GetCurrentMethod()!.Name);
            }

            return tags;
        }

        public void Archive()
        {
            ArchiveFiles();
        }

        #region Private

        /// <summary>
        /// Opens the existing file at _filePath with FileMode.Open, so the file must already exist.
        /// Failures are logged, not thrown.
        /// </summary>
        private void WriteXml(Queue<DataTag> tags)
        {
            try
            {
                using (var stream = File.Open(_filePath!, FileMode.Open, FileAccess.Write, FileShare.Read))
                {
                    lock (_lock)
                    {
                        bool flag = true;

                        while (tags.Count > 0)
                        {
                            // Only the first tag of a call can also rewind the line break after
                            // the closing tag, and only while the file holds just its header (147
                            // characters and a line break). Every later tag rewinds the 13 bytes of
                            // "</LoggedData>".
                            if (new FileInfo(_filePath!).Length == 147 + Environment.NewLine.Length && flag)
                            {
                                // With a two-byte line break, the header-only length is 149, so
                                // writing starts at 149 - 13 - 2 = 134. That overwrites the line
                                // break as well as the closing tag. In every other case writing
                                // starts 13 bytes from the end.
                                stream.Position = stream.Length - 13 - Environment.NewLine.Length;
                                flag = false;
                            }
                            else
                                stream.Position = stream.Length - 13; //adjusting position by 13 to remove </LoggedData> tag so that we can append data to file.

                            // The position is set before dequeuing. A null entry therefore writes
                            // nothing, the file length stays the same, and the next iteration
                            // recomputes the position.
                            DataTag? dataTag = tags.Dequeue();
                            if (dataTag == null) continue;

                            // The TagId built from the stored string supplies the Device and TagID
                            // attributes. ReadXmlLine reads these back into DeviceName and
                            // TagName, not into TagId.
                            TagId tagId = TagId.TagIdFromString(dataTag.TagId);

                            var valueRead = ReadValue(dataTag);

                            // DisableFormatting keeps each element on one line, which ReadXmlLine
                            // needs because it parses line by line. The time is written as UTC in
                            // round-trip ("o") form, the first format ParseXmlDateTime tries.
                            var csvToWrite = new XElement("Tag",
                                new XAttribute("Time", dataTag.DateTime.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)),
                                new XAttribute("Device", tagId.DeviceName!),
                                new XAttribute("TagID", tagId.TagName!),
                                new XAttribute("Value", valueRead)).ToString(SaveOptions.DisableFormatting);

                            // A fresh closing tag follows each element, so the next append can
                            // rewind 13 bytes again. The separator here is always "\n", whatever
                            // Environment.NewLine is.
                            var toWrite = csvToWrite + "\n</LoggedData>"; //writes the content as an xml with a newline.
                            // Encoding.ASCII writes one byte per character, which keeps the
                            // 13-byte rewind in step with "</LoggedData>". Any non-ASCII character
                            // in a name or value becomes '?'.
                            stream.Write(Encoding.ASCII.GetBytes(toWrite), 0, Encoding.ASCII.GetByteCount(toWrite));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in write to file", ex, System.Reflection.MethodBase.GetCurrentMethod()!.Name);
            }
        }

        /// <summary>
        /// reading the xml data starting from 2nd line.
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="dtFrom"></param>
        /// <param name="dtTo"></param>
        /// <returns></returns>
        private List<DataTag> ReadXmlFile(FileInfo fileInfo, DateTime dtFrom, DateTime dtTo)
        {
            List<DataTag> loggerList = new List<DataTag>();
            try
            {
                lock (_readLock)
                {
                    using (var sr = new StreamReader(fileInfo.FullName)) //opens the file
                    {
                        string? line;
                        while ((line = sr.ReadLine()) != null) //reads the lines till file end
                        {
                            var tag = ReadXmlLine(line);//reads required lines only

                            if (tag != null)
                            {
                                // Reading stops at the first tag later than dtTo, which assumes
                                // tags in a file are in time order. A tag exactly at dtTo is
                                // neither returned nor stops the scan.
                                if (tag.DateTime > dtTo)
                                {
                                    return loggerList;
                                }
                                    
                                if(tag.DateTime < dtFrom)
                                    continue;

                                if (tag.DateTime >= dtFrom && tag.DateTime < dtTo)
                                    loggerList.Add(tag);
                               
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A line that fails to parse ends reading of this file, and the tags gathered from
                // it so far are still returned.
                Console.WriteLine(ex.Message);
                ErrorLogService.Error(GetType(), "Error in reading data from file", ex, System.Reflection.MethodBase.GetCurrentMethod()!.Name);
            }
            return loggerList;
        }


        /// <summary>
        /// reading the content from xml.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private DataTag? ReadXmlLine(string line)
        {
            DataTag? dataTag = null;

            // The XML declaration, the schema line and the closing tag are skipped by substring
            // match. Every other line must be a complete element, or XElement.Parse throws and
            // ReadXmlFile catches the error.
            if (!line.Contains("xml version") && !line.Contains("XMLSchema") && !line.Contains("</LoggedData>"))
            {
                XElement? attributes = XElement.Parse(line);
                var timeAttribute = attributes.Attribute("Time");
                // An element without a Time attribute returns null, and ReadXmlFile ignores it.
                if (timeAttribute != null)
                {
                    // Value is converted with the invariant culture. A missing Value attribute
                    // converts to 0, while non-numeric text throws.
                    dataTag = new DataTag
                    {
                        DateTime = ParseXmlDateTime(timeAttribute.Value),
                        DeviceName = (string?)attributes.Attribute("Device"),
                        TagName = (string?)attributes.Attribute("TagID"),
                        Value = Convert.ToDouble((string?)attributes.Attribute("Value"), CultureInfo.InvariantCulture)
                    };
                }

            }
            return dataTag;
        }

        /// <summary>
        /// Parsing the time string to datetime format for different cultures.
        /// </summary>
        /// <param name="timeToParse"></param>
        /// <returns></returns>
        private static DateTime ParseXmlDateTime(string timeToParse)
        {
            DateTime timeToReturn;

            // Round-trip UTC is tried first, then three fixed patterns with two-digit years and a
            // colon before the milliseconds, parsed with DateTimeStyles.None.
            if (DateTime.TryParseExact(timeToParse, "o", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out timeToReturn)) return timeToReturn;

            if (DateTime.TryParseExact(timeToParse, "MM/dd/yy HH:mm:ss:fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out timeToReturn)) return timeToReturn;

            if (DateTime.TryParseExact(timeToParse, "MM-dd-yy HH:mm:ss:fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out timeToReturn)) return timeToReturn;

            if (DateTime.TryParseExact(timeToParse, "MM/dd/yy hh:mm:ss:fff tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out timeToReturn)) return timeToReturn;

            // If no pattern matches, timeToReturn holds DateTime.MinValue. ReadXmlFile then skips
            // the tag as earlier than dtFrom, unless dtFrom is itself MinValue.
            return timeToReturn;
        }
        #endregion
    }
}
