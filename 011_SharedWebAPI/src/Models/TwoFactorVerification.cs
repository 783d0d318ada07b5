using System.Reflection;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// The answer to a two-factor enrolment code (IAccountService); the self-hosted server offers none.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class TwoFactorVerification
    {
    }
}
