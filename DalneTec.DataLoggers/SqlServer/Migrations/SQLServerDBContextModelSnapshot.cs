/*
 * Records the database model that the Entity Framework migrations tooling compares against when a
 * new migration is added for SQLServerDBContext. It describes a single DataTag table keyed by an
 * identity DataTagId, with a SQL Server column type for each property. The length limits and
 * required flags match the attributes on the DataTag entity class.
 */
using System;
using DalneTec.DataLoggers.SqlServer.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace DalneTec.DataLoggers.SqlServer.Migrations
{
    [DbContext(typeof(SQLServerDBContext))]
    class SQLServerDBContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.5")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Properties follow the key in alphabetical order, not in the order the entity class
            // declares them.
            modelBuilder.Entity("DalneTec.Common.EntityDataModel.DataTag", b =>
                {
                    // As an identity column, DataTagId is assigned by SQL Server on insert, so
                    // callers leave it unset.
                    b.Property<int>("DataTagId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Nullable short maps to smallint, and further down nullable double maps to
                    // float, so a row may leave its data context or value empty.
                    b.Property<short?>("DataContext")
                        .HasColumnType("smallint");

                    b.Property<DateTime>("DateTime")
                        .HasColumnType("datetime2");

                    b.Property<string>("DeviceName")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<int>("IsTriggered")
                        .HasColumnType("int");

                    b.Property<string>("Label")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("TagName")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("TriggerInformation")
                        .HasColumnType("xml");

                    b.Property<double?>("Value")
                        .HasColumnType("float");

                    b.HasKey("DataTagId");

                    b.ToTable("DataTag");
                });
#pragma warning restore 612, 618
        }
    }
}
