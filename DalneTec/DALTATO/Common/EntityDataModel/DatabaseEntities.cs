/*
 * Entity Framework context that opens the connection string named DatabaseEntities from the
 * application configuration and exposes five entity sets. It also maps two DataTag string
 * properties to non-Unicode columns.
 */
namespace DalneTec.DALTATO.Common.EntityDataModel
{
    using System.Data.Entity;

    public class DatabaseEntities : DbContext
    {
        public DatabaseEntities()
            : base("name=DatabaseEntities")
        {
        }

        public virtual DbSet<DataTag> DataTags { get; set; }
        public virtual DbSet<Frame> Frames { get; set; }
        public virtual DbSet<Recording> Recordings { get; set; }
        public virtual DbSet<SystemInfo> SystemInfoes { get; set; }
        public virtual DbSet<Settings> Settings { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // IsUnicode(false) makes these strings non-Unicode columns, such as varchar rather
            // than nvarchar on SQL Server.
            modelBuilder.Entity<DataTag>()
                .Property(e => e.DeviceName)
                .IsUnicode(false);

            modelBuilder.Entity<DataTag>()
                .Property(e => e.TagName)
                .IsUnicode(false);
        }
    }
}
