using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Seldevel.ExceptionManagement;

namespace Hosting
{
    /// <summary>
    /// The web server's global error handling: a request that fails gets 404 for a thing not found, 401 when not
    /// allowed, else 500, with the exception's message as the body.
    /// </summary>
    public class ExceptionMiddleware
    {
        private readonly RequestDelegate _next;

        public ExceptionMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            try
            {
                await _next(context);
            }
            catch (Exception ex) when (!context.Response.HasStarted)
            {
                context.Response.StatusCode = (int)(ex is NotFoundException ? HttpStatusCode.NotFound
                    : ex is UnauthorizedException ? HttpStatusCode.Unauthorized
                    : HttpStatusCode.InternalServerError);
                await context.Response.WriteAsync(ex.Message);
            }
        }
    }
}
