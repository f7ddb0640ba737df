using DalneTec.Common.Settings.AssetMonitor;
using Microsoft.Data.SqlClient;

namespace DalneTec.Database.AssetMonitor
{
    /// <summary>
    /// Reaches the asset monitor's SQL Server database given by the settings: checks the server
    /// and the database and creates the database. StatusDescription keeps the last error.
    /// </summary>
    public class DatabaseManager : IDisposable
    {
        private readonly AssetManagerDatabaseSettings _settings;

        public DatabaseManager(AssetManagerDatabaseSettings settings)
        {
            _settings = settings;
        }

        public string StatusDescription { get; private set; } = string.Empty;

        public bool CanConnectToServer() => TryOpen("master", null);

        public bool CanConnectToDatabase() => TryOpen(_settings.DatabaseName, null);

        public bool CreateDatabase() => TryOpen("master", connection =>
        {
            using var command = new SqlCommand("IF DB_ID(@name) IS NULL EXEC('CREATE DATABASE ' + QUOTENAME(@name))", connection);
            command.Parameters.AddWithValue("@name", _settings.DatabaseName);
            command.ExecuteNonQuery();
        });

        private bool TryOpen(string database, Action<SqlConnection> work)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = _settings.ServerName,
                InitialCatalog = database,
                IntegratedSecurity = _settings.IsWindowsAuthentication,
                TrustServerCertificate = true,
                ConnectTimeout = 5
            };
            if (!_settings.IsWindowsAuthentication)
            {
                builder.UserID = _settings.UserName;
                builder.Password = _settings.Password;
            }

            try
            {
                using var connection = new SqlConnection(builder.ConnectionString);
                connection.Open();
                work?.Invoke(connection);
                StatusDescription = string.Empty;
                return true;
            }
            catch (Exception ex) when (ex is SqlException || ex is InvalidOperationException || ex is ArgumentException)
            {
                StatusDescription = ex.Message;
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
