using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Microsoft.AspNetCore.Identity;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// A user of the web interface. The root user (the settings' user name and password) and a live-share viewer
    /// are made for the request and never stored.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class ApplicationUser : IdentityUser
    {
        [NotMapped]
        public bool IsRoot { get; set; }

        [NotMapped]
        public bool IsLiveShare { get; set; }
    }
}
