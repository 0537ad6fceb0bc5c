/*
 * Works out how many providers were active on each day after the last stats date, up to but not
 * including today, and logs each day's figure as a JSON report. ActiveProviderCountReportThread
 * starts a background thread that opens its own Superplus and Clinplus contexts from the
 * configured connection strings. On that thread it builds the queries and the report over those
 * contexts, runs the report once and disposes the contexts. Inside the report, the doctor codes
 * and the database id are read once before the day loop and shared by every day.
 */
using System;
using System.Threading;
using EF6Model.Clinplus;
using EF6Model.Superplus;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using WelleVia.Configuration;
using WelleVia.DataObjects;
using WelleVia.Providers.Database;
using WelleVia.Providers.DataObjects;

namespace WelleVia.ActiveProviders
{
    /// <summary>
    /// Logs one ActiveProvidersReport for each day after the last stats date up to yesterday.
    /// </summary>
    public class ActiveProviderCountReport
    {
        private readonly IActiveProvidersQuery activeProvidersQuery;
        private readonly IActiveProvidersProvider activeProvidersProvider;
        private readonly IDoctorQuery doctorQuery;
        private readonly IAuthQuery authQuery;
        private readonly ILogger<ActiveProviderCountReport> log;

        public ActiveProviderCountReport(IActiveProvidersQuery activeProvidersQuery, IActiveProvidersProvider activeProvidersProvider,
            IDoctorQuery doctorQuery, IAuthQuery authQuery, ILogger<ActiveProviderCountReport> log)
        {
            this.activeProvidersQuery = activeProvidersQuery;
            this.activeProvidersProvider = activeProvidersProvider;
            this.doctorQuery = doctorQuery;
            this.authQuery = authQuery;
            this.log = log;
        }

        public void Run()
        {
            DateTime lastStatsDate = activeProvidersQuery.GetLastStatsDate();
            // Returns before any doctor or database-id lookup when the provider says this last
            // stats date needs no count.
            if (!activeProvidersProvider.IsActiveProviderCountRequired(lastStatsDate))
            {
                log.LogDebug("Active provider count is up to date, last stats date is {0}", lastStatsDate);
                return;
            }

            var doctorCodes = doctorQuery.GetUniqueDoctorCodesHavingProviderNumbers();
            int databaseId = authQuery.GetDatabaseId();
            // If the last stats date falls on day D and today is D+3, reports are logged for D+1
            // and D+2. Today is never counted, and a last stats date of yesterday or later logs
            // nothing.
            for (DateTime day = lastStatsDate.Date.AddDays(1); day < DateTime.Today; day = day.AddDays(1))
            {
                var report = new ActiveProvidersReport
                {
                    Date = day,
                    DatabaseId = databaseId,
                    TotalActiveProviders = activeProvidersProvider.GetActiveProviderCount(doctorCodes, day)
                };
                log.LogInformation("Active providers report: {0}", JsonConvert.SerializeObject(report));
            }
        }
    }

    /// <summary>
    /// Runs the report once in the background with its own database contexts, so start-up is not
    /// held up and no request context is shared.
    /// </summary>
    public class ActiveProviderCountReportThread
    {
        private readonly IDatabaseConfiguration config;
        private readonly ILogger<ActiveProviderCountReport> log;

        public ActiveProviderCountReportThread(IDatabaseConfiguration config, ILogger<ActiveProviderCountReport> log)
        {
            this.config = config;
            this.log = log;
        }

        public void Start()
        {
            // Start returns at once and the work runs on the new thread; IsBackground lets the
            // process exit without waiting for it.
            new Thread(Run) { IsBackground = true, Name = "ActiveProviderCountReport" }.Start();
        }

        private void Run()
        {
            // An exception from opening the contexts or running the report is caught and logged
            // here, since an unhandled exception on a plain thread would end the process.
            try
            {
                // Both contexts exist only for this one run and are disposed when it ends, whether
                // it succeeds or throws.
                using (var superplus = new SuperplusDB(config.SuperplusConnectionString))
                using (var clinplus = new ClinplusDB(config.ClinplusConnectionString))
                {
                    var query = new ActiveProvidersQuery(superplus, clinplus);
                    // The one ActiveProvidersQuery instance serves both the report and the
                    // provider. AuthQuery gets a NullLogger, so its own log output is dropped.
                    new ActiveProviderCountReport(query, new ActiveProvidersProvider(query), new DoctorQuery(superplus),
                        new AuthQuery(Microsoft.Extensions.Logging.Abstractions.NullLogger<AuthQuery>.Instance, superplus), log).Run();
                }
            }
            catch (Exception e)
            {
                log.LogError(e, "Active provider count report failed");
            }
        }
    }
}
