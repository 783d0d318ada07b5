using System.Reflection;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using SharedWebAPI.Models;

namespace SharedWebAPI
{
    /// <summary>
    /// The web interface's database (seldevel.db in the data folder): its users and their claims, the live share links
    /// and their history, and the key/value pairs of api/kvp.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class WebInterfaceContext : IdentityDbContext<ApplicationUser>
    {
        public WebInterfaceContext(DbContextOptions<WebInterfaceContext> options) : base(options)
        {
        }

        public DbSet<LiveShareLink> LiveShareLinks { get; set; }

        public DbSet<LiveShareHistory> LiveShareHistory { get; set; }

        public DbSet<KVPValueEntry> KVPValues { get; set; }
    }
}
