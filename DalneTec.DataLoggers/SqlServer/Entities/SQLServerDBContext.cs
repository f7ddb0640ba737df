/*
 * Entity Framework context that exposes the DataTag table on SQL Server, configured from the
 * connection string passed to the constructor.
 */
using Microsoft.EntityFrameworkCore;

namespace DalneTec.DataLoggers.SqlServer.Entities
{
	public class SQLServerDBContext : DbContext
    {
	    public string ConnectionString { get; set; } 

		public SQLServerDBContext(string connectionString)
        {
	        // A null or empty argument leaves ConnectionString unset, so it has to be assigned
	        // before OnConfiguring first runs.
	        if (!string.IsNullOrEmpty(connectionString))
	        {
		        ConnectionString = connectionString;
            }
        }

		public DbSet<DataTag> DataTags { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
		{
            optionsBuilder.UseSqlServer(ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
		{
			base.OnModelCreating(modelBuilder);
		}

    }
}
