using System.Reflection;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// What a user needs to enrol in two-factor authentication (IAccountService); the self-hosted server offers none.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class TwoFactorEnrollment
    {
    }
}
