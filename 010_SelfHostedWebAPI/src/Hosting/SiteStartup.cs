/*
 * Sets up the self-hosted web server's services and request pipeline. ConfigureServices registers
 * gzip response compression, forwarded-header options, an HTTP context accessor and MVC
 * controllers with Newtonsoft JSON, then builds the provider that Configure later reads from.
 * Configure puts global exception handling first, then an optional app-supplied hook, embedded
 * static content, routing and controllers, and last a fallback that answers unmatched requests
 * with the index page. ConfigureSignalR is a separate static helper that adds SignalR with
 * MessagePack and contractless serialization.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using MessagePack.Resolvers;
using Newtonsoft.Json.Serialization;
using SharedWebAPI.Services;
using Strings;
using System;
using System.Linq;
using System.IO;

namespace Hosting
{
    public class SiteStartup : IStartup
    {
        private IHostingEnvironment hostingEnvironment;
        private ILoggerFactory loggerFactory;

        public SiteStartup(
            IHostingEnvironment hostingEnvironment,
            ILoggerFactory loggerFactory)
        {
            this.hostingEnvironment = hostingEnvironment;
            this.loggerFactory = loggerFactory;
        }

        public IServiceProvider ConfigureServices(IServiceCollection services)
        {
#pragma warning disable CA1062 // These methods are called by asp.net core
            //Configure Gzip compression:
            services.Configure<GzipCompressionProviderOptions>(gzipCompressionProviderOptions =>
            {
                // Fastest trades compression ratio for lower CPU time per response.
                gzipCompressionProviderOptions.Level = System.IO.Compression.CompressionLevel.Fastest;
            });
            services.AddHttpContextAccessor();
            services.Configure<Microsoft.AspNetCore.Builder.ForwardedHeadersOptions>(forwardedHeadersOptions =>
            {
                forwardedHeadersOptions.ForwardedHeaders = Microsoft.AspNetCore.HttpOverrides.ForwardedHeaders.XForwardedFor | Microsoft.AspNetCore.HttpOverrides.ForwardedHeaders.XForwardedProto;
            });
            services.AddResponseCompression((ResponseCompressionOptions responseCompressionOptions) =>
            {
                responseCompressionOptions.Providers.Add<GzipCompressionProvider>();
            });
            // A plain DefaultContractResolver keeps property names exactly as declared in C#,
            // instead of applying the camel-case naming that ASP.NET Core uses by default.
            services
                .AddMvcCore()
                .AddFormatterMappings()
                .AddNewtonsoftJson(jsonOptions => jsonOptions.SerializerSettings.ContractResolver = new DefaultContractResolver())
                .SetCompatibilityVersion(Microsoft.AspNetCore.Mvc.CompatibilityVersion.Version_2_2);
            // The returned provider is a snapshot of the collection at this point, so services
            // added to the collection afterwards are not resolvable from it.
            return services.BuildServiceProvider();
        }
#pragma warning restore CA1062

        public static void ConfigureSignalR(IServiceCollection services)
        {
            services
                .AddSignalR((hubOptions) =>
                {
                    // Detailed errors send the hub exception messages to connected clients.
                    hubOptions.EnableDetailedErrors = true;
                })
                .AddMessagePackProtocol((options) =>
                {
                    // the protocol's resolvers (DynamicEnumAsStringResolver, ContractlessStandardResolver) less the enums-as-strings one
                    options.SerializerOptions = options.SerializerOptions.WithResolver(ContractlessStandardResolver.Instance);
                });
        }

        public void Configure(IApplicationBuilder app)
        {
#pragma warning disable CA1062 // These methods are called by asp.net core
            // This replaces the factory passed to the constructor with the one from the built
            // provider, so logging follows the services registered above.
            this.loggerFactory = app.ApplicationServices.GetRequiredService<ILoggerFactory>();

            //now using global error handling
            app.UseMiddleware<ExceptionMiddleware>();

            // The hook is optional; if one is registered, the middleware it adds runs after
            // exception handling but before static files and routing, so it can act on every
            // request.
            app.ApplicationServices.GetService<ApplicationBuilderAction>()?.Invoke(app);

            // GetRequiredService throws at startup if no file provider was registered, so the
            // static-file and fallback steps can rely on this provider being present.
            IFileProvider embeddedContentFileProvider = app.ApplicationServices.GetRequiredService<IFileProvider>();

            //Redirecting root to index.html with default files:
            app.UseDefaultFiles(new DefaultFilesOptions
            {
                FileProvider = embeddedContentFileProvider
            });
            // Serving unknown file types makes files whose extension has no content-type mapping
            // downloadable instead of falling through to a 404.
            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = embeddedContentFileProvider,
                ServeUnknownFileTypes = true
            });

            app.UseRouting();
            // Authorization has to sit between routing and endpoints so it can read the matched
            // endpoint's metadata before the controller runs.
            app.UseAuthorization();
            app.UseEndpoints(endpoints => endpoints.MapControllers());

            //Runs after the rest of the pipeline so that unmatched requests get the index page
            app.Use(async (httpContext, next) =>
            {
                await next();
                // The check runs after the rest of the pipeline has produced its response, so only
                // requests that nothing earlier handled reach the index fallback.
                if (httpContext.Response.StatusCode == 404)
                {
                    //If a request returns a 404, the app will try to return the index file
                    httpContext.Response.ContentType = StringDecoder.GetString061();
                    IFileInfo indexHTMLFileInfo = embeddedContentFileProvider.GetFileInfo(StringDecoder.GetString062());
                    if (!indexHTMLFileInfo.Exists)
                    {
                        // This throw propagates back through the earlier middleware, where
                        // ExceptionMiddleware, registered first, can handle it.
                        throw new Exception(StringDecoder.GetString063());
                    }

                    string indexHTMLText = await new StreamReader(indexHTMLFileInfo.CreateReadStream()).ReadToEndAsync();
                    // The status is reset because the response was still marked 404 when this
                    // branch started; the index page is sent as a successful response.
                    httpContext.Response.StatusCode = StatusCodes.Status200OK;
                    httpContext.Response.Headers[StringDecoder.GetString064()] = StringDecoder.GetString065();
                    await httpContext.Response.WriteAsync(indexHTMLText);
                }
            });
#pragma warning restore CA1062
        }
    }
}
