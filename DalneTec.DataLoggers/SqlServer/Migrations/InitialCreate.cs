using System;
using DalneTec.DataLoggers.SqlServer.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DalneTec.DataLoggers.SqlServer.Migrations
{
    /// <summary>
    /// Creates the DataTag table of the model snapshot; Migrate applies it to a new database.
    /// </summary>
    [DbContext(typeof(SQLServerDBContext))]
    [Migration("20200701000000_InitialCreate")]
    public class InitialCreate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column sizes bound what Log can store. A device or tag name over 50 characters,
            // or a label over 100, makes the insert fail and SaveChanges reject the whole batch.
            // DataTagId is an identity column, so the database assigns it and inserts leave it
            // unset.
            migrationBuilder.CreateTable(
                name: "DataTag",
                columns: table => new
                {
                    DataTagId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    DateTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeviceName = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    TagName = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    IsTriggered = table.Column<int>(type: "int", nullable: false),
                    Label = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    Value = table.Column<double>(type: "float", nullable: true),
                    TriggerInformation = table.Column<string>(type: "xml", nullable: true),
                    DataContext = table.Column<short>(type: "smallint", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DataTag", x => x.DataTagId);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops the table together with every logged row.
            migrationBuilder.DropTable(name: "DataTag");
        }
    }
}
