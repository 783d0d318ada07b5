/*
 * Redirects plain HTTP requests to https on the same host, path base, path and query, as a URL
 * rewrite rule. Requests that are already HTTPS, or whose path starts with /api, are left alone. A
 * small holder class keeps a canvas creation delegate.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Rewrite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using SelfHostedWebAPI.Services;
using System;
using System.Text;

namespace Hosting
{
    public class HttpsRedirectRule : IRule
    {
        public int? HttpsPort { get; set; } = null;

        public int StatusCode { get; set; }

        public virtual void ApplyRule(RewriteContext context)
        {
            if (context.HttpContext.Request.IsHttps)
            {
                return;
            }
            // The /api check comes before any response is written, so API calls still reach their
            // handlers over plain HTTP.
            if (context.HttpContext.Request.Path.StartsWithSegments(new PathString("/api"), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            var host = context.HttpContext.Request.Host;
#pragma warning disable CA1305 // Specify IFormatProvider
            // A positive HttpsPort replaces the incoming port, so localhost:5000 with HttpsPort
            // 5001 becomes localhost:5001. A null or zero port drops the port, so the default
            // https port applies.
            if (HttpsPort.HasValue && HttpsPort.Value > 0)
            {
                host = new HostString(host.Host, HttpsPort.Value);
            }
            else
            {
                host = new HostString(host.Host);
            }
            var request = context.HttpContext.Request;
            var url = (new StringBuilder()).Append("https://").Append(host).Append(request.PathBase).Append(request.Path).Append(request.QueryString);
            var response = context.HttpContext.Response;
            response.StatusCode = StatusCode;
            response.Headers["Location"] = new StringValues(url.ToString());
            // EndResponse stops the rewrite pipeline and all later middleware, so the client gets
            // only the redirect status and Location header.
            context.Result = RuleResult.EndResponse;
            var logger = context.Logger;
            if (logger == null)
            {
                return;
            }
            logger.LogInformation("request was not secure because it was accessing {0}.", this);
        }
#pragma warning restore CA1305 // Specify IFormatProvider
    }
    
    public class CanvasCreatorHolder
    {
        public readonly CanvasCreationDelegate CanvasCreator;

        public CanvasCreatorHolder(CanvasCreationDelegate canvasCreator)
        {
            this.CanvasCreator = canvasCreator;
        }
    }
}
