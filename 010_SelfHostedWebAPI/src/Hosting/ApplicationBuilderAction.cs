using Microsoft.AspNetCore.Builder;

namespace Hosting
{
    /// <summary>
    /// The host's own part of the request pipeline (authentication, the hub, HTTPS redirection), which the site's
    /// startup runs after its error handling.
    /// </summary>
    public delegate IApplicationBuilder ApplicationBuilderAction(IApplicationBuilder app);
}
