using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SharedWebAPI;

#nullable disable

namespace WebInterfaceMigrations.Migrations
{
    /// <summary>
    /// The key/value pairs of api/kvp (KVPValueEntry), by KVPType and key.
    /// </summary>
    [DbContext(typeof(WebInterfaceContext))]
    [Migration("20261212090000_KVPValues")]
    public class KVPValues : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "KVPValues",
                columns: table => new
                {
                    KVPType = table.Column<int>(type: "INTEGER", nullable: false),
                    Key = table.Column<string>(type: "TEXT", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KVPValues", x => new { x.KVPType, x.Key });
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "KVPValues");
        }
    }
}
