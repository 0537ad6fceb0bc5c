/*
 * Sets up one instance, shared by every test class in the Api collection, that holds a temporary
 * folder with two new Firebird databases, an ini file pointing at them, and an in-memory
 * TestServer built from Program's host builder. The databases are built from the SQL schema files
 * copied to the test output, and then the constructor seeds the rows the tests rely on. Exec,
 * AddStaff and Once let test classes add rows through the same connection strings. RequestToken,
 * SignedIn and Get reach the server through its auth endpoint. Dispose stops the server first,
 * then drops both databases and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Renmera.Encryption;
using WelleVia.Configuration;
using Xunit;

namespace WelleVia.Tests
{
    /// <summary>
    /// Fresh Superplus and Clinplus databases on the local Firebird server, created from the
    /// schema that ships with src, and the web host built as Program builds it. The server's
    /// credentials come from FIREBIRD_USER/FIREBIRD_PASSWORD or Debian's SYSDBA.password.
    /// </summary>
    public class ApiFixture : IDisposable
    {
        /// <summary>
        /// These are the sign-in credentials of the staff row seeded in the constructor, and the
        /// gateway tests expect the lower-cased user name in the gateway's log lines.
        /// </summary>
        public const string UserName = "DRSMITH";
        public const string UserPassword = "s3cret!";

        public string Folder { get; }
        public AppConfiguration Config { get; }
        public TestServer Server { get; }

        public ApiFixture()
        {
            // The GUID in "N" form is 32 hex digits with no dashes, so each fixture gets its own
            // folder and runs do not share database files.
            Folder = Path.Combine(Path.GetTempPath(), "wellevia-tests-" + Guid.NewGuid().ToString("N"));
            // The blobs subfolder is the path written as BlobsPath into every ini that
            // Configuration produces.
            Directory.CreateDirectory(Path.Combine(Folder, "blobs"));
            // The Firebird server may run as its own user, and it creates the database files.
            Process.Start(new ProcessStartInfo("chmod", $"777 \"{Folder}\"") { UseShellExecute = false }).WaitForExit();
            // Both databases must exist before the first Exec below, and before the server is
            // built from a configuration that names them.
            CreateDatabase("superplus");
            CreateDatabase("clinplus");
            Config = Configuration(Folder, "Default", "");
            // The fixture's configuration is registered in Program's own builder, so the in-memory
            // server reads the same ini and databases as the tests.
            Server = new TestServer(Program.CreateWebHostBuilder(new string[0]).ConfigureServices(s => s.AddSingleton(Config)));

            Exec("superplus", "INSERT INTO CLINICS (CLINIC_CODE, CLINIC_NAME, SUBURB_TOWN, OPENING_TIME, ISACTIVE) VALUES ('CL1', 'Main Clinic', 'Melbourne', '1899-12-30 08:30:00', 'Y')");
            // The database id 42 is what the report and gateway tests expect to see. The stats
            // date is set to yesterday, and ConfigurationTests moves it back and restores it.
            Exec("superplus", "INSERT INTO LIC_DATABASE (DATABASEID, STATS_DATE) VALUES (42, @p0)", DateTime.Today.AddDays(-1));
            Exec("superplus", "INSERT INTO PRACTICE (PRACTICE_ID, PRACTICE_NAME, GATEWAY_API_KEY) VALUES (1, 'Welle Practice', 'gateway-key')");
            Exec("superplus", "INSERT INTO ROLES (ROLE_ID, ROLE_NAME) VALUES (1, 'Doctors')");
            Exec("superplus", "INSERT INTO FUNCTIONS (FUNCTION_ID) VALUES (1215)");
            Exec("superplus", "INSERT INTO ROLE_FUNCTIONS (ROLE_ID, FUNCTION_ID) VALUES (1, 1215)");
            // Staff id 1 is tied to doctor code DS and role 1, and GatewayHost gives this same
            // staff id an API key.
            AddStaff(1, UserName, UserPassword, "DS", "Y", 1);
            Exec("superplus", "INSERT INTO TREATING_DOCTORS (DOCTOR_CODE, NAME, GIVEN_NAME, FAMILY_NAME, IS_ACTIVE) VALUES ('DS', 'Dr Sam Smith', 'Sam', 'Smith', 'Y')");
        }

        /// <summary>
        /// If FIREBIRD_USER is not set, the user is SYSDBA.
        /// </summary>
        public static string DbUser => Environment.GetEnvironmentVariable("FIREBIRD_USER") ?? "SYSDBA";

        /// <summary>
        /// When FIREBIRD_PASSWORD is not set, the regex takes the value after ISC_PASSWORD=,
        /// skipping an optional opening quote and stopping at a quote or whitespace. For example,
        /// ISC_PASSWORD="abc" gives abc. If the file is missing, ReadAllText throws.
        /// </summary>
        public static string DbPassword => Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD")
            ?? Regex.Match(File.ReadAllText("/etc/firebird/3.0/SYSDBA.password"), "ISC_PASSWORD=\"?([^\"\\s]+)").Groups[1].Value;

        /// <summary>
        /// The host prefix makes the client reach the database through the server on this machine,
        /// so the file path has to be one the server process can open.
        /// </summary>
        public string DbPath(string name) => "localhost:" + Path.Combine(Folder, name + ".fdb");

        public string ConnectionString(string name) => $"Database={DbPath(name)};User={DbUser};Password={DbPassword};Dialect=3";

        /// <summary>
        /// A configuration read from an ini written in folder, with extra lines added to the
        /// session's section.
        /// </summary>
        public AppConfiguration Configuration(string folder, string session, string extra, string sessionArgument = null)
        {
            // The extra text goes last in the session's section. The database paths and the blobs
            // path always come from the fixture's own folder, even when the ini is written into
            // another folder, so every configuration made here points at the same two databases.
            File.WriteAllText(Path.Combine(folder, IniFile.CFileName), $@"[{session}]
Port=5099
SuperplusDbPath={DbPath("superplus")}
ClinplusDbPath={DbPath("clinplus")}
DatabaseUser={DbUser}
DatabasePassword={DbPassword}
BlobsPath={Path.Combine(Folder, "blobs")}
ClinicalServicePort=5010
CrsServicePort=5000
HiServicePort=5020
{extra}
");
            // FolderRegistry answers only ConfigPath, so AppConfiguration finds the ini in folder
            // and gets no session from the registry.
            return new AppConfiguration(new FolderRegistry(folder), new IniFile(), sessionArgument);
        }

        /// <summary>
        /// This holds the names of the seeds that have already run. It lives as long as the shared
        /// fixture, so rows seeded for one test class are still there for the classes that run
        /// after it.
        /// </summary>
        private readonly HashSet<string> seeded = new HashSet<string>();

        /// <summary>
        /// Runs seed the first time a test class asks for its rows.
        /// </summary>
        public void Once(string name, Action seed)
        {
            lock (seeded)
            {
                // Add returns false for a name it already holds, so seed runs at most once per
                // name. If seed throws, the name stays recorded and the seed is not tried again.
                if (seeded.Add(name))
                {
                    seed();
                }
            }
        }

        public void AddStaff(int id, string userName, string password, string doctorCode, string active, int? roleId)
        {
            // The password is hashed when the row is inserted, so the stored value differs on each
            // run. The fixed mobile number is the one the OTP test expects to see in international
            // form.
            Exec("superplus", "INSERT INTO STAFF (STAFF_ID, USER_NAME, PASSWORD_HASH, IS_ACTIVE, DOCTOR_CODE, MOBILE_PHONE, CLINICAL_HIST_GROUP_ID) VALUES (@p0, @p1, @p2, @p3, @p4, '0412345678', 5)",
                id, userName, new Password().HashPassword(password), active, doctorCode);
            // A null roleId leaves the staff member with no STAFF_ROLES row.
            if (roleId != null)
            {
                Exec("superplus", "INSERT INTO STAFF_ROLES (STAFF_ID, ROLE_ID) VALUES (@p0, @p1)", id, roleId);
            }
        }

        public void Exec(string database, string sql, params object[] values)
        {
            using (var connection = new FbConnection(ConnectionString(database)))
            using (var command = new FbCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    // A null value is replaced with DBNull.Value, which is how ADO.NET passes SQL
                    // NULL.
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }
                command.ExecuteNonQuery();
            }
        }

        public HttpClient Client(string token = null)
        {
            var client = Server.CreateClient();
            if (token != null)
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
            }
            return client;
        }

        /// <summary>
        /// The raw response is returned so that tests can check failed sign-ins. The call blocks on
        /// Result.
        /// </summary>
        public HttpResponseMessage RequestToken(string user, string password, string grantType = "password")
        {
            return Server.CreateClient().PostAsync("/api/v1/auth", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = grantType, ["username"] = user, ["password"] = password
            })).Result;
        }

        public HttpClient SignedIn()
        {
            // Each call asks the auth endpoint for a new token.
            var body = JObject.Parse(RequestToken(UserName, UserPassword).Content.ReadAsStringAsync().Result);
            return Client((string)body["access_token"]);
        }

        public JToken Get(string url)
        {
            var response = SignedIn().GetAsync(url).Result;
            // On a failure, the assertion message carries the URL, the status and the response
            // body.
            Assert.True(response.IsSuccessStatusCode, url + " answered " + response.StatusCode + ": " + response.Content.ReadAsStringAsync().Result);
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }

        private void CreateDatabase(string name)
        {
            FbConnection.CreateDatabase(ConnectionString(name), 8192, false, true);
            // The schema path is built from the name with its first letter capitalised. For
            // example, "clinplus" gives EF6Model/Clinplus/clinplus.sql.
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EF6Model", char.ToUpper(name[0]) + name.Substring(1), name + ".sql"));
            // Whole-line "--" comments are removed before the split on ';', so a semicolon inside
            // such a comment does not cut a statement in two. Every other ';' ends a statement.
            schema = string.Join("\n", schema.Split('\n').Where(l => !l.TrimStart().StartsWith("--")));
            foreach (var statement in schema.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0))
            {
                Exec(name, statement);
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            // Pooled connections stay attached to the databases, so they are cleared before the
            // drop.
            FbConnection.ClearAllPools();
            foreach (var name in new[] { "superplus", "clinplus" })
            {
                FbConnection.DropDatabase(ConnectionString(name));
            }
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// This registry answers ConfigPath with the given folder and null for every other name.
        /// </summary>
        private class FolderRegistry : RegistryAccess
        {
            private readonly string folder;

            public FolderRegistry(string folder)
            {
                this.folder = folder;
            }

            public override string GetValue(string name) => name == "ConfigPath" ? folder : null;
        }
    }

    /// <summary>
    /// Every class marked [Collection("Api")] receives this one ApiFixture, and xUnit runs those
    /// classes one after another rather than in parallel.
    /// </summary>
    [CollectionDefinition("Api")]
    public class ApiCollection : ICollectionFixture<ApiFixture>
    {
    }
}
