using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [Obfuscation(ApplyToMembers = true)]
    [Contract(1)]
    public interface ISendSupportTicketArgs
    {
        [Member(1)]
        string Name { get; set; }

        [Member(2)]
        string Email { get; set; }

        [Member(3)]
        string ProblemStatement { get; set; }

        [Member(4)]
        string WebClientLog { get; set; }

        [Member(5)]
        string Source { get; set; }
    }
}
