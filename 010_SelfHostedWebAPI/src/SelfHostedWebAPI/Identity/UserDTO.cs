/*
 * Plain property bag describing a user: identifiers, name, email, role names and whether it is the
 * root account.
 */
using System.Reflection;

namespace SelfHostedWebAPI.Identity {
   [Obfuscation(ApplyToMembers = true)]
   public class UserDTO {
      public string Id { get; set; }
      public string Name { get; set; }
      public string EmailAddress { get; set; }
      public string[] Roles { get; set; }
      public bool IsRoot { get; set; }
   }
}
