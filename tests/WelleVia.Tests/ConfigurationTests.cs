/*
 * Checks how AppConfiguration picks a session and reads settings from an ini file located through
 * a registry, and checks the log lines the active-provider report thread writes. Each
 * configuration test writes its own ini into a subfolder of the shared fixture's folder, through
 * Folder, and the Registry class answers ConfigPath and Session from the values a test gives it.
 * The report test seeds activity rows into the shared databases and moves LIC_DATABASE's stats
 * date back. It then starts the report thread and polls until two log lines arrive, restoring the
 * stats date afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;
using WelleVia.ActiveProviders;
using WelleVia.Configuration;
using Xunit;

namespace WelleVia.Tests
{
    [Collection("Api")]
    public class ConfigurationTests
    {
        /// <summary>
        /// The shared fixture supplies the temporary folder, the database paths and Exec for
        /// seeding.
        /// </summary>
        private readonly ApiFixture api;

        public ConfigurationTests(ApiFixture api)
        {
            this.api = api;
        }

        [Fact]
        public void SessionIsChosenByArgumentThenRegistryThenDefault()
        {
            // Each section repeats the database lines because a section without them fails, as the
            // theory below shows.
            string folder = Folder("sessions", "[Default]\nPort=5000\n" + Databases() + "\n[Other]\nPort=6000\nUseHttps=Y\n" + Databases());
            // With no argument and no session from the registry, the Default section is read,
            // which gives port 5000.
            Assert.Equal(5000, new AppConfiguration(new Registry(folder, null), new IniFile()).Port);
            // The session argument has the form "/session=Name".
            var other = new AppConfiguration(new Registry(folder, null), new IniFile(), "/session=Other");
            Assert.Equal("Other", other.Session);
            Assert.Equal(6000, other.Port);
            Assert.True(other.UseHttps);
            // When no argument is given, the registry's Session value picks the section.
            Assert.Equal(6000, new AppConfiguration(new Registry(folder, "Other"), new IniFile()).Port);
            // An argument that names a section missing from the ini throws.
            Assert.Throws<AppConfigurationException>(() => new AppConfiguration(new Registry(folder, null), new IniFile(), "/session=Missing"));
        }

        [Fact]
        public void OptionalSettingsHaveDefaultsAndConnectionStringsNameTheDatabases()
        {
            // GatewayServers is comma-separated with a space after the comma, and the expected
            // list holds the two URLs without that space.
            var config = new AppConfiguration(new Registry(Folder("defaults", "[Default]\nPort=5000\nGatewayServers=http://a/hub, http://b/hub\n" + Databases()), null), new IniFile());
            Assert.False(config.UseHttps);
            Assert.Equal(NLog.LogLevel.Info, config.LogLevel);
            // These are the values used when UseHttps, LogLevel and TokenTimeout are absent.
            Assert.Equal(8, config.TokenTimeout);
            Assert.Equal(new[] { "http://a/hub", "http://b/hub" }, config.GatewayServers);
            // The trailing ';' in the expected text makes the check match the whole value, not
            // just a prefix.
            Assert.Contains("Database=" + api.DbPath("superplus") + ";", config.SuperplusConnectionString);
            Assert.Contains("User=" + ApiFixture.DbUser + ";", config.ClinplusConnectionString);
        }

        /// <summary>
        /// The four cases, in order, are: DatabasePassword missing, Port missing, Port not a
        /// number, and a LogLevel that is not a known level.
        /// </summary>
        [Theory]
        [InlineData("Port=5000\nSuperplusDbPath=x\nClinplusDbPath=y\nDatabaseUser=u\n")]
        [InlineData("SuperplusDbPath=x\nClinplusDbPath=y\nDatabaseUser=u\nDatabasePassword=p\n")]
        [InlineData("Port=port\nSuperplusDbPath=x\nClinplusDbPath=y\nDatabaseUser=u\nDatabasePassword=p\n")]
        [InlineData("Port=5000\nLogLevel=Loud\nSuperplusDbPath=x\nClinplusDbPath=y\nDatabaseUser=u\nDatabasePassword=p\n")]
        public void MissingOrUnreadableSettingThrows(string settings)
        {
            // The folder name comes from the hash of the settings, so each case writes its ini
            // into its own folder.
            string folder = Folder("bad" + Math.Abs(settings.GetHashCode()), "[Default]\n" + settings);
            Assert.Throws<AppConfigurationException>(() => new AppConfiguration(new Registry(folder, null), new IniFile()));
            // A folder with no ini file gives the same exception.
            Assert.Throws<AppConfigurationException>(() => new AppConfiguration(new Registry(Path.Combine(folder, "none"), null), new IniFile()));
        }

        [Fact]
        public void ReportThreadLogsEachDayAfterTheLastStatsDate()
        {
            // The stats date is set to three days ago, so the report should cover the day before
            // yesterday (first) and yesterday. On first, AP has an appointment and AQ has an
            // appointment and an invoice, which gives 2 providers. On the next day only AP's
            // encounter falls, which gives 1.
            DateTime first = DateTime.Today.AddDays(-2);
            // Each doctor also gets a location with a provider number at clinic CL1.
            api.Exec("superplus", "INSERT INTO TREATING_DOCTORS (DOCTOR_CODE, NAME, IS_ACTIVE) VALUES ('AP', 'Dr A', 'Y')");
            api.Exec("superplus", "INSERT INTO TREATING_DOCTORS (DOCTOR_CODE, NAME, IS_ACTIVE) VALUES ('AQ', 'Dr Q', 'Y')");
            api.Exec("superplus", "INSERT INTO TREATING_DOCTOR_LOCATIONS (DOCTOR_CODE, CLINIC_CODE, PROVIDER_NUMBER) VALUES ('AP', 'CL1', '111111A')");
            api.Exec("superplus", "INSERT INTO TREATING_DOCTOR_LOCATIONS (DOCTOR_CODE, CLINIC_CODE, PROVIDER_NUMBER) VALUES ('AQ', 'CL1', '222222B')");
            api.Exec("superplus", "INSERT INTO UNIFIED_APPOINTMENTS (APPOINTMENT_ID, DOCTOR_CODE, START_POINT, END_POINT, PATIENT_ID, STATUS_CODE) VALUES (900, 'AP', @p0, @p0, 0, 'BK')", first.AddHours(9));
            api.Exec("superplus", "INSERT INTO UNIFIED_APPOINTMENTS (APPOINTMENT_ID, DOCTOR_CODE, START_POINT, END_POINT, PATIENT_ID, STATUS_CODE) VALUES (901, 'AQ', @p0, @p0, 0, 'CA')", first.AddHours(10));
            api.Exec("superplus", "INSERT INTO INVOICES (INVOICE_ID, TREATING_DOCTOR_CODE, INVOICE_DATE) VALUES (900, 'AQ', @p0)", first.AddHours(11));
            // This encounter row goes into the clinplus database, so the count draws on both
            // databases.
            api.Exec("clinplus", "INSERT INTO CRS_ENCOUNTER (ENCOUNTER_ID, PATIENT_ID, DOCTOR_CODE, START_DATETIME) VALUES (900, 0, 'AP', @p0)", first.AddDays(1).AddHours(9));
            // The earlier stats date is what makes the thread report the days that follow it.
            api.Exec("superplus", "UPDATE LIC_DATABASE SET STATS_DATE = @p0", DateTime.Today.AddDays(-3));
            var logs = new List<string>();
            try
            {
                var logger = new LoggerFactory(new[] { new ListLoggerProvider(logs) }).CreateLogger<ActiveProviderCountReport>();
                new ActiveProviderCountReportThread(api.Config, logger).Start();
                // The loop polls up to 300 times at 100 ms, which is about 30 seconds, and stops
                // as soon as two lines have arrived.
                for (int i = 0; i < 300 && logs.Count < 2; i++)
                {
                    Thread.Sleep(100);
                }
            }
            finally
            {
                // Yesterday is restored even if the wait throws, so later tests see the seeded
                // stats date.
                api.Exec("superplus", "UPDATE LIC_DATABASE SET STATS_DATE = @p0", DateTime.Today.AddDays(-1));
            }
            // Each expected line holds the day at midnight, database id 42 from the fixture's
            // seed, and the count. The doubled braces write literal braces inside the interpolated
            // string.
            Assert.Equal(new[]
            {
                $"Active providers report: {{\"Date\":\"{first:yyyy-MM-dd}T00:00:00\",\"DatabaseId\":42,\"TotalActiveProviders\":2}}",
                $"Active providers report: {{\"Date\":\"{first.AddDays(1):yyyy-MM-dd}T00:00:00\",\"DatabaseId\":42,\"TotalActiveProviders\":1}}"
            }, logs);
        }

        /// <summary>
        /// This writes the ini into a named subfolder of the fixture's folder and returns that
        /// subfolder for the registry to report.
        /// </summary>
        private string Folder(string name, string ini)
        {
            string folder = Path.Combine(api.Folder, name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, IniFile.CFileName), ini);
            return folder;
        }

        /// <summary>
        /// The password "pw" is never used to connect, because these configurations are only read
        /// and their connection strings checked.
        /// </summary>
        private string Databases() =>
            $"SuperplusDbPath={api.DbPath("superplus")}\nClinplusDbPath={api.DbPath("clinplus")}\nDatabaseUser={ApiFixture.DbUser}\nDatabasePassword=pw\n";

        private class Registry : RegistryAccess
        {
            private readonly string folder;
            private readonly string session;

            public Registry(string folder, string session)
            {
                this.folder = folder;
                this.session = session;
            }

            /// <summary>
            /// This returns the folder for ConfigPath, the session for Session, and null for every
            /// other name.
            /// </summary>
            public override string GetValue(string name) => name == "ConfigPath" ? folder : name == "Session" ? session : null;
        }
    }
}
