/*
 * Opens a new SQL Server connection for every call through TryOpen, which builds the connection
 * string from the settings and leaves the last error message in StatusDescription, or clears it on
 * success. CanConnectToServer and CanConnectToDatabase only open a connection, while
 * CreateDatabase, AddAlarm and AddImage send parameterised batches through TryExecute. The inserts
 * need the database and tables that CreateDatabase makes, so it has to succeed before alarms or
 * images can be stored. The add methods return nothing, so a failed insert shows only in
 * StatusDescription.
 */
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using System.Text.Json;
using DalneTec.Common.Settings.AssetMonitor;
using DalneTec.Database.AssetMonitor.Model;
using Microsoft.Data.SqlClient;

namespace DalneTec.Database.AssetMonitor
{
    /// <summary>
    /// Reaches the asset monitor's SQL Server database given by the settings: checks the server
    /// and the database, creates the database with its archive tables and adds archived alarm
    /// states and images to them. StatusDescription keeps the last error.
    /// </summary>
    public class DatabaseManager : IDatabaseManager, IDisposable
    {
        /// <summary>
        /// One table per archive class. TemperatureArchive holds an image's temperatures once per
        /// area: 0 the whole image, 1 to 4 its ROIs, numbered as AlarmAreaId. Enums are stored as
        /// their numbers, FrameDisplay as JSON and FrameData as the frame's deci-kelvin values.
        /// </summary>
        private const string CreateTables =
            "IF OBJECT_ID('AlarmArchive') IS NULL CREATE TABLE AlarmArchive (Id int IDENTITY PRIMARY KEY, DateTime datetime2 NOT NULL, " +
            "CameraName nvarchar(256), Status int NOT NULL, Area int NOT NULL, TemperatureType int NOT NULL, Level int NOT NULL, " +
            "Temperature float NOT NULL, Settings nvarchar(max));" +
            "IF OBJECT_ID('ImageArchive') IS NULL CREATE TABLE ImageArchive (Id int IDENTITY PRIMARY KEY, DateTime datetime2 NOT NULL, " +
            "CameraName nvarchar(256), Width int NOT NULL, Height int NOT NULL, AmbientTemperature float NOT NULL, " +
            "FrameData varbinary(max), FrameDisplay nvarchar(max));" +
            "IF OBJECT_ID('TemperatureArchive') IS NULL CREATE TABLE TemperatureArchive (ImageArchiveId int NOT NULL REFERENCES ImageArchive (Id), " +
            "Area int NOT NULL, MinimumTemperature float NOT NULL, MeanTemperature float NOT NULL, MaximumTemperature float NOT NULL, " +
            "MaximumTemperatureRateOfChange float NOT NULL, MaximumTemperaturePixelX int NOT NULL, MaximumTemperaturePixelY int NOT NULL, " +
            "PRIMARY KEY (ImageArchiveId, Area))";

        /// <summary>
        /// Read on every connection for the server name, the database name and the choice between
        /// Windows and SQL login.
        /// </summary>
        private readonly AssetManagerDatabaseSettings _settings;

        public DatabaseManager(AssetManagerDatabaseSettings settings)
        {
            _settings = settings;
        }

        public string StatusDescription { get; private set; } = string.Empty;

        /// <summary>
        /// Connects to master, which every SQL Server has, so this tests the server and the login
        /// without needing the asset database to exist.
        /// </summary>
        public bool CanConnectToServer() => TryOpen("master", null);

        /// <summary>
        /// Fails when the configured database is missing or the login cannot open it;
        /// StatusDescription then holds the server's message.
        /// </summary>
        public bool CanConnectToDatabase() => TryOpen(_settings.DatabaseName, null);

        public bool CreateDatabase() =>
            TryExecute("master", "IF DB_ID(@name) IS NULL EXEC('CREATE DATABASE ' + QUOTENAME(@name))", ("@name", _settings.DatabaseName))
            && TryExecute(_settings.DatabaseName, CreateTables);

        /// <summary>
        /// Enums are cast to int to fit the int columns. A null CameraName or Settings becomes NULL
        /// in TryExecute.
        /// </summary>
        public void AddAlarm(AlarmArchive alarm) => TryExecute(_settings.DatabaseName,
            "INSERT INTO AlarmArchive (DateTime, CameraName, Status, Area, TemperatureType, Level, Temperature, Settings) " +
            "VALUES (@DateTime, @CameraName, @Status, @Area, @TemperatureType, @Level, @Temperature, @Settings)",
            ("@DateTime", alarm.DateTime), ("@CameraName", alarm.CameraName), ("@Status", (int)alarm.Status), ("@Area", (int)alarm.Area),
            ("@TemperatureType", (int)alarm.TemperatureType), ("@Level", (int)alarm.Level), ("@Temperature", alarm.Temperature),
            ("@Settings", alarm.Settings));

        /// <summary>
        /// Adds the image and, in the same batch, its whole-image and ROI temperatures under the
        /// image's new Id.
        /// </summary>
        public void AddImage(ImageArchive image)
        {
            // Null when either the image has no frame or the frame has no frame data.
            var frame = image.FrameData?.FrameData;
            // The frame is stored as the raw bytes of its DeciKValues array, element by element in
            // memory order, and ToArray copies them out of the span. FrameDisplay is stored as
            // JSON with the serializer's default options.
            var parameters = new List<(string, object)>
            {
                ("@DateTime", image.DateTime), ("@CameraName", image.CameraName), ("@Width", image.Width), ("@Height", image.Height),
                ("@AmbientTemperature", image.AmbientTemperature),
                ("@FrameData", frame == null ? SqlBinary.Null : MemoryMarshal.AsBytes(frame.DeciKValues.AsSpan()).ToArray()),
                ("@FrameDisplay", image.FrameDisplay == null ? null : JsonSerializer.Serialize(image.FrameDisplay))
            };
            var rows = new List<string>();
            // Putting Image before the ROIs makes index 0 the whole image and 1 to 4 the ROIs,
            // matching AlarmAreaId. With the default four ROIs this gives five rows.
            var areas = image.Roi.Prepend(image.Image).ToArray();
            for (var area = 0; area < areas.Length; area++)
            {
                // Only the loop index is written into the SQL text. Each value goes in a parameter
                // whose name ends in the area number, so names stay unique within the batch; for
                // example, area 2 uses @Minimum2.
                rows.Add($"(@Id, {area}, @Minimum{area}, @Mean{area}, @Maximum{area}, @RateOfChange{area}, @PixelX{area}, @PixelY{area})");
                parameters.Add(($"@Minimum{area}", areas[area].MinimumTemperature));
                parameters.Add(($"@Mean{area}", areas[area].MeanTemperature));
                parameters.Add(($"@Maximum{area}", areas[area].MaximumTemperature));
                parameters.Add(($"@RateOfChange{area}", areas[area].MaximumTemperatureRateOfChange));
                parameters.Add(($"@PixelX{area}", areas[area].MaximumTemperaturePixelX));
                parameters.Add(($"@PixelY{area}", areas[area].MaximumTemperaturePixelY));
            }

            // Both inserts run in one batch on one connection, so SCOPE_IDENTITY gives the Id just
            // made by the ImageArchive insert, and every temperature row points to that image.
            // With five areas the batch carries 7 + 5 × 6 = 37 parameters.
            TryExecute(_settings.DatabaseName,
                "INSERT INTO ImageArchive (DateTime, CameraName, Width, Height, AmbientTemperature, FrameData, FrameDisplay) " +
                "VALUES (@DateTime, @CameraName, @Width, @Height, @AmbientTemperature, @FrameData, @FrameDisplay);" +
                "DECLARE @Id int = SCOPE_IDENTITY();" +
                "INSERT INTO TemperatureArchive (ImageArchiveId, Area, MinimumTemperature, MeanTemperature, MaximumTemperature, " +
                "MaximumTemperatureRateOfChange, MaximumTemperaturePixelX, MaximumTemperaturePixelY) VALUES " + string.Join(", ", rows),
                parameters.ToArray());
        }

        /// <summary>
        /// Runs one statement batch on the database; a missing value is sent as NULL.
        /// </summary>
        private bool TryExecute(string database, string sql, params (string Name, object Value)[] parameters) => TryOpen(database, connection =>
        {
            using var command = new SqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
            {
                // ADO.NET treats a parameter with a null value as not supplied, so null is
                // replaced by DBNull to send SQL NULL. AddWithValue infers the SQL type from the
                // value's CLR type.
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }
            command.ExecuteNonQuery();
        });

        /// <summary>
        /// When work is null, only opening the connection is tested. Otherwise work runs on the
        /// open connection, and any exception it throws of the caught kinds also returns false.
        /// </summary>
        private bool TryOpen(string database, Action<SqlConnection> work)
        {
            try
            {
                // ConnectTimeout limits the wait for an unreachable server to five seconds. With
                // IntegratedSecurity, the process's Windows account logs in.
                var builder = new SqlConnectionStringBuilder
                {
                    DataSource = _settings.ServerName,
                    InitialCatalog = database,
                    IntegratedSecurity = _settings.IsWindowsAuthentication,
                    TrustServerCertificate = true,
                    ConnectTimeout = 5
                };
                // User name and password are set only for SQL Server authentication.
                if (!_settings.IsWindowsAuthentication)
                {
                    builder.UserID = _settings.UserName;
                    builder.Password = _settings.Password;
                }

                // The connection is disposed when the method returns, so no connection outlives a
                // call.
                using var connection = new SqlConnection(builder.ConnectionString);
                connection.Open();
                work?.Invoke(connection);
                // Cleared only after the work has succeeded, so a success wipes the previous
                // error.
                StatusDescription = string.Empty;
                return true;
            }
            catch (Exception ex) when (ex is SqlException || ex is InvalidOperationException || ex is ArgumentException)
            {
                // Only SqlException, InvalidOperationException and ArgumentException end up here;
                // any other exception reaches the caller.
                StatusDescription = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Holds nothing to release, because every connection is disposed inside TryOpen.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
