/*
 * Hosts an ASP.NET Core Kestrel web server as a process-wide singleton held in static fields
 * guarded by _syncRoot, so at most one host runs at a time. Start reads the stored web server
 * settings and sets up a certificate path and password when HTTPS needs one. It then builds the
 * host through CreateWebHostBuilder and ConfigureServices, migrates the SQLite database and starts
 * listening. ConfigureServices and ConfigureAuth register the application services, Identity, the
 * authentication schemes and the ApplicationBuilder pipeline delegate, whose
 * UseCustomAuthMiddleware merges identities from several schemes into one principal. Stop disposes
 * the host, and a certificate renewal hook restarts it by calling Stop and then Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Rewrite;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Nito.AsyncEx.Synchronous;
using FluffySpoon.AspNet.LetsEncrypt;
using Certes;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Settings;
using Seldevel.Settings.Server;
using ScreenResources;
using SelfHostedWebAPI.Services;
using SharedWebAPI;
using SharedWebAPI.Hubs;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using WebInterfaceMigrations.Migrations;
using ApplicationRole = Microsoft.AspNetCore.Identity.IdentityRole;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.Connections;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Claims;
using SelfHostedWebAPI.Identity;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using SelfHostedWebAPI.Controllers;
using SharedWebAPI.Controllers;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Hosting;
using Strings;

namespace SelfHostedWebAPI
{
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    public static class SelfHostedWebServer
    {
        /// <summary>
        /// The running host. Start assigns it only after setting _isRunning, so it can still be
        /// null for a short time while IsRunning already reports true.
        /// </summary>
        private static IWebHost? _webHost;
        /// <summary>
        /// Lock for the running flag, the host reference, the service flag and the trial flag,
        /// which Start, Stop, UpdateSettings and the property accessors all touch.
        /// </summary>
        private static object _syncRoot = new object();
        /// <summary>
        /// Set at the very beginning of Start, so a second concurrent Start throws. It is cleared
        /// by Stop or when Start fails.
        /// </summary>
        private static Boolean _isRunning = false;
        /// <summary>
        /// Kept so that the restart triggered by certificate renewal starts the host again in the
        /// same mode as the first Start.
        /// </summary>
        private static Boolean _isService = false;
        /// <summary>
        /// Settings the host is configured from. ConfigureServices, ConfigureAuth and
        /// ApplicationBuilder read it while the host is built, and UseCustomAuthMiddleware reads it
        /// on every request. UpdateSettings replacing it therefore changes the middleware's
        /// Authenticate check at once, without re-registering any scheme.
        /// </summary>
        private static WebServerSettings? _webServerSettings;
        /// <summary>
        /// Read on every request by the cookie authentication events, so changing it takes effect
        /// without a restart.
        /// </summary>
        private static Boolean _trialIsExpired = false;

        public static Boolean IsRunning
        {
            get
            {
                lock (_syncRoot)
                {
                    return _isRunning;
                }
            }
        }

        /// <summary>
        /// Written from outside under the lock. The cookie events read it per request, while the
        /// login path choice in ConfigureAuth reads it only when the cookie options are created.
        /// </summary>
        public static bool TrialIsExpired
        {
            get
            {
                lock (_syncRoot)
                {
                    return _trialIsExpired;
                }
            }
            set
            {
                lock (_syncRoot)
                {
                    _trialIsExpired = value;
                }
            }
        }

        /// <summary>
        /// Returns true when any listed field differs from the settings held by the running host's
        /// WebServerSettingsProvider. Those fields shape listeners, certificates or authentication
        /// schemes, so a change to them needs a new host. Other fields can go through
        /// UpdateSettings. It returns false when the server is not running or the provider cannot
        /// be resolved.
        /// </summary>
        public static bool RestartIsNeeded(WebServerSettings newSettings)
        {
            lock (_syncRoot)
            {
                if (IsRunning == false)
                {
                    return false;
                }
                // The provider holds the startup settings or whatever the last UpdateSettings call
                // pushed into it, so the comparison is made against the most recently applied
                // values.
                var settings = _webHost?.Services?.GetService<WebServerSettingsProvider>();
                if (settings == null)
                {
                    return false;
                }
                // Example: a running host on Port 5000 compared with new settings on Port 5050
                // returns true, even if every other field matches.
                return
                    settings.Settings.Authenticate != newSettings.Authenticate ||
                    settings.Settings.CertificatePath != newSettings.CertificatePath ||
                    settings.Settings.CertificatePassword != newSettings.CertificatePassword ||
                    settings.Settings.UseLetsEncrypt != newSettings.UseLetsEncrypt ||
                    settings.Settings.LetsEncryptDomain != newSettings.LetsEncryptDomain ||
                    settings.Settings.LetsEncryptEmailAddress != newSettings.LetsEncryptEmailAddress ||
                    settings.Settings.EnableHTTPS != newSettings.EnableHTTPS ||
                    settings.Settings.ForceHTTPS != newSettings.ForceHTTPS ||
                    settings.Settings.Port != newSettings.Port ||
                    settings.Settings.SecurePort != newSettings.SecurePort ||
                    settings.Settings.Password != newSettings.Password ||
                    settings.Settings.Username != newSettings.Username;
            }
        }

        /// <summary>
        /// Pushes new settings into the running host without rebuilding it. When the server is not
        /// running, nothing is stored, because the next Start rereads the settings from storage
        /// anyway.
        /// </summary>
        public static void UpdateSettings(WebServerSettings newSettings)
        {
            lock (_syncRoot)
            {
                if (IsRunning == false)
                {
                    return;
                }
                // Replaced before the provider lookup, so the per-request middleware check uses
                // the new values even if the provider cannot be resolved.
                _webServerSettings = newSettings;
                var settings = _webHost?.Services?.GetService<WebServerSettingsProvider>();
                if (settings == null)
                {
                    return;
                }
                settings.UpdateSettings(newSettings);
            }
        }

        /// <summary>
        /// Disposing the host shuts Kestrel down. A second call does nothing because the flag is
        /// already cleared.
        /// </summary>
        public static void Stop()
        {
            lock (_syncRoot)
            {
                if (_isRunning == true)
                {
                    _webHost!.Dispose();
                    _webHost = null;
                    _isRunning = false;
                }
            }
        }

        /// <summary>
        /// When HTTPS is enabled but no certificate file exists at the configured path, records a
        /// fresh random password and a path under dataFolder and saves them back through
        /// settingStorage. Because of this, Kestrel's UseHttps in ConfigureKestrelForHTTPS gets a
        /// path and password to load.
        /// </summary>
        public static void VerifyHTTPSSettings(SettingStorage settingStorage, bool isService, string dataFolder)
        {
            var serverSettings = settingStorage.GetServerSettings();
            // Also runs as part of Start, which passes the same storage, so the field ends up
            // holding the settings read here.
            _webServerSettings = serverSettings.WebServerSettings;

            if (_webServerSettings.EnableHTTPS)
            {
                if (string.IsNullOrEmpty(_webServerSettings.CertificatePath) || File.Exists(_webServerSettings.CertificatePath) == false)
                {
                    // 24 random bytes encode to 32 Base64 characters with no padding.
                    var password = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
                    var filePath = CertificatePaths.Combine(dataFolder, "million.pfx", password);
                    _webServerSettings.CertificatePath = filePath;
                    _webServerSettings.CertificatePassword = password;
                    settingStorage.SaveServerSettings(serverSettings);
                    // Only a service run installs the certificate, into the Local Machine trusted
                    // root store.
                    if (isService)
                    {
                        var storeLocation = StoreLocation.LocalMachine;
                        var storeName = StoreName.Root;

                        CertificateStore.Install(_webServerSettings.CertificatePath, _webServerSettings.CertificatePassword, storeName, storeLocation);
                    }
                }
            }
        }

        /// <summary>
        /// Builds, but does not start, the host builder. Port checks and the HTTP listener come
        /// first, then the HTTPS listener on SecurePort when it is enabled. ConfigureServices is
        /// deferred until Build runs. The static settings field is set first because
        /// ConfigureServices reads that field rather than the parameter.
        /// </summary>
        public static IWebHostBuilder CreateWebHostBuilder(ServerConnection serverConnection, SettingStorage settingStorage, WebServerSettings webServerSettings, CanvasCreationDelegate canvasCreationDelegate, string staticResourceDirectory, string dataFolder, Action<Exception> exHandler)
        {
            _webServerSettings = webServerSettings;
            var port = webServerSettings.Port;

            // Both listeners need distinct ports. For example, Port 5000 with SecurePort 5000
            // throws here before anything is configured.
            if (webServerSettings.SecurePort == port)
            {
                throw new Exception("Port and SecurePort cannot be the same");
            }

            var webHost = new WebHostBuilder()
                .UseKestrel(options =>
                {
                    // Evaluated when Kestrel's options are built, so the license mode at build
                    // time decides the bind addresses: loopback only unless the effective mode is
                    // Professional.
                    var isActivated = (serverConnection.License.EffectiveMode == LicenseStatusMode.Professional);

                    if (!isActivated)
                    {
                        options.ListenLocalhost(webServerSettings.Port);
                    }
                    else
                    {
                        options.ListenAnyIP(webServerSettings.Port);
                    }

                    if (webServerSettings.EnableHTTPS)
                    {
                        // The same activation result picks loopback or all interfaces for the
                        // secure port.
                        options.ConfigureKestrelForHTTPS(webServerSettings, isActivated);
                    }
                })
                .ConfigureLogging((hostingContext, logging) =>
                {

                })
                .UseContentRoot(StringDecoder.GetString005())
                .ConfigureServices(services =>
                {
                    // Runs during Build and receives the same arguments, so the registered
                    // services share the caller's connection, storage and folders.
                    ConfigureServices(services, serverConnection, settingStorage, canvasCreationDelegate, staticResourceDirectory, dataFolder, exHandler);
                });

            return webHost;
        }

        /// <summary>
        /// Marks the server running under the lock before doing any work, so overlapping calls are
        /// rejected, and clears the mark again if any step throws. Steps, in order: read settings,
        /// verify HTTPS certificate settings (which may save a new path), build the host, migrate
        /// the database, start Kestrel, then log the environment and addresses.
        /// </summary>
        public static async Task Start(ServerConnection serverConnection, SettingStorage settingStorage, CanvasCreationDelegate canvasCreationDelegate, string staticResourceDirectory, string dataFolder, Action<Exception> exHandler, Boolean isService)
        {
            lock (_syncRoot)
            {
                if (_isRunning == true) throw new Exception("The server is already running");
                _isRunning = true;
                _isService = isService;
            }

            try
            {
                _webServerSettings = settingStorage.GetServerSettings().WebServerSettings;
                // May overwrite _webServerSettings with a freshly read copy whose certificate path
                // and password were just generated and saved.
                SelfHostedWebServer.VerifyHTTPSSettings(settingStorage, isService, dataFolder);
                _webHost = CreateWebHostBuilder(serverConnection, settingStorage, _webServerSettings, canvasCreationDelegate, staticResourceDirectory, dataFolder, exHandler)
                    .UseStartup<SiteStartup>()
                    .Build();

                // Applies pending migrations from the WebInterfaceMigrations assembly before
                // Kestrel starts, so the tables exist before the first request arrives.
                _webHost.Services.GetRequiredService<WebInterfaceContext>().Database.Migrate();

                // IWebHost.Start blocks while the server binds its ports, so it runs on the thread
                // pool and the caller awaits it.
                await Task.Run(() =>
                {
                    _webHost.Start();
                });

                var env = _webHost.Services?.GetService<IHostingEnvironment>();
                var applicationLifetime = _webHost.Services?.GetService<IApplicationLifetime>();
                Console.WriteLine("Using environment:" + env?.EnvironmentName);
                Console.WriteLine("Using content root: " + env?.ContentRootPath);

                // Null when the server does not expose the addresses feature, in which case no
                // addresses are printed.
                var addresses = _webHost.ServerFeatures.Get<IServerAddressesFeature>()?.Addresses;
                if (addresses != null)
                {
                    foreach (var address in addresses)
                    {
                        Console.WriteLine("Now listening on: " + address);
                    }
                }
            }
            catch (Exception ex)
            {
                // Clears the flag so a later Start is not rejected with "already running".
                lock (_syncRoot)
                {
                    _isRunning = false;
                }

                throw ex;
            }
        }

        /// <summary>
        /// Registers every service the host needs. Order matters in two places: the later
        /// IAccountService registration overrides the earlier one, and ConfigureAuth builds
        /// temporary providers from whatever has been registered before it.
        /// </summary>
        private static void ConfigureServices(IServiceCollection services, ServerConnection serverConnection, SettingStorage settingStorage, CanvasCreationDelegate canvasCreationDelegate, string staticResourceDir, string dataFolder, Action<Exception> exHandler)
        {
            SiteStartup.ConfigureSignalR(services);

            // Let's Encrypt is only wired up when HTTPS and UseLetsEncrypt are both on. Otherwise
            // the certificate file from the settings is used.
            if (_webServerSettings!.EnableHTTPS && _webServerSettings.UseLetsEncrypt)
            {
                // Requests a production certificate for the single configured domain, with renewal
                // timing set to 30 days before expiry and 14 days after issue.
                services.AddFluffySpoonLetsEncryptRenewalService(new LetsEncryptOptions()
                {
                    Email = _webServerSettings.LetsEncryptEmailAddress,
                    Domains = new[] { _webServerSettings.LetsEncryptDomain },
                    UseStaging = false,
                    TimeUntilExpiryBeforeRenewal = TimeSpan.FromDays(30),
                    TimeAfterIssueDateBeforeRenewal = TimeSpan.FromDays(14),
                    CertificateSigningRequest = new CsrInfo()
                    {
                        CountryName = StringDecoder.GetString005(),
                        Locality = StringDecoder.GetString005(),
                        Organization = "WeldaRen",
                        OrganizationUnit = "None",
                        State = StringDecoder.GetString005(),
                    },
                });

                // Challenge data is kept both in a folder under dataFolder and in memory.
                var challengeFilePath = Path.Combine(dataFolder, "serviceLetsEncryptChallenges");
                services.AddFluffySpoonLetsEncryptFileChallengePersistence(challengeFilePath);
                services.AddFluffySpoonLetsEncryptMemoryChallengePersistence();

                // After a renewal the hook stops this host and starts a new one without awaiting
                // it. Failures of that restart go to exHandler, and the new host rereads settings
                // from storage and keeps the original service mode.
                services.AddSingleton<ICertificateRenewalLifecycleHook>(new CertificateRenewalHooks(exHandler, () =>
                {
                    Stop();
                    FireAndForget.Run(Start(serverConnection, settingStorage, canvasCreationDelegate, staticResourceDir, dataFolder, exHandler, _isService), exHandler);
                }));
            }

            services.AddSingleton<IExceptionHandlerService>(new ExceptionHandlerService(exHandler));
            services.AddSingleton<SelfHostedEventBroadcastingService>();

            // The canvas holder is only registered when a delegate was supplied, so anything
            // resolving it must cope with it being absent.
            if (canvasCreationDelegate != null)
            {
                services.AddSingleton(new CanvasCreatorHolder(canvasCreationDelegate));
            }

            // The single instance that RestartIsNeeded compares against and UpdateSettings writes
            // into.
            services.AddSingleton(new WebServerSettingsProvider(_webServerSettings));
            services.AddSingleton(serverConnection);
            services.AddSingleton(settingStorage);
            // The same storage object serves both the concrete type and ISettingStorage.
            services.AddSingleton<ISettingStorage>(settingStorage);
            services.AddSingleton<SelfHostedPingServerService>();
            services.AddScoped<SidekickService>();
            services.AddScoped<ISettingsService, SelfHostedSettingsService>();
            services.AddScoped<SelfHostedDataService>();

            services.AddScoped<ILiveShareService, SelfHostedLiveShareService>();
            services.AddScoped<IKVPService, SelfHostedKVPService>();
            // Forwarding factory: within one scope, IWebDataService and SelfHostedDataService
            // resolve to the same instance. The account registrations below work the same way.
            services.AddScoped<IWebDataService, SelfHostedDataService>(sp => sp.GetService<SelfHostedDataService>());

            services.AddScoped<SelfHostedAccountService>();
            services.AddScoped<IAccountService, SelfHostedAccountService>(sp => sp.GetService<SelfHostedAccountService>());

            // The context is transient and its options are scoped. The database file lives in
            // dataFolder.
            services.AddDbContext<WebInterfaceContext>(options =>
            {
                var dbFilePath = Path.Combine(dataFolder, "seldevel.db");
                var connectionStringBuilder = new SqliteConnectionStringBuilder();
                connectionStringBuilder.DataSource = dbFilePath;

                // Opening a SQLite connection to a missing file creates an empty database file,
                // which the migration in Start then fills with tables.
                if (!File.Exists(dbFilePath))
                {
                    using (var cnn = new SqliteConnection(connectionStringBuilder.ConnectionString))
                    {
                        cnn.Open();
                        cnn.Close();
                    }
                }

                options.UseSqlite(connectionStringBuilder.ConnectionString, x => x.MigrationsAssembly(typeof(InitialMigration).Assembly.FullName));

            }, ServiceLifetime.Transient, ServiceLifetime.Scoped);

            // Added after the SelfHostedAccountService mapping. Single-service resolution picks
            // the last registration, so with authentication off NoAuthAccountService wins.
            if (!_webServerSettings.Authenticate)
            {
                services.AddScoped<IAccountService, NoAuthAccountService>();
            }

            // Global filter: every MVC action needs an authenticated user from one of the listed
            // schemes. The third scheme is only accepted when authentication is off, which matches
            // the scheme registered in ConfigureAuth and the extra check in
            // UseCustomAuthMiddleware.
            services.AddMvcCore(options =>
            {
                var policy = new AuthorizationPolicyBuilder(_webServerSettings.Authenticate
                   ? new[] { StringDecoder.GetString066(), StringDecoder.GetString000() }
                   : new[] { StringDecoder.GetString066(), StringDecoder.GetString000(), StringDecoder.GetString001() }
                   )
                .RequireAuthenticatedUser()
                .Build();

                options.Filters.Add(new AuthorizeFilter(policy));
            });

            ConfigureAuth(services, _webServerSettings);

            var staticResourceAssembly = Assembly.Load(StringDecoder.GetString009());

            // Static files come from two embedded resource sets. An override folder inserted at
            // index 0 goes first, and CompositeFileProvider returns the first provider that has a
            // file, so files there replace embedded ones with the same path.
            var fileProviders = new List<IFileProvider>
            {
                new EmbeddedFileProvider(staticResourceAssembly, StringDecoder.GetString010()),
                new EmbeddedFileProvider(Assembly.GetAssembly(typeof(ScreenResources.Resources)), "ScreenResources")
            };

            var staticResouceOverrideDir = Path.Combine(dataFolder, "resources");
            // The environment variable takes priority over the resources folder under dataFolder.
            // Either folder is used only if it exists.
            var staticResourceEnvDir = System.Environment.GetEnvironmentVariable("MagHubResourceDir");
            if (string.IsNullOrEmpty(staticResourceEnvDir) == false)
            {
                staticResouceOverrideDir = staticResourceEnvDir;
            }
            if (string.IsNullOrEmpty(staticResouceOverrideDir) == false)
            {
                if (Directory.Exists(staticResouceOverrideDir) == true)
                {
                    fileProviders.Insert(0, new PhysicalFileProvider(staticResouceOverrideDir));
                }
            }

            services.AddSingleton<IFileProvider>(new CompositeFileProvider(fileProviders));

            // The pipeline method is registered as a service so it can be resolved from the
            // container.
            services.AddSingleton(new ApplicationBuilderAction(ApplicationBuilder));

            services.AddScoped<SelfHostedSignalRRegistrationService>();
            services.AddScoped<ISignalRRegistrationService>(sp => sp.GetService<SelfHostedSignalRRegistrationService>());
            services.AddSingleton<HostResolver>(new DefaultServiceBinding());
        }

        /// <summary>
        /// Sets up Identity over WebInterfaceContext, the extra authentication schemes,
        /// authorization and the login cookie. Password rules accept any password of one or more
        /// characters, new users are not locked out, and emails must be unique.
        /// </summary>
        private static void ConfigureAuth(IServiceCollection services, WebServerSettings webSettings)
        {
            services.AddIdentity<ApplicationUser, ApplicationRole>(options =>
            {
                options.Password.RequireDigit = false;
                options.Password.RequireNonAlphanumeric = false;
                options.Password.RequireUppercase = false;
                options.Password.RequireLowercase = false;
                options.Password.RequiredUniqueChars = 1;
                options.Password.RequiredLength = 1;

                options.Lockout.AllowedForNewUsers = false;
                options.Lockout.DefaultLockoutTimeSpan = TimeSpan.Zero;

                options.User.RequireUniqueEmail = true;
   
                options.SignIn.RequireConfirmedEmail = false;
                options.SignIn.RequireConfirmedPhoneNumber = false;
            })
            .AddDefaultTokenProviders()
            .AddUserStore<CustomUserStoreWithEFCore>()
            .AddClaimsPrincipalFactory<CustomClaimsPrincipalFactory>()
            .AddEntityFrameworkStores<WebInterfaceContext>();

            // Always registered. The no-authentication scheme below is added only when
            // Authenticate is off.
            services.AddAuthentication()
                .AddScheme<LiveShareAuthenticationOptions, SelfHostedLiveShareAuthenticationHandler>(StringDecoder.GetString000(), options =>
                {

                });

            if (!webSettings.Authenticate)
            {
                services.AddAuthentication()
                .AddScheme<NoAuthenticationOptions, SelfHostedNoAuthenticationHandler>(StringDecoder.GetString001(), options =>
                {

                });
            }

            services.AddScoped<UserService>();
            services.AddScoped<CurrentUserService>();

            // Builds a temporary provider from the registrations so far, only to ask UserService
            // for the authorization options it configures.
            Action<AuthorizationOptions> authOptions = services.BuildServiceProvider().GetRequiredService<UserService>().ConfigureClaims();

            //allow controllers to depend on authorization service
            services.AddMvcCore()
                .AddApplicationPart(typeof(UserController).Assembly) //Add User Controller from this Assembly
                .AddApplicationPart(typeof(CommandController).Assembly) //Add Common Controller Methods from SharedWebAPI
                .AddAuthorization(authOptions);

            // Resolves the default authorization service from another temporary provider and
            // registers that instance as a singleton. SessionAwareAuthorizationService is then
            // registered later, so it replaces IAuthorizationService while the default stays
            // resolvable by its concrete type. If the resolved service is some other type, the
            // cast gives null and nothing is replaced.
            var defaultAuthorizationService = services.BuildServiceProvider().GetService<IAuthorizationService>() as DefaultAuthorizationService;
            if (defaultAuthorizationService != null)
            {
                services.AddSingleton(defaultAuthorizationService);
                services.AddSingleton<IAuthorizationService, SessionAwareAuthorizationService>();
            }

            // The login cookie is only configured when authentication is on. This reads the static
            // field, which at this point holds the same settings passed in as webSettings.
            if (_webServerSettings!.Authenticate)
            {
                services.ConfigureApplicationCookie(options =>
                {
                    options.LoginPath = StringDecoder.GetString005();
                    options.LogoutPath = StringDecoder.GetString005();
                    options.Cookie.HttpOnly = true;
                    options.Cookie.Name = StringDecoder.GetString067();
                    // With sliding expiration, a 7-day cookie is reissued during use, so it lapses
                    // only after 7 days without requests.
                    options.ExpireTimeSpan = TimeSpan.FromDays(7);

                    // Checked when the cookie options are first created, not per request, so a
                    // trial expiring later does not change this login path until the host is
                    // rebuilt.
                    if (TrialIsExpired == true)
                    {
                        options.LoginPath = new PathString(StringDecoder.GetString068());
                    }

                    options.Events = new CookieAuthenticationEvents()
                    {
                        OnRedirectToAccessDenied = redirectContext =>
                        {
                            // API clients get a 403 status instead of a redirect to an
                            // access-denied page.
                            redirectContext.HttpContext.Response.StatusCode = (int)(HttpStatusCode.Forbidden);

                            return Task.CompletedTask;
                        },
                        OnRedirectToLogin = redirectContext =>
                        {
                            // Returns 401 instead of a redirect. The header value is the bool's
                            // text, "True" or "False", so the client can tell an expired trial
                            // apart from a missing login.
                            redirectContext.HttpContext.Response.StatusCode = (int)(HttpStatusCode.Unauthorized);
                            redirectContext.HttpContext.Response.Headers.Add("LicenseExpired", TrialIsExpired.ToString());

                            return Task.CompletedTask;
                        },
                        OnValidatePrincipal = redirectContext =>
                        {
                            // On an expired trial this only sets the 401 status and the header.
                            // The principal is left as validated.
                            if (TrialIsExpired == true)
                            {
                                redirectContext.HttpContext.Response.StatusCode = (int)(HttpStatusCode.Unauthorized);
                                redirectContext.HttpContext.Response.Headers.Add("LicenseExpired", TrialIsExpired.ToString());
                            }

                            return Task.CompletedTask;
                        }
                    };
                    options.SlidingExpiration = true;
                });
            }

            services.AddSingleton<IUserIdProvider, UserNameIdProvider>();
        }

        /// <summary>
        /// Order matters: forwarded headers come before authentication so scheme and host reflect
        /// the proxy. The merging middleware runs after UseAuthentication and before
        /// UseAuthorization, so authorization sees the merged principal. The SignalR hub is mapped
        /// through endpoint routing.
        /// </summary>
        private static IApplicationBuilder ApplicationBuilder(IApplicationBuilder app)
        {
            app.UseForwardedHeaders();
            app.UseAuthentication();
            app.Use(UseCustomAuthMiddleware);

            app.UseRouting();
            app.UseAuthorization();
            app.UseEndpoints(routes =>
            {
                routes.MapHub<SharedSignalRHub>(StringDecoder.GetString070());
            });

            if (_webServerSettings!.EnableHTTPS)
            {
                if (_webServerSettings.UseLetsEncrypt)
                {
                    // Answers Let's Encrypt challenge requests when Let's Encrypt renewal is
                    // enabled.
                    app.UseFluffySpoonLetsEncryptChallengeApprovalMiddleware();
                }
                if (_webServerSettings.ForceHTTPS)
                {
                    var options = new RewriteOptions();
                    // Permanent redirect to the secure port. For example, with SecurePort 5001, a
                    // plain HTTP request is redirected to HTTPS on port 5001.
                    options.Rules.Add(new HttpsRedirectRule() { StatusCode = 301, HttpsPort = _webServerSettings.SecurePort });
                    app.UseRewriter(options);
                }
            }

            return app;
        }

        /// <summary>
        /// Builds a new principal from scratch on every request, adding the identities from each
        /// scheme that authenticates, and then replaces context.User. If no scheme succeeds, the
        /// principal has no identities and the RequireAuthenticatedUser policy rejects the request.
        /// </summary>
        public static async Task UseCustomAuthMiddleware(
            HttpContext context, Func<Task> next)
        {
            ClaimsPrincipal principal = new ClaimsPrincipal();

            var result = await context.AuthenticateAsync(StringDecoder.GetString066());
            if (result?.Principal != null)
            {
                principal.AddIdentities(result.Principal.Identities);
            }

            result = await context.AuthenticateAsync(StringDecoder.GetString000());
            if (result?.Principal != null)
            {
                principal.AddIdentities(result.Principal.Identities);
            }

            // The no-authentication scheme is only registered when Authenticate is off, so it is
            // only asked then.
            if (_webServerSettings!.Authenticate == false)
            {
                result = await context.AuthenticateAsync(StringDecoder.GetString001());
                if (result?.Principal != null)
                {
                    principal.AddIdentities(result.Principal.Identities);
                }
            }

            context.User = principal;

            await next();
        }

        /// <summary>
        /// Adds the secure listener on SecurePort. With Let's Encrypt, the selector returns the
        /// renewal service's current certificate on each TLS handshake, so every new connection
        /// uses whatever certificate the renewal service currently holds. Without it, the
        /// certificate file and password from the settings are loaded.
        /// </summary>
        private static void ConfigureKestrelForHTTPS(this KestrelServerOptions options, WebServerSettings settings, bool anyIP)
        {
            Action<ListenOptions> listenOpts = listenOpts =>
            {
                if (settings.UseLetsEncrypt)
                {
                    listenOpts.UseHttps(httpsOpt =>
                    {
                        httpsOpt.ServerCertificateSelector = (_, __) => FluffySpoon.AspNet.LetsEncrypt.LetsEncryptRenewalService.Certificate;
                    }
                   );
                }
                else
                {
                    listenOpts.UseHttps(settings.CertificatePath, settings.CertificatePassword);
                }
            };

            // anyIP is the license-based choice from CreateWebHostBuilder, so the HTTPS and HTTP
            // listeners bind the same way.
            if (anyIP)
            {
                options.ListenAnyIP(settings.SecurePort, listenOpts);
            }
            else
            {
                options.ListenLocalhost(settings.SecurePort, listenOpts);
            }
        }
    }
}
