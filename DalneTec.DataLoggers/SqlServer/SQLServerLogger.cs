/*
 * Stores data-tag records in a SQL Server database and reads them back, so the logging and
 * database-maintenance interfaces share one storage backend. The constructor takes the shared
 * settings from the service locator and subscribes to their change event. When database use is
 * enabled, it builds a connection string and then migrates the schema, and it repeats both steps
 * whenever the data-management settings change. Each log, query or delete call opens its own
 * short-lived context from the current connection string and copies rows between the model DataTag
 * and the entity DataTag. Logging errors are rethrown to the caller, while query and delete errors
 * are only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;

using DalneTec.Common.Logging;
using DalneTec.Common.Model;
using DalneTec.DataLoggers.SqlServer.Entities;
using DalneTec.Common;
using CommonServiceLocator;
using DataTag = DalneTec.Common.Model.DataTag;

namespace DalneTec.DataLoggers.SqlServer
{
    /// <summary>
    /// Sql server Implementation of data logging interface and database interface
    /// </summary>
    public class SqlServerLogger : IDataLogger, IDatabase, IDisposable
    {
    #region Fields

        /// <summary>
        /// Shared settings instance; kept so the change handler can be removed again in Dispose.
        /// </summary>
        SettingsBase _settings;
        /// <summary>
        /// Rebuilt by SetConnectionString and read by every method that opens a context, so a
        /// settings change takes effect on the next call.
        /// </summary>
        string _connectionString;
        
    #endregion

    #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public SqlServerLogger()
        {
            //Creates database if doesn't exist using the configured connection string,
            //'Migrate' is used to handle schema updates
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            // The subscription is made before the UseDatabase check, so a later settings change
            // can switch the database on even if it was off at construction.
            _settings.SettingChanged += Settings_SettingChanged;

            if (_settings.DataManagementSettings.UseDatabase)
            {
                // The connection string must be set first because CreateOrMigrateDatabase opens
                // its context with it.
                SetConnectionString();
                CreateOrMigrateDatabase();
            }
        }

        private void SetConnectionString()
        {
            try
            {
                // When this flag is true the builder gets the SQL login and password; when false
                // it uses Windows integrated security and ignores the credentials.
                bool Integrated_Security = _settings.DataManagementSettings.IsSQLAuthentication;
                string Server_or_Data_Source = _settings.DataManagementSettings.ServerName;
                string User_Id = _settings.DataManagementSettings.UserName;
                string Password = _settings.DataManagementSettings.Password;
                string database = _settings.SQLServerDatabaseName;

                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.DataSource = Server_or_Data_Source;

                if (Integrated_Security)
                {
                    builder.UserID = User_Id;
                    builder.Password = Password;
                }
                else
                {
                    builder.IntegratedSecurity = true;
                }

                // The database name from the settings becomes the initial catalog, so migration
                // and all queries target that database.
                builder.InitialCatalog = database;
                _connectionString = builder.ConnectionString;
            }
            catch (Exception exc)
            {
                // On failure the error is only logged, and _connectionString keeps whatever value
                // it had before.
                ErrorLogService.Error(this.GetType(), "Error in connection string", exc, "SetConnectionString");
            }
        }

        private void CreateOrMigrateDatabase()
        {
            // Declared outside the try so the catch block can include the masked string in its
            // error message; it stays empty if the context cannot be created.
            string ConnectionString = "";
            try
            {
                using (SQLServerDBContext db = new SQLServerDBContext(_connectionString))
                {
                    /// <summary>
                    /// Database will be created if it doesnt exist
                    /// 'Migrate' is used to handle schema updates
                    /// </summary>
                    
                    ConnectionString = MaskPassword(db.ConnectionString);

                    // Migrate creates the database when it is missing and applies any pending
                    // schema migrations.
                    db.Database.Migrate();

                    ErrorLogService.Info(this.GetType(), $"Database Created ({ConnectionString}", "CreateOrMigrateDatabase");
                }
            }
            catch (Exception exc)
            {
                ErrorLogService.Error(this.GetType(), $"Error creating or migrating database ({ConnectionString})", exc, "CreateOrMigrateDatabase");
            }
        }

        /// <summary>
        /// Returns the connection string without its Password key so it can be written to the log;
        /// an unparsable string gives an empty result instead of an exception.
        /// </summary>
        private static string MaskPassword(string connectionString)
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
                builder.Remove("Password");
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

    #endregion

    #region IDataLogger Methods

        /// <summary>
        /// Main logging method 
        /// </summary>
        /// <param name="tags"></param>
        public void Log(System.Collections.Generic.Queue<DataTag> tags)
        {
            //Queue data to database
            if (!tags.Any())
            {
                // An empty queue returns without opening a database context.
                return;
            }

            try
            {
                //Remap Tag
                List<Entities.DataTag> entityTags = new List<Entities.DataTag>();

                // All tags are added to one context and written by a single SaveChanges call, so
                // one failing row causes the whole batch to be reported as an error.
                using (SQLServerDBContext dbcontext = new SQLServerDBContext(_connectionString))
                {
                    // Enumerating the queue does not dequeue the items, so the caller's queue
                    // still holds them afterwards.
                    foreach (var tag in tags)
                    {
                        Entities.DataTag entityTag = new Entities.DataTag();

                        entityTag.DateTime = tag.DateTime;
                        entityTag.DeviceName = tag.DeviceName;
                        entityTag.TagName = tag.TagName;
                        entityTag.IsTriggered = tag.IsTriggered;
                        entityTag.Label = tag.Label;
                        entityTag.Value = tag.Value;
                        entityTag.TriggerInformation = tag.TriggerInformation;
                        entityTag.DataContext = tag.DataContext;

                        entityTags.Add(entityTag);
                    }
                    dbcontext.DataTags.AddRange(entityTags);
                    dbcontext.SaveChanges();
                }
            }
            catch (DbUpdateException exc) when (exc.InnerException is SqlException sqlExc)
            {
                // Error number 1105 is reported with a disk-space message; any other SQL error
                // gets a message with its number and text. In both cases the error is logged and
                // then rethrown as an InvalidOperationException that wraps the original.
                if (sqlExc.Number == 1105)
                {
                    string fullMessage = "Database is full. Unable to log data. Please free up disk space, expand the database, or enable autogrowth.";
                    ErrorLogService.Error(this.GetType(), fullMessage, exc, "Log");
                    throw new InvalidOperationException(fullMessage, exc);
                }

                string message = $"Database error occurred while logging data. SQL Error {sqlExc.Number}: {sqlExc.Message}";
                ErrorLogService.Error(this.GetType(), message, exc, "Log");
                throw new InvalidOperationException(message, exc);
            }
            catch (Exception exc)
            {
                ErrorLogService.Error(this.GetType(), "Error in logging data to database", exc, "Log");
                // Non-SQL failures are logged and rethrown unchanged, so the caller always sees a
                // failed write.
                throw;
            }
        }

        /// <summary>
        /// Query log records
        /// </summary>
        public IEnumerable<TagId> QueryTagsAvailable(DateTime dtFrom, DateTime dtTo)
        {
            List<TagId> result = new List<TagId>();
            using (SQLServerDBContext dbcontext = new SQLServerDBContext(_connectionString))
            {
                try
                {                    
                    // Grouping by device and tag gives each pair once, even when it has many rows
                    // in the range. Both bounds are inclusive, and the pairs are ordered by device
                    // name and then tag name.
                    var queryResults = dbcontext.DataTags.Where(t => t.DateTime >= dtFrom && t.DateTime <= dtTo).GroupBy(t => new { t.DeviceName, t.TagName }).OrderBy(g => g.Key.DeviceName).ThenBy(g => g.Key.TagName).Select(
                        g => new
                        {
                            g.Key.DeviceName,
                            g.Key.TagName
                        } );

                    foreach (var item in queryResults)
                    {
                        result.Add(new TagId(item.DeviceName, item.TagName));
                    }
                }
                catch (Exception exc)
                {
                    // Errors are logged and not thrown, so the caller gets an empty or partial
                    // list.
                    ErrorLogService.Error(this.GetType(), "Error in querying data from database", exc, "QueryTagsAvailable");
                }
            }

            return result;
        }

        /// <summary>
        /// Query log records
        /// </summary>
        public IEnumerable<DataTag> Query(DateTime dtFrom, DateTime dtTo)
        {
            List<DataTag> result = new List<DataTag>();
            using (SQLServerDBContext dbcontext = new SQLServerDBContext(_connectionString))
            {
                try
                {
                    // Rows are ordered by time, and both ends of the range are inclusive.
                    var entityTags = dbcontext.DataTags.OrderBy(t => t.DateTime).Where(t => t.DateTime >= dtFrom && t.DateTime <= dtTo);

                    foreach (var entityTag in entityTags)
                    {
                        DataTag tag = new DataTag
                        {
                            DataTagId = entityTag.DataTagId,
                            DateTime = entityTag.DateTime,
                            DeviceName = entityTag.DeviceName,
                            TagName = entityTag.TagName,
                            Label = entityTag.Label,
                            IsTriggered = entityTag.IsTriggered,
                            TriggerInformation = entityTag.TriggerInformation,
                            Value = entityTag.Value,
                            DataContext = entityTag.DataContext
                        };

                        result.Add(tag);
                    }
                }
                catch (Exception exc)
                {
                    // Any rows copied before a failure remain in the returned list.
                    ErrorLogService.Error(this.GetType(), "Error in querying data from database", exc, "Query");
                }
            }

            return result;
        }

        /// <summary>
        /// Query log records
        /// </summary>
        public IEnumerable<DataTag> Query(DateTime dtFrom)
        {
            List<DataTag> result = new List<DataTag>();
            using (SQLServerDBContext dbcontext = new SQLServerDBContext(_connectionString))
            {
                try
                {
                    // Despite the parameter name, this overload returns every row at or before
                    // dtFrom, with no ordering applied.
                    var entityTags = dbcontext.DataTags.Where(t => t.DateTime <= dtFrom);

                    foreach (var entityTag in entityTags)
                    {
                        DataTag tag = new DataTag
                        {
                            DataTagId = entityTag.DataTagId,
                            DateTime = entityTag.DateTime,
                            DeviceName = entityTag.DeviceName,
                            TagName = entityTag.TagName,
                            Label = entityTag.Label,
                            IsTriggered = entityTag.IsTriggered,
                            TriggerInformation = entityTag.TriggerInformation,
                            Value = entityTag.Value,
                            DataContext = entityTag.DataContext
                        };

                        result.Add(tag);
                    }
                }
                catch (Exception exc)
                {
                    ErrorLogService.Error(this.GetType(), "Error in querying data from database", exc, "Query");
                }
            }

            return result;
        }

        /// <summary>
        /// Query log records
        /// </summary>
        public IEnumerable<DataTag> QueryWithFilter(DateTime dtFrom, DateTime dtTo, IEnumerable<TagId> tagIds)
        {
            // An empty filter skips the database entirely and falls through to the empty list at
            // the end.
            if (tagIds.Any())
            {
                List<DataTag> query = new List<DataTag>();
                List<Entities.DataTag> queryResults = new List<Entities.DataTag>();

                // This using has no braces, so it covers the whole try/catch statement below and
                // the context is disposed after either the return or the catch.
                using (SQLServerDBContext dbcontext = new SQLServerDBContext(_connectionString))

                    try
                    {
                        // The range is read in 24-hour windows. For example, with dtTo 60 hours
                        // after dtFrom, the windows are hours 0–24, 24–48 and 48–60, where the
                        // last end is clamped to dtTo. If dtFrom is not before dtTo, no window is
                        // read.
                        DateTime currentDayStart = dtFrom;
                        DateTime currentDayEnd = dtFrom.AddDays(1);

                        while (currentDayStart < dtTo)
                        {
                            if (currentDayEnd > dtTo)
                            {
                                currentDayEnd = dtTo;
                            }

                            // AsEnumerable makes the tag filter below run in memory on the rows
                            // returned for the window, not in SQL.
                            var dbresults = dbcontext.DataTags.Where(t => t.DateTime >= currentDayStart && t.DateTime <= currentDayEnd).OrderBy(t => t.DateTime).AsEnumerable();

                            //Note: ToList() approach could build up memory usage retrieving large amounts of data from database, current approach is to retrieve data in 24 hrs batches and then filter it by tags specified
                            queryResults.AddRange(dbresults.SelectMany(t => tagIds, (t,s) => new { t, s }).Where(b => b.t.DeviceName == b.s.DeviceName && b.t.TagName == b.s.TagName).Select(b => b.t).ToList());

                            // Start and end move forward together, so every window after the first
                            // keeps the offset of dtFrom within the day.
                            currentDayStart = currentDayStart.AddDays(1);
                            currentDayEnd = currentDayEnd.AddDays(1);
                        }

                        foreach (var entityTag in queryResults)
                        {
                            DataTag tag = new DataTag
                            {
                                DataTagId = entityTag.DataTagId,
                                DateTime = entityTag.DateTime,
                                DeviceName = entityTag.DeviceName,
                                TagName = entityTag.TagName,
                                Label = entityTag.Label,
                                IsTriggered = entityTag.IsTriggered,
                                TriggerInformation = entityTag.TriggerInformation,
                                Value = entityTag.Value,
                                DataContext = entityTag.DataContext
                            };

                            query.Add(tag);
                        }

                        return query;
                    }
                    catch (Exception exc)
                    {
                        // After a logged failure, control falls through to the empty list, and
                        // rows gathered before the error are discarded.
                        ErrorLogService.Error(this.GetType(), "Error in querying data from database", exc, "QueryWithFilter");
                    }

            }
            return new List<DataTag>();
        }

    #endregion

    #region IDatabase Methods

        /// <summary>
        /// Deletes data in specified date/time range
        /// </summary>
        public void DeleteLoggedData(DateTime dtFrom, DateTime dtTo)
        {
            using (SQLServerDBContext dbcontext = new SQLServerDBContext(_connectionString))
            {
                try
                {
                    // Both bounds are inclusive. RemoveRange marks the matching rows for deletion,
                    // and SaveChanges then removes them in one call.
                    var queryResults = dbcontext.DataTags.Where(t => t.DateTime >= dtFrom && t.DateTime <= dtTo);
                    if(queryResults != null)
                    {
                        dbcontext.DataTags.RemoveRange(queryResults);
                        dbcontext.SaveChanges();
                    }
                }
                catch (Exception exc)
                {
                    // Failures are logged and not rethrown, so the caller cannot tell whether
                    // anything was deleted.
                    ErrorLogService.Error(this.GetType(), "Error in deleting data from database", exc, "DeleteLoggedData");
                }
            }
        }

        /// <summary>
        /// Deletes data in specified date/time range
        /// </summary>
        public void DeleteLoggedData(DateTime dtFrom)
        {
            using (SQLServerDBContext dbcontext = new SQLServerDBContext(_connectionString))
            {
                try
                {
                    // Removes every row at or before dtFrom, so it can be used to trim all data up
                    // to a cutoff time.
                    var queryResults = dbcontext.DataTags.Where(t => t.DateTime <= dtFrom);
                    if (queryResults != null)
                    {
                        dbcontext.DataTags.RemoveRange(queryResults);
                        dbcontext.SaveChanges();
                    }
                }
                catch (Exception exc)
                {
                    ErrorLogService.Error(this.GetType(), "Error in deleting data from database", exc, "DeleteLoggedData");
                }
            }

        }
        
    #endregion

    #region IDisposable

        public void Dispose()
        {
            // Follows the standard dispose pattern; suppressing finalization is harmless because
            // the class has no finalizer.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing) 
            {
                if(_settings != null)
                {
                    // Unsubscribing stops the settings object from keeping this logger alive and
                    // from calling it after disposal.
                    _settings.SettingChanged -= Settings_SettingChanged;
                }
            }
        }

    #endregion

    #region Settings event handling
        private void Settings_SettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Only a change to DataManagementSettings with the database enabled rebuilds the
            // string and re-runs migration. Turning the database off leaves the last connection
            // string in place.
            if (e.SettingName == "DataManagementSettings" && _settings.DataManagementSettings.UseDatabase)
            {
                SetConnectionString();
                CreateOrMigrateDatabase();
            }
        }
        #endregion
    }
}
