/*
 * Entry point that starts the service either as a Windows service or in a console, then keeps the
 * process alive by running the web host. Main sets up a start-up log file, loads the app
 * configuration and switches NLog to a session-specific file. It then waits until both databases
 * answer and builds the ASP.NET Core host with the configuration registered. Last, it starts the
 * active-provider count report and the gateway connections and runs the host. The NLog switch has
 * to come after the configuration loads, because the session name and log level are read from it.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Web;
using System;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.ServiceProcess;
using System.Threading;
using NLog.Filters;
using NLog.Conditions;
using System.Net.Http;
using WelleVia.WebSocketsClient;
using WelleVia.Providers.Database;
using Microsoft.Extensions.DependencyInjection;
using EF6Model.Superplus;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Serialization;
using Microsoft.AspNetCore.Http;


namespace WelleVia
{
    public class Program
    {
        /// <summary>
        /// This folder under the common application data directory becomes both the log directory
        /// and the working directory in service mode.
        /// </summary>
        const string CWorkingDirectory = "WelleViaService";
        const string CLogLayout = "${longdate} | ${level:uppercase=true:padding=5} | ${logger} | ${message} | ${exception:format=tostring} | url: ${aspnet-request-url} | action: ${aspnet-mvc-action} | ${aspnet-TraceIdentifier}";
        private static readonly string baseAddress = "http{0}://*:{1}/";

        public static void Main(string[] args)
        {
            // Service mode applies unless a debugger is attached or "/console" is passed; in
            // either of those cases the host runs in the foreground instead.
            bool isService = !(Debugger.IsAttached || args.Contains("/console"));

            // Outside service mode, logs are written next to the entry assembly.
            string logDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            if (isService)
            {
                // Placed here for the minor case where only one line is written out to NLog before config, prevents NLog from trying to write log to system32 folder
                string commonAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                logDirectory = Path.Combine(commonAppDataDir, CWorkingDirectory);
                Directory.CreateDirectory(logDirectory);
                Directory.SetCurrentDirectory(logDirectory);
            }


            //For the minor amount of time before NLog is configured properly, write to local dir.  Following Init will add file targets to dump to session specific
            InitNLog(logDirectory);
            // This logger keeps working after ReInitNLog because that method reconfigures existing
            // loggers, so its later messages go to the session file.
            var log = NLog.LogManager.GetLogger("Program.Main");

            try
            {
                log.Info("Loading configuration from CRS_App_Server.ini");
                // The first "/session=" argument, if any, selects the session, and the session's
                // name and log level drive the NLog reconfiguration on the next step.
                var config = CreateAppConfiguration(args);

                log.Info("Loading configuration complete, logging switching to session specific file.  This should be the last entry!");
                ReInitNLog(config.LogLevel, config.Session, logDirectory, isService);
                log.Info("Logging configured to log to session specific file at {0} level.", config.LogLevel);

                string baseAddress;
                if (config.UseHttps)
                {
                    log.Debug("HTTPS selected");
                    baseAddress = string.Format(Program.baseAddress, "s", config.Port);
                }
                else
                {
                    log.Debug("HTTP selected");
                    baseAddress = string.Format(Program.baseAddress, "", config.Port);
                }

                log.Info("Creating Database connections");
                // Start-up blocks here until both databases respond, or the process exits (see
                // TestDBConnectionsRetry).
                TestDBConnectionsRetry(30, config);
                log.Info("Successfully connected to databases");

                log.Info("Creating Web service with base address: {0}", baseAddress);

                // "/console" is removed before the default builder sees the arguments. The loaded
                // configuration is registered as a singleton so services built by Startup can
                // resolve it, and UseUrls applies the address chosen above.
                var builder = CreateWebHostBuilder(args.Where(arg => arg != "/console").ToArray())
                    .ConfigureServices(s => s.AddSingleton(config))
                    .UseUrls(baseAddress);

                IWebHost host = builder.Build();


                // Setup the Active Provider Count logger
                var apCountReportTask = new ActiveProviders.ActiveProviderCountReportThread(config, host.Services.GetRequiredService<ILogger<ActiveProviders.ActiveProviderCountReport>>());
                // The count report thread gets its logger from the host's container and is started
                // before the host runs.
                apCountReportTask.Start();


                // Setup the gateway connections

                HttpClient httpClient = new HttpClient();

                // Startup database for our initial query
                var authQueryLogger = host.Services.GetRequiredService<ILogger<AuthQuery>>();
                var clientConnectorLogger = host.Services.GetRequiredService<ILogger<ClientConnector>>();
                var messageProcessorLogger = host.Services.GetRequiredService<ILogger<SignalRMessageProcessor>>();
                var clientMethodsLogger = host.Services.GetRequiredService<ILogger<SignalRClientMethods>>();

                // AuthQuery gets its own Superplus context, built from the connection string that
                // was just tested. AuthQuery, the shared HttpClient and the loggers are passed to
                // the gateway connector.
                AuthQuery authQuery = new AuthQuery(authQueryLogger, new SuperplusDB(config.SuperplusConnectionString));

                ClientConnector.StartConnectionsToGateways(authQuery, httpClient, config, clientConnectorLogger, messageProcessorLogger, clientMethodsLogger);


                // Start content
                if (isService)
                {
                    // Both branches block until the host stops. RunAsCustomService hands control
                    // to the Windows service manager, while Run waits for a console shutdown.
                    host.RunAsCustomService();
                }
                else
                {
                    host.Run();
                }
            }
            catch (Exception ex)
            {
                // Any start-up failure is logged as fatal and rethrown, so the process ends with
                // the original exception.
                log.Fatal(ex, "Error during start-up, exiting application");
                throw;
            }
        }

        /// <summary>
        /// Builds the default host with Startup and routes Microsoft.Extensions.Logging through
        /// NLog. The event log provider only receives Error and above, and the global minimum of
        /// Trace leaves all other filtering to the NLog rules.
        /// </summary>
        public static IWebHostBuilder CreateWebHostBuilder(string[] args) =>
                WebHost.CreateDefaultBuilder(args)
                      .ConfigureLogging((hostingContext, logging) => {

                          logging.AddEventLog();
                          logging.AddFilter<Microsoft.Extensions.Logging.EventLog.EventLogLoggerProvider>((category, logLevel) => logLevel >= Microsoft.Extensions.Logging.LogLevel.Error);
                          logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Trace);

                      })
                      .UseStartup<Startup>()
                      .UseNLog();


        /// <summary>
        /// Initialises the NLog config for start-up, writing to a start-up log file
        /// </summary>
        private static void InitNLog(string logDirectory)
        {
            // NLog update config to include our log files
            var config = new NLog.Config.LoggingConfiguration();

            // Replaces any existing NLog configuration with one target named "allfile" that takes
            // every level. ${shortdate} starts a new file each day.
            var fileMainTarget = new FileTarget("allfile")
            {
                FileName = logDirectory + "/WelleVia-startup-${shortdate}.log",
                Layout = CLogLayout

            };

            config.AddTarget(fileMainTarget);
            config.AddRuleForAllLevels(fileMainTarget);
            NLog.LogManager.Configuration = config;
        }

        static void ReInitNLog(NLog.LogLevel logLevel, string session, string logDirectory, bool isService)
        {
            // Starts from the start-up configuration, so the "allfile" target stays defined.
            // Clearing the rules below stops anything more being written to it.
            var config = LogManager.Configuration;

            var fileMainTarget = new FileTarget("sessionfile")
            {
                FileName = logDirectory + "/WelleVia-" + session + "-${shortdate}.log",
                Layout = CLogLayout
            };

            config.AddTarget(fileMainTarget);


            config.LoggingRules.Clear();
            var sessionRule = new LoggingRule("*", fileMainTarget);
            // A message that no filter matches is logged, so the filter below can only remove
            // entries.
            sessionRule.DefaultFilterResult = FilterResult.Log;

            // Levels from the configured one up to Fatal are enabled; for example, Warn enables
            // Warn, Error and Fatal.
            sessionRule.EnableLoggingForLevels(logLevel, NLog.LogLevel.Fatal);
            if (isService)
            {
                //Enable logging for everything EXCEPT for Micrsoft.* logs for anything less than info (ie. miscellaneous info entries).
                sessionRule.Filters.Add(new ConditionBasedFilter { Condition = "level <= LogLevel.Info and starts-with(logger, 'Microsoft')", Action = FilterResult.IgnoreFinal });
            }

            config.LoggingRules.Add(sessionRule);

            LogManager.Configuration = config;
            // Loggers that were already obtained, such as the one in Main, only pick up the new
            // rules after this call.
            LogManager.ReconfigExistingLoggers();
        }

        private static Configuration.AppConfiguration CreateAppConfiguration(string[] args)
        {
            Configuration.RegistryAccess registryAccess = new Configuration.RegistryAccess();
            Configuration.IniFile iniFile = new Configuration.IniFile();

            // Only the first argument starting with "/session=" is used, and it is passed whole,
            // prefix included. Without one, the configuration is built with the constructor that
            // takes no session.
            string[] sessionID = args.Where(arg => arg.StartsWith("/session=")).ToArray();
            if (sessionID.Length >= 1)
            {
                return new Configuration.AppConfiguration(registryAccess, iniFile, sessionID[0]);
            }
            else
            {
                return new Configuration.AppConfiguration(registryAccess, iniFile);
            }
        }

        /// <summary>
        /// After the n-th failure the method waits 2^(n-1) seconds, and it carries on only while
        /// that wait is below maxSecondsBeforeRetry. With 30 it waits 1, 2, 4, 8 and 16 seconds.
        /// The sixth failure computes 32 and ends the process with Environment.Exit(-2), which
        /// skips the catch in Main.
        /// </summary>
        private static void TestDBConnectionsRetry(int maxSecondsBeforeRetry, WelleVia.Configuration.IDatabaseConfiguration config)
        {
            var log = NLog.LogManager.GetLogger("Program.TestDBConnectionsRetry");
            int retryTimes = 0;

            while (!TestDBConnections(config))
            {
                retryTimes++;
                int retrySeconds = (int)Math.Pow(2, (retryTimes - 1));
                if (retrySeconds < maxSecondsBeforeRetry)
                {
                    log.Warn("Waiting for " + retrySeconds + " seconds before retrying database connection (retry #" + retryTimes + ").");
                    System.Threading.Thread.Sleep(retrySeconds * 1000);
                }
                else
                {
                    log.Fatal("Cannot start the service, failed connecting to database.");
                    System.Environment.Exit(-2);
                }

            }
        }

        private static bool TestDBConnections(WelleVia.Configuration.IDatabaseConfiguration config)
        {
            var log = NLog.LogManager.GetLogger("Program.TestDBConnections");

            int numFailures = 0;

            // Both databases are checked even when the first fails, so each unreachable one is
            // logged. Each context is disposed straight after its check.
            using (var superplus = new SuperplusDB(config.SuperplusConnectionString))
            {
                if (!superplus.Database.Exists())
                {
                    numFailures++;
                    log.Error("Unable to connect to Superplus database.");
                }
            }

            using (var clinplus = new EF6Model.Clinplus.ClinplusDB(config.ClinplusConnectionString))
            {
                if (!clinplus.Database.Exists())
                {
                    numFailures++;
                    log.Error("Unable to connect to Clinplus database.");
                }
            }

            return (numFailures == 0);
        }
    }
}
