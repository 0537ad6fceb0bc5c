/*
 * Sets up the web host: bearer-token authentication, where the same app issues tokens at
 * /api/v1/auth and validates them on later requests, plus MVC with its JSON settings, the database
 * contexts and every query and provider service. ConfigureServices runs first and registers
 * services; Configure then builds the request pipeline from them. Both methods read the
 * AppConfiguration passed to the constructor, so the host has to create that object before Startup
 * runs.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using AspNet.Security.OpenIdConnect.Server;
using EF6Model.Clinplus;
using EF6Model.Superplus;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using WelleVia.Authentication;
using WelleVia.Configuration;
using WelleVia.FHIR;
using WelleVia.Middleware;
using WelleVia.Providers.Database;
using WelleVia.Providers;
using WelleVia.Providers.DataObjects;
using WelleVia.Providers.RawTables;
using Renmera.Encryption;
using WelleVia.WebSocketsClient;

namespace WelleVia
{
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Logging;

    public class Startup
    {
        private readonly ILogger<Startup> logger;
        private readonly AppConfiguration appConfig;
        /// <summary>
        /// The token endpoint path. SignalRClientMethods compares incoming gateway messages with
        /// the same literal string, so the two values must stay equal.
        /// </summary>
        private const string _authPath = "/api/v1/auth";
        public Startup(IConfiguration configuration, ILogger<Startup> logger, AppConfiguration appConfig)
        {
            Configuration = configuration;
            this.logger = logger;
            this.appConfig = appConfig;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            // One scheme does two jobs. The OpenID Connect server issues access tokens at the
            // token endpoint, and OAuth validation checks those tokens on later requests.
            services.AddAuthentication("Bearer")
                .AddOAuthValidation()
                .AddOpenIdConnectServer(options =>
                {
                    // Plain HTTP is allowed at the token endpoint only when the configuration
                    // turns HTTPS off.
                    options.AllowInsecureHttp = !appConfig.UseHttps;
                    options.TokenEndpointPath = _authPath;
                    // TokenTimeout is read as hours, so a value of 8 gives tokens that expire
                    // after eight hours.
                    options.AccessTokenLifetime = TimeSpan.FromHours(appConfig.TokenTimeout);
                    options.Provider = new AuthorizationServerProvider();
                });

            logger.LogInformation("Starting service configuration for dependency resolver");

            services.AddMvc()
                .SetCompatibilityVersion(CompatibilityVersion.Version_2_1)
                // Writes the HttpResponseMessage of the schema pages as the response itself.
                .AddWebApiConventions()
                .AddJsonOptions(options =>
                {
                    // Properties that are null are left out of JSON responses instead of being
                    // written as null.
                    options.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                })
                .AddJsonOptions(options =>
                {
                    // This is the second delegate for the same options. It keeps property names as
                    // declared in C# instead of the camel-case names MVC uses by default.
                    options.SerializerSettings.ContractResolver = new DefaultContractResolver();
                });

            // Each request scope gets its own database context, built from the connection string
            // in the configuration.
            services.AddScoped(_ => new SuperplusDB(appConfig.SuperplusConnectionString));
            services.AddScoped(_ => new ClinplusDB(appConfig.ClinplusConnectionString));

            logger.LogDebug("Adding configuration references for AppConfiguration interfaces");

            // configuration parameter reference for the configuration interfaces
            services.AddSingleton<IDatabaseConfiguration>(x => x.GetRequiredService<AppConfiguration>());
            // Each factory here resolves the AppConfiguration that is already registered, so all
            // these interfaces share that one instance. GetRequiredService throws on first use if
            // it is not registered.
            services.AddSingleton<IBlobFileConfiguration>(x => x.GetRequiredService<AppConfiguration>());
            services.AddSingleton<ILoggingConfiguration>(x => x.GetRequiredService<AppConfiguration>());
            services.AddSingleton<IHTTPConfig>(x => x.GetRequiredService<AppConfiguration>());
            services.AddSingleton<IGatewayServers>(x => x.GetRequiredService<AppConfiguration>());
            services.AddSingleton<IClientConfiguration>(x => x.GetRequiredService<AppConfiguration>());
            services.AddSingleton<IFileSystem, Filesystem>();


            // Providers
            services.AddSingleton<IHL7Factory, HL7Factory>();
            // A transient registration builds a new instance every time the service is resolved.
            services.AddTransient<IResultDataConvertor, ResultDataConverter>();

            logger.LogDebug("Adding configuration references for Database providers");
            // This is an open generic registration, so any IRawSqlRunner<T> resolves to a
            // RawSqlRunner<T> of the same T.
            services.AddScoped(typeof(IRawSqlRunner<>), typeof(RawSqlRunner<>));
            // The query services are scoped. They live as long as the request scope, like the
            // database contexts registered above.
            services.AddScoped<IAppointmentQuery, AppointmentQuery>();
            services.AddScoped<IAuthQuery, AuthQuery>();
            services.AddScoped<IClinicQuery, ClinicQuery>();
            services.AddScoped<IDoctorQuery, DoctorQuery>();
            services.AddScoped<IEncounterQuery, EncounterQuery>();
            services.AddScoped<IIntramailQuery, IntramailQuery>();
            services.AddScoped<IPatientQuery, PatientQuery>();
            services.AddScoped<IResultDocumentQuery, ResultDocumentQuery>();
            services.AddScoped<IResultQuery, ResultQuery>();
            logger.LogDebug("Registering other providers");
            // These providers are transient. When one depends on a scoped query, it has to be
            // resolved inside a scope, such as a request.
            services.AddTransient<IPassword, Password>();
            services.AddTransient<IUserAuthentication, UserAuthentication>();
            services.AddTransient<IAppointmentProvider, AppointmentProvider>();
            services.AddTransient<IBlobProvider, BlobProvider>();
            services.AddTransient<IClinicDetailsProvider, ClinicDetailsProvider>();
            services.AddTransient<IDoctorDashboardProvider, DoctorDashboardProvider>();
            services.AddTransient<IIntramailProvider, IntramailProvider>();
            services.AddTransient<IPatientEncounterProvider, PatientEncounterProvider>();
            services.AddTransient<IPatientHistoryProvider, PatientHistoryProvider>();
            services.AddTransient<IPatientSearchProvider, PatientSearchProvider>();
            services.AddTransient<IRecallProvider, RecallProvider>();
            services.AddTransient<IResultDetailsProvider, ResultDetailsProvider>();
            services.AddTransient<IResultSummaryProvider, ResultSummaryProvider>();
            services.AddTransient<IScheduleSlotProvider, ScheduleSlotProvider>();
            services.AddTransient<ITreatingDoctorProvider, TreatingDoctorProvider>();
            services.AddTransient<IRenmeraPatientFactory, RenmeraPatientFactory>();
            services.AddTransient<IRenmeraPatientConverter, RenmeraPatientConverter>();
            services.AddTransient<IRawGeneralProvider, RawGeneralProvider>();
            services.AddTransient<IRawSchemaProvider, RawSchemaProvider>();
            services.AddTransient<IPatientIDGenerator, PatientIDGenerator>();
            services.AddTransient<IFhirPatient, FhirPatient>();
            services.AddTransient<IRenmeraClientConfigurationProvider, RenmeraClientConfigurationProvider>();

            logger.LogInformation("Completed service configuration for dependency resolver");

        }

        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {                                                                   
            // Authentication comes before the other middleware so that the request's user is
            // already set when logging and MVC run.
            app.UseAuthentication();

            // Request logging is added only when the configured level is Trace. For any other
            // level, that middleware is not in the pipeline at all.
            if (appConfig.LogLevel == NLog.LogLevel.Trace)
            {
                logger.LogTrace("Trace log level set, enabling logging middleware");
                app.UseMiddleware<RequestLoggingMiddleware>();
            }
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // Outside development, responses carry the HSTS header and no detailed error page
                // is shown.
                app.UseHsts();
            }

            // MVC is added last, so every middleware above runs before a controller.
            app.UseMvc();
        }
    }
}
