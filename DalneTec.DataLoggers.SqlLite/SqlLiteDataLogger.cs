/*
 * Stores time-stamped tag samples, video recording records, frame numbers and named settings in a
 * local SQLite database file, and reads them back. The constructor finds the file through shared
 * settings, creates the directory, file and tables when needed, and builds the connection string
 * that every later call reuses. Each public method opens its own short-lived connection, runs its
 * SQL and closes the connection in a finally block, so no connection is held between calls. Writes
 * take a shared lock object, and most of them run inside a transaction; reads run without the
 * lock. Date and time values are stored as DateTime.Ticks, so every range filter compares 64-bit
 * integers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.DALTATO.Common.EntityDataModel;
using DalneTec.Tags;
using CommonServiceLocator;

namespace DalneTec.DataLoggers.SqlLite
{
    /// <summary>
    /// Exported under both interfaces with DBType metadata "SQLLite", so a MEF consumer can pick
    /// this logger by that metadata value among other exports of the same contract.
    /// </summary>
    [Export(typeof(IDataLogger))]
    [Export(typeof(IRecordingDB))]
    [ExportMetadata("DBType", "SQLLite")]
    public class SqlLiteDataLogger : IDataLogger, IRecordingDB
    {
        /// <summary>
        /// Resolved once in the constructor. Later calls read column lists and value lists from it
        /// to build SQL text, so those strings must match the schema that CreateTableCommands
        /// creates.
        /// </summary>
        private SettingsBase _settings;
        /// <summary>
        /// Set by SetConnectionString and shared by every method; it stays empty until the
        /// constructor sets it.
        /// </summary>
        private String _connectionString = string.Empty;
        /// <summary>
        /// Holds the directory from the settings at first, then the full database file path once
        /// Path.Combine adds the database name.
        /// </summary>
        private String _sqLitePath = string.Empty;

        /// <summary>
        /// Runs all one-time setup. When it returns, the directory, the database file and the
        /// configured tables exist and the connection string is set. Any failure here, whether from
        /// the service locator, the file system or a table command, propagates, so the caller gets
        /// no instance.
        /// </summary>
        public SqlLiteDataLogger()
        {
            // A ServiceLocator provider must be configured before construction; without one, this
            // line throws and no logger is created.
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            _sqLitePath = _settings.DataManagementSettings.SQLitePath;
            // CreateDirectory also creates missing parent folders, so a nested path from the
            // settings works on first run.
            if (!Directory.Exists(_sqLitePath)) Directory.CreateDirectory(_sqLitePath);

            _sqLitePath = Path.Combine(_sqLitePath, _settings.SQLiteDatabaseName);
            // The connection string has to be set before the table setup below, because that setup
            // and every later method connect with it.
            SetConnectionString(_sqLitePath);
            // CreateFile writes an empty database file, and the tables are added next. An existing
            // file is left untouched, so stored data survives restarts.
            if (!File.Exists(_sqLitePath)) SQLiteConnection.CreateFile(_sqLitePath);

            using (var connection = new SQLiteConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(connection))
                    using (var transaction = connection.BeginTransaction())
                    {
                        // All configured statements run in one transaction on one command. If
                        // every statement succeeds, they all commit; if any throws, the
                        // transaction is disposed uncommitted and the exception leaves the
                        // constructor. These statements run on every start, including against an
                        // existing file, so they must succeed when the tables already exist.
                        foreach (var createCommandText in _settings.CreateTableCommands)
                        {
                            command.CommandText = createCommandText;
                            command.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
                finally
                {
                    // Close in the finally block runs even when a statement throws, and the using
                    // block then also disposes the connection.
                    connection.Close();
                }
            }

            // The lock object is created only after the tables exist. If the setup above throws,
            // construction fails, so no instance with a null lock can be used.
            _dbWriteLock = new object();
        }


        /// <summary>
        /// Takes no action. The path, file and tables are already prepared by the constructor, so
        /// Log can be called without calling this first.
        /// </summary>
        public void Initialize(DataLogSettings dataLogSettings)
        {
        }

        /// <summary>
        /// Takes no action on the passed settings, like the other overload.
        /// </summary>
        public void Initialize(LogSettings logSettings)
        {
        }

        /// <summary>
        /// Shared by every method that writes, so within one instance inserts, updates and deletes
        /// run one at a time. It does not coordinate with other instances or other processes using
        /// the same file, and reads never take it.
        /// </summary>
        private object _dbWriteLock;

        /// <summary>
        /// Called only from the constructor, so the connection string stays fixed for the lifetime
        /// of the instance.
        /// </summary>
        private void SetConnectionString(string path)
        {
            // Version=3 selects the SQLite 3 file format. "foreign keys = true" turns on foreign
            // key enforcement for each connection opened with this string, because SQLite checks
            // foreign keys only on connections that ask for it.
            _connectionString = String.Format("data source={0};Version=3;foreign keys = true", path);
        }

        /// <summary>
        /// Writes each tag in the queue as one DataTag row, all inside a single transaction. The
        /// queue is only enumerated, not dequeued, so the caller still holds its items afterwards.
        /// Any failure is logged and swallowed; because Commit is then never reached, none of that
        /// batch's rows are stored.
        /// </summary>
        public void Log(Queue<DataTag> tags)
        {
            // An empty queue returns before any connection is opened. A null queue throws here,
            // outside the try, so that exception reaches the caller.
            if (!tags.Any())
                return;
            try
            {

                using (var connection = new SQLiteConnection(_connectionString))
                {
                    try
                    {
                        connection.Open();
                        using (var command = new SQLiteCommand(connection))
                        {
                            // The lock is taken after the connection opens and is held for the
                            // whole batch, so a large queue keeps other writers in this instance
                            // waiting until the commit.
                            lock (_dbWriteLock)
                            {
                                using (var transaction = connection.BeginTransaction())
                                {
                                    foreach (var tag in tags)
                                    {
                                        // One command object is reused for every tag, and its text
                                        // is set again on each pass.
                                        command.CommandText =
                                            "insert into DataTag (DateTime,DeviceName,TagName,IsTriggered,Label,Value,TriggerInformation,DataContext)" +
                                            "values (@datetime,@devicename,@tagname,@istriggered,@label,@value,@triggerinformation,@datacontext)";
                                        // Stored as ticks, where one second is 10,000,000 ticks;
                                        // this is why the range queries below can compare plain
                                        // integers.
                                        command.Parameters.AddWithValue("@datetime", tag.DateTime.Ticks);
                                        command.Parameters.AddWithValue("@devicename", tag.DeviceName);
                                        command.Parameters.AddWithValue("@tagname", tag.TagName);
                                        command.Parameters.AddWithValue("@istriggered", tag.IsTriggered);
                                        command.Parameters.AddWithValue("@label", tag.Label);
                                        // Rounds to two decimals, so 21.4567 becomes 21.46. A tag
                                        // without a value is written as SQL NULL, and the readers
                                        // below turn that back into an unset Value.
                                        command.Parameters.AddWithValue("@value", tag.Value.HasValue ? (object) Math.Round(tag.Value.Value, 2) : null);
                                        command.Parameters.AddWithValue("@triggerinformation", tag.TriggerInformation);
                                        command.Parameters.AddWithValue("@datacontext", tag.DataContext);
                                        
                                        command.ExecuteNonQuery();
                                    }
                                    // Commit runs only after every insert has succeeded. An
                                    // exception before this point disposes the transaction, which
                                    // rolls back the whole batch.
                                    transaction.Commit();
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so callers of Log never see a database failure.
                ErrorLogService.Error(GetType(), "Error when logging data", ex, "Log");
            }
        }

        /// <summary>
        /// Returns each distinct device and tag name pair that has at least one sample in the tick
        /// range, sorted by device name and then tag name. There is no catch, so a failure reaches
        /// the caller after the connection is closed.
        /// </summary>
        public IEnumerable<TagId> QueryTagsAvailable(DateTime dtFrom, DateTime dtTo)
        {
            var tagIds = new List<TagId>();

            // Both bounds become ticks and are written into the SQL text as integers. The range
            // includes samples stamped exactly at dtFrom and exactly at dtTo.
            var tFrom = dtFrom.Ticks;
            var tTo = dtTo.Ticks;
            using (var connection = new SQLiteConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(connection))
                    {
                        // DISTINCT collapses the many samples of one tag into a single pair.
                        command.CommandText =
                            string.Format(
                                "select distinct DeviceName,TagName from DataTag where (DateTime >= {0} AND DateTime <= {1}) order by DeviceName,TagName",
                                tFrom, tTo);
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The two stored strings are passed back through
                                // TagId.TagIdFromString, which builds the identifier from them.
                                tagIds.Add(TagId.TagIdFromString(reader["DeviceName"].ToString(),
                                    reader["TagName"].ToString()));
                            }
                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
            return tagIds;
        }

        /// <summary>
        /// Reads every DataTag row stamped between dtFrom and dtTo, both inclusive, ordered by
        /// time. On failure the error is logged and the rows read before it are still returned, so
        /// the list can be partial.
        /// </summary>
        public IEnumerable<DataTag> Query(DateTime dtFrom, DateTime dtTo)
        {
            var dataTags = new List<DataTag>();
            var tFrom = dtFrom.Ticks;
            var tTo = dtTo.Ticks;
            using (var connection = new SQLiteConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(connection))
                    {
                        // When dtFrom is later than dtTo, no row can match and the result is an
                        // empty list.
                        command.CommandText = string.Format("select DataTagId,DateTime,DeviceName,TagName,Label,Value,IsTriggered,TriggerInformation,DataContext from DataTag where (DateTime >= {0} AND DateTime <= {1}) order by DateTime", tFrom, tTo);
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // DateTime is rebuilt from the stored ticks. A NULL Label or
                                // TriggerInformation arrives as DBNull, whose text is empty, so
                                // those properties become empty strings rather than null.
                                var dataTag = new DataTag
                                {
                                    DataTagId = Convert.ToInt32(reader["DataTagId"]),
                                    DateTime = new DateTime((long) reader["DateTime"]),
                                    DeviceName = reader["DeviceName"].ToString(),
                                    TagName = reader["TagName"].ToString(),
                                    Label = reader["Label"]?.ToString(),
                                    IsTriggered = Convert.ToInt32(reader["IsTriggered"]),
                                    TriggerInformation = reader["TriggerInformation"]?.ToString()
                                };

                                // A NULL Value column leaves Value unset, which matches the NULL
                                // that Log writes for tags without a value.
                                if (reader["Value"] != null && reader["Value"] != DBNull.Value)
                                {
                                    dataTag.Value = Convert.ToDouble(reader["Value"]);
                                }

                                // DataContext is set only when the column is not NULL.
                                // Convert.ToInt16 requires the stored number to fit in 16 bits; a
                                // value such as 40000 would throw, end the read and leave a logged
                                // error with a partial list.
                                if (!DBNull.Value.Equals(reader["DataContext"]))
                                {
                                    dataTag.DataContext = Convert.ToInt16(reader["DataContext"]);
                                }

                                dataTags.Add(dataTag);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged and swallowed; the list built so far is returned below.
                    ErrorLogService.Error(GetType(), "Unable the query the Logged Data from Database", ex, "Query");
                }
                finally
                {
                    connection.Close();
                }
            }

            return dataTags;
        }

        /// <summary>
        /// Reads every DataTag row stamped at or before dtFrom, so dtFrom serves as the upper
        /// bound. The query has no ORDER BY, so rows come back in whatever order SQLite returns
        /// them. Failures are logged, and a partial or empty list is returned.
        /// </summary>
        public IEnumerable<DataTag> Query(DateTime dtFrom)
        {
            var dataTags = new List<DataTag>();
            var tFrom = dtFrom.Ticks;
            using (var connection = new SQLiteConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(connection))
                    {
                        command.CommandText = string.Format("select DataTagId,DateTime,DeviceName,TagName,Label,Value,IsTriggered,TriggerInformation,DataContext from DataTag where DateTime <= {0} ", tFrom);
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var dataTag = new DataTag
                                {
                                    DataTagId = Convert.ToInt32(reader["DataTagId"]),
                                    DateTime = new DateTime((long)reader["DateTime"]),
                                    DeviceName = reader["DeviceName"].ToString(),
                                    TagName = reader["TagName"].ToString(),
                                    Label = reader["Label"]?.ToString(),
                                    IsTriggered = Convert.ToInt32(reader["IsTriggered"]),
                                    TriggerInformation = reader["TriggerInformation"]?.ToString()
                                };

                                // Same NULL handling as the ranged Query: a missing value leaves
                                // Value unset.
                                if (reader["Value"] != null && reader["Value"] != DBNull.Value)
                                {
                                    dataTag.Value = Convert.ToDouble(reader["Value"]);
                                }

                                if (!DBNull.Value.Equals(reader["DataContext"]))
                                {
                                    dataTag.DataContext = Convert.ToInt16(reader["DataContext"]);
                                }

                                dataTags.Add(dataTag);
                            }
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    // Logged in the same way as the ranged overload, and the caller gets whatever
                    // rows were read.
                    ErrorLogService.Error(GetType(), "Unable the query the Logged Data from Database", ex, "Query");
                }
                finally
                {
                    connection.Close();
                }
            }

            return dataTags;
        }

        /// <summary>
        /// Reads samples for a chosen set of device and tag pairs between dtFrom and dtTo, one
        /// day-long window at a time. The filter is built once as OR-ed parameterized conditions,
        /// and the same parameter values are bound again for each window. Results from all windows
        /// are appended in window order, and each window is sorted by time.
        /// </summary>
        public IEnumerable<DataTag> QueryWithFilter(DateTime dtFrom, DateTime dtTo, IEnumerable<TagId> tagIds)
        {
            var dataTags = new List<DataTag>();
            // An empty tag list returns an empty list without touching the database; a null list
            // throws here.
            if (!tagIds.Any()) return dataTags;
            var tagIdConditions = new StringBuilder();
            var tagIdParameters = new List<KeyValuePair<string, string>>();
            var appendOR = false;
            var parameterIndex = 0;
            // Each pair gets its own numbered parameter names. For two pairs the condition reads
            // (DeviceName = @deviceName0 AND TagName = @tagName0) OR (DeviceName = @deviceName1
            // AND TagName = @tagName1), with parameterIndex going 0 and then 1.
            foreach (var tagId in tagIds)
            {
                if (appendOR) tagIdConditions.Append(" OR ");
                tagIdConditions.Append("(");
                tagIdConditions.Append("DeviceName = @deviceName" + parameterIndex);
                tagIdConditions.Append(" AND ");
                tagIdConditions.Append("TagName = @tagName" + parameterIndex);
                tagIdConditions.Append(")");
                // Null device or tag names are bound as empty strings, so they match only rows
                // that store an empty name.
                tagIdParameters.Add(new KeyValuePair<string, string>("@deviceName" + parameterIndex, tagId.DeviceName ?? string.Empty));
                tagIdParameters.Add(new KeyValuePair<string, string>("@tagName" + parameterIndex, tagId.TagName ?? string.Empty));
                appendOR = true;
                parameterIndex++;
            }
            

            // The range is walked in one-day steps from dtFrom, so the first window runs from
            // dtFrom to dtFrom plus one day.
            DateTime dateTime1 = dtFrom;
            DateTime dateTime2 = dtFrom.AddDays(1);

            // For example, from day 1 00:00 to day 3 12:00 gives the windows day 1 to day 2, day 2
            // to day 3, and day 3 to day 3 12:00; the last one is cut short by the clamp below.
            // The start then moves to day 4, which is past dtTo, and the loop ends. When dtTo is
            // not after dtFrom, the loop never runs and the result is empty.
            while (dateTime1 < dtTo)
            {
                //while pushing the T2 in while loop, if T2 is crossing the toTime, assign T2 to toTime
                if (dateTime2 > dtTo)
                    dateTime2 = dtTo;

                // The window bounds are written into the SQL text as tick integers, and both ends
                // are inclusive.
                long subtractedDateTime1 = dateTime1.Ticks;
                long subtractedDateTime2 = dateTime2.Ticks;

                // A new connection is opened for each window, so windows stand alone: an error in
                // one is logged and the loop moves on to the next.
                using (var connection = new SQLiteConnection(_connectionString))
                {
                    try
                    {
                        connection.Open();
                        using (var command = new SQLiteCommand(connection))
                        {
                            // The tag condition sits in its own parentheses, so its OR terms stay
                            // grouped under the AND with the time range.
                            command.CommandText = string.Format("select DataTagId,DateTime,DeviceName,TagName,IsTriggered,Label,Value,TriggerInformation,DataContext from DataTag where (DateTime >= {0} AND DateTime <= {1}) AND ({2}) order by DateTime", subtractedDateTime1, subtractedDateTime2, tagIdConditions.ToString());
                            // The command is created anew for each window, so the parameters are
                            // added again on every pass.
                            foreach (var parameter in tagIdParameters)
                            {
                                command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                            }
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    var dataTag = new DataTag
                                    {
                                        DataTagId = Convert.ToInt32(reader["DataTagId"]),
                                        DateTime = new DateTime((long) reader["DateTime"]),
                                        DeviceName = reader["DeviceName"].ToString(),
                                        TagName = reader["TagName"].ToString(),
                                        IsTriggered = Convert.ToInt32(reader["IsTriggered"]),
                                        Label = reader["Label"].ToString(),
                                        TriggerInformation = reader["TriggerInformation"]?.ToString()
                                    };
                                    double value;
                                    // Value is read by parsing the column's text. A NULL column
                                    // gives empty text, so the parse fails and Value stays unset.
                                    if (double.TryParse(reader["Value"].ToString(), out value))
                                    {
                                        dataTag.Value = value;
                                    }

                                    // Handles DataContext as Query does: it is set only when not
                                    // NULL, and the value must fit in a 16-bit integer.
                                    if (!DBNull.Value.Equals(reader["DataContext"]))
                                    {
                                        dataTag.DataContext = Convert.ToInt16(reader["DataContext"]);
                                    }

                                    dataTags.Add(dataTag);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rows from windows that already succeeded stay in the list, and the loop
                        // continues with the next window.
                        ErrorLogService.Error(GetType(), "Unable the query the Logged Data from Database", ex,
                            "QueryWithFilter");
                    }
                    finally
                    {
                        connection.Close();
                    }
                }

                // Both ends move forward one day. After a clamped end, the new start is already
                // past dtTo, so the loop exits.
                dateTime1 = dateTime1.AddDays(1);
                dateTime2 = dateTime2.AddDays(1);
            }

            return dataTags;
        }

        /// <summary>
        /// Deletes all DataTag rows between dtFrom and dtTo, both inclusive, under the write lock
        /// and inside one transaction. There is no catch, so a failure reaches the caller after the
        /// connection is closed.
        /// </summary>
        public void DeleteLoggedData(DateTime dtFrom, DateTime dtTo)
        {
            var tFrom = dtFrom.Ticks;
            var tTo = dtTo.Ticks;
            using (var connection = new SQLiteConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(connection))
                    {
                        lock (_dbWriteLock)
                        {
                            using (var transaction = connection.BeginTransaction())
                            {
                                command.CommandText =
                                    string.Format(
                                        "Delete from DataTag where (DateTime >= {0} AND DateTime <= {1})",
                                        tFrom, tTo);
                                command.ExecuteNonQuery();
                                transaction.Commit();
                            }
                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Deletes every DataTag row stamped at or before dtFrom, so dtFrom acts as a cut-off:
        /// older samples are removed and later ones are kept. Failures reach the caller.
        /// </summary>
        public void DeleteLoggedData(DateTime dtFrom)
        {
            var tFrom = dtFrom.Ticks;
            using (var connection = new SQLiteConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(connection))
                    {
                        lock (_dbWriteLock)
                        {
                            using (var transaction = connection.BeginTransaction())
                            {
                                command.CommandText =
                                    string.Format(
                                        "Delete from DataTag where DateTime <= {0}",
                                        tFrom);
                                command.ExecuteNonQuery();
                                transaction.Commit();
                            }
                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Takes no action; rows stay in the database until one of the delete methods removes them.
        /// </summary>
        public void Archive()
        {
        }

        /// <summary>
        /// Takes no action. Each method opens and closes its own connection, so there is no
        /// connection left to release.
        /// </summary>
        public void Close()
        {
            
        }

        #region Implementation of IRecordingDB

        /// <summary>
        /// Gets the list recordings as per the conditions specified between the two time intervals specified
        /// </summary>
        /// <param name="fromTime"></param>
        /// <param name="toTime"></param>
        /// <returns>IEnumerable<Recording> entities</returns>
        public IEnumerable<Recording> GetRecordings(DateTime fromTime, DateTime toTime)
        {
            var recordings = new List<Recording>();
            var tFrom = fromTime.Ticks;
            var tTo = toTime.Ticks;
            using (var connection = new SQLiteConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(connection))
                    {
                        // The selected columns come from RecordingColumns in the settings, and
                        // that list must include every column read by name below. If one is
                        // missing, the reader throws on that name, and since this method has no
                        // catch, the exception reaches the caller.
                        command.CommandText = string.Format("select {0}  from Recording where (DateTime >= {1} AND DateTime <= {2}) order by DateTime", _settings.RecordingColumns, tFrom, tTo);
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Some columns tolerate NULL: PreviewImage becomes an empty array,
                                // and MinTemp, MaxTemp, Duration and FrameRate become 0, because
                                // Convert turns a null object into zero. IsTriggered and
                                // CameraType have no such check, so a NULL in either makes
                                // Convert.ToInt32 throw on DBNull.
                                var recording = new Recording
                                {
                                    RecordingId = Convert.ToInt32(reader["RecordingId"]),
                                    DateTime = new DateTime((long)reader["DateTime"]),
                                    Path = reader["Path"].ToString(),
                                    DeviceName = reader["DeviceName"].ToString(),
                                    IsTriggered = Convert.ToInt32(reader["IsTriggered"]),
                                    PreviewImage = (byte[])(reader["PreviewImage"] != DBNull.Value ? reader["PreviewImage"] : new byte[0]),
                                    MinTemp = Convert.ToDouble(reader["MinTemp"] != DBNull.Value ? reader["MinTemp"] : null),
                                    MaxTemp = Convert.ToDouble(reader["MaxTemp"] != DBNull.Value ? reader["MaxTemp"] : null),
                                    Duration = Convert.ToInt64(reader["Duration"] != DBNull.Value ? reader["Duration"] : null),
                                    FrameRate = Convert.ToDouble(reader["FrameRate"] != DBNull.Value ? reader["FrameRate"] : null),
                                    CameraType = Convert.ToInt32(reader["CameraType"]),
                                    Label = reader["Label"].ToString()
                                };
                                recordings.Add(recording);
                            }
                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
            return recordings;
        }

        /// <summary>
        /// Gets the list recordings by camera type as per the conditions specified between the two time intervals specified
        /// </summary>
        /// <param name="cameraType">The camera type of the recordings</param>
        /// <param name="fromTime">Time from which the recordings need to merged</param>
        /// <param name="toTime">Time till which the recordings need to merged</param>
        /// <returns>IEnumerable<Recording> entities</returns>
        public IEnumerable<Recording> GetRecordings(int cameraType,DateTime fromTime,DateTime toTime)
        {
            var recordings = new List<Recording>();
            var tFrom = fromTime.Ticks;
            var tTo = toTime.Ticks;
            using (var connection = new SQLiteConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(connection))
                    {
                        // cameraType is written into the SQL text next to the inclusive tick
                        // range. The row mapping that follows is the same as in the unfiltered
                        // overload.
                        command.CommandText = string.Format("select {0} from Recording where (cameraType = '{1}' AND DateTime >= {2} AND DateTime <= {3}) order by DateTime", _settings.RecordingColumns, cameraType, tFrom, tTo);
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var recording = new Recording
                                {
                                    RecordingId = Convert.ToInt32(reader["RecordingId"]),
                                    DateTime = new DateTime((long)reader["DateTime"]),
                                    Path = reader["Path"].ToString(),
                                    DeviceName = reader["DeviceName"].ToString(),
                                    IsTriggered = Convert.ToInt32(reader["IsTriggered"]),
                                    PreviewImage = (byte[])(reader["PreviewImage"] != DBNull.Value ? reader["PreviewImage"] : new byte[0]),
                                    MinTemp = Convert.ToDouble(reader["MinTemp"] != DBNull.Value ? reader["MinTemp"] : null),
                                    MaxTemp = Convert.ToDouble(reader["MaxTemp"] != DBNull.Value ? reader["MaxTemp"] : null),
                                    Duration = Convert.ToInt64(reader["Duration"] != DBNull.Value ? reader["Duration"] : null),
                                    FrameRate = Convert.ToDouble(reader["FrameRate"] != DBNull.Value ? reader["FrameRate"] : null),
                                    CameraType = Convert.ToInt32(reader["CameraType"]),
                                    Label = reader["Label"].ToString()
                                };
                                recordings.Add(recording);
                            }
                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
            return recordings;
        }

        /// <summary>
        /// Gets the list recordings and recordedToDate of the recordings
        /// </summary>
        /// <param name="recordedToDate">Date on which the recordings are Searched</param>
        /// <returns>IEnumerable<Recording> entities</returns>
        public IEnumerable<Recording> GetRecordings(DateTime recordedToDate, int selectionOffset)
        {
            // Pages through recordings newest first, 20 per call.
            var recordings = new List<Recording>();
            var tFrom = recordedToDate.Ticks;
            using (var connection = new SQLiteConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(connection))
                    {
                        // LIMIT 20 with an OFFSET returns one page. Offset 0 gives the 20 newest
                        // recordings at or before recordedToDate, offset 20 gives the next 20, and
                        // an offset past the end gives an empty list. GetCount with the same date
                        // gives the total being paged over.
                        command.CommandText = string.Format("select {0} from Recording where DateTime <= {1} ORDER BY DateTime DESC LIMIT 20 OFFSET @TotalRowSkippedFromDB ", _settings.RecordingColumns, tFrom);
                        command.Parameters.AddWithValue("@TotalRowSkippedFromDB", selectionOffset);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var recording = new Recording
                                {
                                    RecordingId = Convert.ToInt32(reader["RecordingId"]),
                                    DateTime = new DateTime((long)reader["DateTime"]),
                                    Path = reader["Path"].ToString(),
                                    DeviceName = reader["DeviceName"].ToString(),
                                    IsTriggered = Convert.ToInt32(reader["IsTriggered"]),
                                    PreviewImage = (byte[])(reader["PreviewImage"] != DBNull.Value ? reader["PreviewImage"] : new byte[0]),
                                    MinTemp = Convert.ToDouble(reader["MinTemp"] != DBNull.Value ? reader["MinTemp"] : null),
                                    MaxTemp = Convert.ToDouble(reader["MaxTemp"] != DBNull.Value ? reader["MaxTemp"] : null),
                                    Duration = Convert.ToInt64(reader["Duration"] != DBNull.Value ? reader["Duration"] : null),
                                    FrameRate = Convert.ToDouble(reader["FrameRate"] != DBNull.Value ? reader["FrameRate"] : null),
                                    CameraType = Convert.ToInt32(reader["CameraType"]),
                                    Label = reader["Label"].ToString()
                                };
                                recordings.Add(recording);
                            }
                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
            return recordings;
        }

        /// <summary>
        /// Add a recording entity to a recordings table in database
        /// </summary>
        /// <param name="recording">A recording entity with provided Column data values </param>
        public void AddRecording(Recording recording)
        {
            // A null recording is ignored, with no error and no log entry.
            if (recording == null) return;
            try
            {
                using (var connection = new SQLiteConnection(_connectionString))
                {
                    try
                    {
                        connection.Open();
                        using (var command = new SQLiteCommand(connection))
                        {

                            // The insert runs under the write lock in its own transaction. Any
                            // failure, including a failed open, is logged and swallowed, so
                            // callers cannot tell from this method whether the row was stored.
                            lock (_dbWriteLock)
                            {
                                using (var transaction = connection.BeginTransaction())
                                {
                                    // The column and value lists come from InsertColumns and
                                    // InsertValues in the settings. The value list must use
                                    // exactly the parameter names bound below, such as @dateTime
                                    // and @previewImage.
                                    command.CommandText =
                                            "insert into Recording (" + _settings.InsertColumns +
                                            ") VALUES (" + _settings.InsertValues + ")";
                                    // Times are stored as ticks, the same form the GetRecordings
                                    // queries compare against.
                                    command.Parameters.AddWithValue("@dateTime", recording.DateTime.Ticks);
                                    command.Parameters.AddWithValue("@path", recording.Path);
                                    command.Parameters.AddWithValue("@deviceName", recording.DeviceName);
                                    command.Parameters.AddWithValue("@isTriggered", recording.IsTriggered);
                                    // PreviewImage is bound as given; on read, the GetRecordings
                                    // methods turn a NULL stored image into an empty array.
                                    command.Parameters.AddWithValue("@previewImage", recording.PreviewImage);
                                    command.Parameters.AddWithValue("@minTemp", recording.MinTemp);
                                    command.Parameters.AddWithValue("@maxTemp", recording.MaxTemp);
                                    command.Parameters.AddWithValue("@duration", recording.Duration);
                                    command.Parameters.AddWithValue("@frameRate", recording.FrameRate);
                                    command.Parameters.AddWithValue("@cameraType", recording.CameraType);
                                    command.Parameters.AddWithValue("@label", recording.Label);
                                    command.ExecuteNonQuery();
                                    transaction.Commit();
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to add video recording", ex, "AddRecording");
            }
        }

        /// <summary>
        /// Deleted the recording entity from Recording Table
        /// </summary>
        /// <param name="path">Path of the recording as the data context for retrieving data</param>
        public void DeleteRecording(string path)
        {
            // A null, empty or whitespace path returns at once, so no delete is run for a blank
            // path.
            if (string.IsNullOrWhiteSpace(path)) return;
            try
            {
                using (var connection = new SQLiteConnection(_connectionString))
                {
                    try
                    {
                        connection.Open();
                        using (var command = new SQLiteCommand(connection))
                        {

                            lock (_dbWriteLock)
                            {
                                using (var transaction = connection.BeginTransaction())
                                {
                                    // Matches on the exact stored path text and removes every row
                                    // with that path, not just the first.
                                    command.CommandText = "delete from Recording where Path = @path";
                                    command.Parameters.AddWithValue("@path", path);
                                    command.ExecuteNonQuery();
                                    transaction.Commit();
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to delete the video recording for path: " + path, ex, "DeleteRecording");
            }
        }

        /// <summary>
        /// Gets the entity of the frames present in a recording
        /// </summary>
        /// <param name="recordingId">Recording Id for which the frames are to be fetched</param>
        /// <param name="expressionString">The expression constructed for filtering the data</param>
        /// <returns></returns>
        public IEnumerable<Frame> GetFrames(int recordingId, string expressionString)
        {
            var frames = new List<Frame>();
           
            using (var connection = new SQLiteConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(connection))
                    {
                        // A non-empty expressionString is inserted as SQL text, wrapped in
                        // parentheses and ANDed with the recording id, so it must be a valid
                        // condition on LoggedFrames columns. A null or empty expression returns
                        // every frame of the recording.
                        if (!string.IsNullOrEmpty(expressionString))
                        {
                            command.CommandText = string.Format("select FrameNumber from LoggedFrames where RecordingId = {0} AND ({1})", recordingId, expressionString);
                        }
                        else
                        {
                            command.CommandText = string.Format("select FrameNumber from LoggedFrames where RecordingId = {0}", recordingId);
                        }
                        
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Only FrameNumber is read, and it is stored as FrameId. There is
                                // no ORDER BY, so frames come back in the order SQLite returns
                                // them, and failures reach the caller.
                                var frame = new Frame
                                {
                                    FrameId =
                                        Convert.ToInt32(reader["FrameNumber"])
                                };
                                frames.Add(frame);
                            }
                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
            return frames;

        }

        /// <summary>
        /// Update the video recording label
        /// </summary>
        /// <param name="recordingId">The Recording id for which the label update happens</param>
        /// <param name="label">The label to be updated with</param>
        public void UpdateRecordingLabel(int recordingId, string label)
        {
            try
            {
                using (var connection = new SQLiteConnection(_connectionString))
                {
                    try
                    {
                        connection.Open();
                        using (var command = new SQLiteCommand(connection))
                        {
                            // The update runs under the write lock but without an explicit
                            // transaction, so SQLite commits the single statement by itself. An id
                            // that matches no row changes nothing and raises no error.
                            lock (_dbWriteLock)
                            {
                                command.CommandText = "update Recording SET Label = @label where RecordingId = @recordingId";
                                command.Parameters.AddWithValue("@label", label);
                                command.Parameters.AddWithValue("@recordingId", recordingId);
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), string.Format("Unable to update label for recording id: {0}", recordingId),
                    ex, "UpdateRecordingLabel");
            }
        }

        /// <summary>
        /// Gets the recording entity stored for the given file path
        /// </summary>
        /// <param name="filePath">Path of the recording</param>
        /// <returns>The recording, or null when none is found</returns>
        public Recording GetRecording(string filePath)
        {
            // A blank path returns null without opening a connection.
            if (string.IsNullOrWhiteSpace(filePath)) return null;
            Recording recording = null;
            try
            {
                using (var connection = new SQLiteConnection(_connectionString))
                {
                    try
                    {
                        connection.Open();
                        using (var command = new SQLiteCommand(connection))
                        {
                            // The path is bound as a parameter and compared exactly, the same
                            // match DeleteRecording uses.
                            command.CommandText = "select " + _settings.RecordingColumns + " from Recording where Path = @path";
                            command.Parameters.AddWithValue("@path", filePath);
                            using (var reader = command.ExecuteReader())
                            {
                                // If several rows have this path, each replaces the previous
                                // object, so the last row read is returned. If no row matches,
                                // recording stays null.
                                while (reader.Read())
                                {
                                    // Uses the same column mapping and NULL rules as the
                                    // GetRecordings methods.
                                    recording = new Recording
                                    {
                                        RecordingId = Convert.ToInt32(reader["RecordingId"]),
                                        DateTime = new DateTime((long)reader["DateTime"]),
                                        Path = reader["Path"].ToString(),
                                        DeviceName = reader["DeviceName"].ToString(),
                                        IsTriggered = Convert.ToInt32(reader["IsTriggered"]),
                                        PreviewImage = (byte[])(reader["PreviewImage"] != DBNull.Value ? reader["PreviewImage"] : new byte[0]),
                                        MinTemp = Convert.ToDouble(reader["MinTemp"] != DBNull.Value ? reader["MinTemp"] : null),
                                        MaxTemp = Convert.ToDouble(reader["MaxTemp"] != DBNull.Value ? reader["MaxTemp"] : null),
                                        Duration = Convert.ToInt64(reader["Duration"] != DBNull.Value ? reader["Duration"] : null),
                                        FrameRate = Convert.ToDouble(reader["FrameRate"] != DBNull.Value ? reader["FrameRate"] : null),
                                        CameraType = Convert.ToInt32(reader["CameraType"]),
                                        Label = reader["Label"].ToString()
                                    };
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and null is returned, the same result as when
                // no row exists, so null alone does not tell the two cases apart.
                ErrorLogService.Error(GetType(), "Unable to get video recording from database for " + filePath + " Path", ex, "GetRecording");
                return null;
            }
            return recording;
        }

        /// <summary>
        /// Gets all recordings recorded up to the given time
        /// </summary>
        /// <param name="fromTime">Time up to which the recordings are fetched</param>
        /// <returns>IEnumerable<Recording> entities</returns>
        public IEnumerable<Recording> GetRecordings(DateTime fromTime)
        {
            var recordings = new List<Recording>();
            var tFrom = fromTime.Ticks;
            using (var connection = new SQLiteConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(connection))
                    {
                        // Returns every recording at or before fromTime, so fromTime acts as an
                        // upper bound; there is no ORDER BY, so the order is whatever SQLite
                        // returns.
                        command.CommandText = string.Format("select {0} from Recording where DateTime <= {1}", _settings.RecordingColumns, tFrom);
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var recording = new Recording
                                {
                                    RecordingId = Convert.ToInt32(reader["RecordingId"]),
                                    DateTime = new DateTime((long)reader["DateTime"]),
                                    Path = reader["Path"].ToString(),
                                    DeviceName = reader["DeviceName"].ToString(),
                                    IsTriggered = Convert.ToInt32(reader["IsTriggered"]),
                                    PreviewImage = (byte[])(reader["PreviewImage"] != DBNull.Value ? reader["PreviewImage"] : new byte[0]),
                                    MinTemp = Convert.ToDouble(reader["MinTemp"] != DBNull.Value ? reader["MinTemp"] : null),
                                    MaxTemp = Convert.ToDouble(reader["MaxTemp"] != DBNull.Value ? reader["MaxTemp"] : null),
                                    Duration = Convert.ToInt64(reader["Duration"] != DBNull.Value ? reader["Duration"] : null),
                                    FrameRate = Convert.ToDouble(reader["FrameRate"] != DBNull.Value ? reader["FrameRate"] : null),
                                    CameraType = Convert.ToInt32(reader["CameraType"]),
                                    Label = reader["Label"].ToString()
                                };
                                recordings.Add(recording);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the other GetRecordings overloads, this one logs errors and returns
                    // the rows read so far.
                    ErrorLogService.Error(GetType(), "Error retrieving recordings", ex, "GetRecordings");
                }
                finally
                {
                    connection.Close();
                }
            }
            return recordings;
        }

        /// <summary>
        /// Checks whether a recording exists for the file name, device and camera type
        /// </summary>
        /// <param name="fileName">File name the recording path ends with</param>
        /// <param name="deviceName">Name of the recording device</param>
        /// <param name="cameraType">Camera type of the recording</param>
        /// <returns>true when a matching recording exists</returns>
        public bool CheckRecording(string fileName, string deviceName, int cameraType)
        {
            var exists = false;
            using (var connection = new SQLiteConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(connection))
                    {
                        // The LIKE pattern of '%' followed by the file name matches any path
                        // ending with that name; for example, "clip1.mp4" matches a stored path of
                        // "rec/clip1.mp4". Any % or _ inside the file name also acts as a
                        // wildcard, and SQLite LIKE ignores case for ASCII letters by default.
                        command.CommandText = string.Format("select * from Recording where path like '%' || @fileName and DeviceName= @deviceName and CameraType = {0}", cameraType);
                        // A null file name becomes empty, which leaves the pattern as just '%' and
                        // matches every path; the device and camera type conditions still apply.
                        command.Parameters.AddWithValue("@fileName", fileName ?? string.Empty);
                        command.Parameters.AddWithValue("@deviceName", deviceName ?? string.Empty);
                        using (var reader = command.ExecuteReader())
                        {
                            // Reads only whether any row exists and maps no row data. Failures
                            // reach the caller.
                            exists = reader.HasRows;
                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
            return exists;
        }

        /// <summary>
        /// Counts all the recordings till the date
        /// </summary>
        /// <param name="recordedToDate">Date on which the recordings are Searched</param>
        /// <returns>double value of the no of recordings</returns>
        public double GetCount(DateTime recordedToDate)
        {
            double count = 0;
            long tFrom = recordedToDate.Ticks;
            using (var connection = new SQLiteConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(connection))
                    {
                        // Counts recordings at or before recordedToDate, which is the same set
                        // GetRecordings(recordedToDate, selectionOffset) pages through. For
                        // example, 45 rows make three pages, at offsets 0, 20 and 40.
                        var query = $"select COUNT(*) from Recording where DateTime <= {tFrom}";
                        var dbCommand = new SQLiteCommand(query, connection);
                        dbCommand.CommandText = query;
                        // ExecuteScalar returns the single COUNT value, which Convert turns into a
                        // double; when no row matches, the result is 0.
                        count = Convert.ToDouble(dbCommand.ExecuteScalar());
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
            return count;
        }

        /// <summary>
        /// Adds the settings to the Settings table in the databse
        /// </summary>
        /// <param name="setting"></param>
        public void AddSetting(Settings setting)
        {
            // A null setting is ignored with no log entry.
            if (setting == null) return;
            try
            {
                using (var connection = new SQLiteConnection(_connectionString))
                {
                    try
                    {
                        connection.Open();
                        using (var command = new SQLiteCommand(connection))
                        {

                            lock (_dbWriteLock)
                            {
                                using (var transaction = connection.BeginTransaction())
                                {
                                    // The column and value lists come from InsertSettingColumns
                                    // and InsertSettingValues, and the value list must use
                                    // @settingName and @settings. Nothing here prevents a second
                                    // row with an existing name, unless the table schema does.
                                    command.CommandText =
                                            "insert into Settings (" + _settings.InsertSettingColumns +
                                            ") VALUES (" + _settings.InsertSettingValues + ")";
                                    command.Parameters.AddWithValue("@settingName", setting.SettingName);
                                    command.Parameters.AddWithValue("@settings", setting.SettingValue);
                                    command.ExecuteNonQuery();
                                    transaction.Commit();
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to add settings", ex, "AddSetting");
            }
        }

        /// <summary>
        /// Gets the Settings entity 
        /// </summary>
        /// <param name="settingName">The setting name is the data context for fetching the settings value</param>
        /// <returns></returns>
        public Settings GetSetting(string settingName)
        {
            // A blank name returns null without running a query.
            if (string.IsNullOrWhiteSpace(settingName)) return null;
            Settings setting = null;
            try
            {
                using (var connection = new SQLiteConnection(_connectionString))
                {
                    try
                    {
                        connection.Open();
                        using (var command = new SQLiteCommand(connection))
                        {
                            // SettingColumns must include SettingId, SettingName and Settings,
                            // because all three are read by name below.
                            command.CommandText = "select "+ _settings.SettingColumns + " from Settings where SettingName = @settingName";
                            command.Parameters.AddWithValue("@settingName", settingName);
                            using (var reader = command.ExecuteReader())
                            {
                                // If several rows share the name, the last one read wins. The
                                // value is read from the column named Settings.
                                while (reader.Read())
                                {
                                    setting = new Settings
                                    {
                                        SettingId =
                                            Convert.ToInt32(reader["SettingId"]),
                                        SettingName = reader["SettingName"].ToString(),
                                        SettingValue = reader["Settings"].ToString()
                                    };
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure null is returned, the same as when the name is not found.
                ErrorLogService.Error(GetType(), "Unable to get setting from database for " + settingName + " setting name ", ex, "GetSetting");
                return null;
            }
            return setting;
        }

        /// <summary>
        /// Gets the list of unique name of the settings in the table
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetSettingNames()
        {
            List<string> settingNames = new List<string>();
            using (var connection = new SQLiteConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(connection))
                    {
                        // Adds one name per row, in the order SQLite returns them. No DISTINCT is
                        // applied, so a name appears as many times as it is stored. Errors reach
                        // the caller.
                        command.CommandText = "select " + _settings.SettingColumns + " from Settings ";
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                settingNames.Add(reader["SettingName"].ToString());
                            }
                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
            return settingNames;
        }

        /// <summary>
        /// Update the settings value for provided setting name
        /// </summary>
        /// <param name="setting"></param>
        public void UpdateSetting(Settings setting)
        {
            // Updates the value of every row whose name matches. A name with no row changes
            // nothing and adds no row, so a new setting needs AddSetting. A failure is logged with
            // the setting's name.
            try
            {
                using (var connection = new SQLiteConnection(_connectionString))
                {
                    try
                    {
                        connection.Open();
                        // The lock is taken before the command is created, and no explicit
                        // transaction is used, so the single update commits by itself.
                        lock (_dbWriteLock)
                        {
                            using (var command = new SQLiteCommand(connection))
                            {
                                command.CommandText = "update Settings SET Settings = @setting where SettingName = @settingName";
                                command.Parameters.AddWithValue("@setting", setting.SettingValue);
                                command.Parameters.AddWithValue("@settingName", setting.SettingName);
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to update setting for setting name: " + setting.SettingName, ex, "UpdateSetting");
            }
        }

        /// <summary>
        /// Deletes the settings information from the database for the given name
        /// </summary>
        /// <param name="settingName"></param>
        public void DeleteSetting(string settingName)
        {
            // Removes every row with the given name, inside a transaction and under the write
            // lock. Failures are logged and swallowed.
            try
            {
                using (var connection = new SQLiteConnection(_connectionString))
                {
                    try
                    {
                        connection.Open();
                        using (var command = new SQLiteCommand(connection))
                        {
                            lock (_dbWriteLock)
                            {
                                using (var transaction = connection.BeginTransaction())
                                {
                                    command.CommandText = "Delete from Settings where SettingName = @settingName";
                                    command.Parameters.AddWithValue("@settingName", settingName);
                                    command.ExecuteNonQuery();
                                    transaction.Commit();
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to delete setting: " + settingName, ex, "DeleteSetting");
            }
        }

        /// <summary>
        /// Changes the name of the setting 
        /// </summary>
        /// <param name="oldName">Old name value to be retrieved and changed to new name</param>
        /// <param name="newName">New name value to changed from old name</param>
        public void ChangeSettingName(string oldName, string newName)
        {
            // Renames every row that has oldName; rows already named newName are left as they are.
            try
            {
                using (var connection = new SQLiteConnection(_connectionString))
                {
                    try
                    {
                        connection.Open();
                        // Runs under the write lock as one statement without an explicit
                        // transaction, so SQLite commits it by itself. A missing oldName changes
                        // nothing and raises no error.
                        lock (_dbWriteLock)
                        {
                            using (var command = new SQLiteCommand(connection))
                            {
                                command.CommandText = "update Settings SET SettingName = @newName where SettingName = @oldName";
                                command.Parameters.AddWithValue("@oldName", oldName);
                                command.Parameters.AddWithValue("@newName", newName);
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to change the name for setting: " + oldName, ex, "ChangeSettingName");
            }
        }

        #endregion
    }
}
