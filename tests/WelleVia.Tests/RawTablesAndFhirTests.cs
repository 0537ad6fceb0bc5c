/*
 * Integration tests of the raw table endpoints, the schema pages, the FHIR patient mapping and
 * request logging, all against the shared ApiFixture. xUnit builds the class once per test, so the
 * constructor guards its inserts of patients 300 and 301 with api.Once. Some tests go through
 * HTTP. Others build services or controllers from a scope of the test host to reach what HTTP
 * cannot show, such as a controller's status object or an out parameter. The logging test starts
 * its own TestServer with a trace-level configuration and a list logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Hl7.Fhir.Model;
using Hl7.Fhir.Serialization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using WelleVia.Controllers.FHIR;
using WelleVia.DataObjects;
using WelleVia.FHIR;
using WelleVia.Providers;
using Xunit;

namespace WelleVia.Tests
{
    [Collection("Api")]
    public class RawTablesAndFhirTests
    {
        private readonly ApiFixture api;

        public RawTablesAndFhirTests(ApiFixture api)
        {
            this.api = api;
            // The key names the insert, so later tests of this class do not insert the same ids
            // again.
            api.Once("raw tables", () =>
            {
                api.Exec("superplus", "INSERT INTO PATIENTS (PATIENT_ID, FAMILY_NAME, GIVEN_NAME, GENDER) VALUES (300, 'Raw', 'Rita', 'F')");
                api.Exec("superplus", "INSERT INTO PATIENTS (PATIENT_ID, FAMILY_NAME, GIVEN_NAME, GENDER) VALUES (301, 'Raw', 'Rob', 'M')");
            });
        }

        [Fact]
        public void RowIsReadByItsKeyAndRowsBySearchTerms()
        {
            // A lowercase table name finds PATIENTS, and the last part of the path is the key; the
            // answer is an array of rows with column names as stored.
            var row = api.Get("/api/v1/direct/superplus/patients/300").Single();
            Assert.Equal("Rita", (string)row["GIVEN_NAME"]);

            // An And of two terms: the lowercase column family_name with the value 'raw' still
            // matches 'Raw', and PATIENT_ID greater than 300 leaves only 301.
            string and = "{\"PredicateType\":\"And\",\"Terms\":[{\"PredicateType\":\"Parameter\",\"Parameter\":\"family_name\",\"Value\":\"raw\",\"Operator\":\"Equal\"},"
                       + "{\"PredicateType\":\"Parameter\",\"Parameter\":\"PATIENT_ID\",\"Value\":\"300\",\"Operator\":\"GreaterThan\"}]}";
            // This query is sent URL-escaped and the next one Base64-encoded, and both forms are
            // accepted.
            var rows = (JArray)api.Get("/api/v1/direct/superplus/PATIENTS?query=" + Uri.EscapeDataString(and));
            Assert.Equal(301, (int)rows.Single()["PATIENT_ID"]);

            // An Or: 'ri' matches 'Rita' by prefix. 'Rob' holds 'ob' but not 'o_', and Rob is not
            // expected back, so the underscore is taken as a character, not a wildcard.
            string or = "{\"PredicateType\":\"Or\",\"Terms\":[{\"PredicateType\":\"Parameter\",\"Parameter\":\"GIVEN_NAME\",\"Value\":\"ri\",\"Operator\":\"StartsWith\"},"
                      + "{\"PredicateType\":\"Parameter\",\"Parameter\":\"GIVEN_NAME\",\"Value\":\"o_\",\"Operator\":\"Contains\"}]}";
            Assert.Equal(300, (int)api.Get("/api/v1/direct/superplus/PATIENTS?query=" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(or))).Single()["PATIENT_ID"]);

            string unknown = "{\"PredicateType\":\"Parameter\",\"Parameter\":\"NO_SUCH\",\"Value\":\"1\",\"Operator\":\"Equal\"}";
            // An unknown column gives no filter, and building the lambda from it fails.
            var error = Assert.Throws<AggregateException>(() => api.SignedIn().GetAsync("/api/v1/direct/superplus/PATIENTS?query=" + Uri.EscapeDataString(unknown)).Result);
            Assert.Equal("body", Assert.IsType<ArgumentNullException>(error.InnerException).ParamName);
            // The sample search returns a predicate tree whose first term names 'TestAND1'.
            Assert.Equal("TestAND1", (string)api.Get("/api/v1/samplesearch")["Terms"][0]["Parameter"]);
        }

        [Fact]
        public void SchemaPagesAreHtml()
        {
            // Each database's table list comes back as an HTML page with one cell per table name.
            var tables = api.SignedIn().GetAsync("/api/v1/direct/schema/superplus").Result;
            Assert.Equal("text/html", tables.Content.Headers.ContentType.MediaType);
            string html = tables.Content.ReadAsStringAsync().Result;
            Assert.StartsWith("<html>", html);
            Assert.Contains("<td>PATIENTS</td>", html);
            Assert.Contains("<td>CRS_REF_RESULT</td>", api.SignedIn().GetStringAsync("/api/v1/direct/schema/clinplus").Result);

            // The table name in the path matches regardless of case. Column rows begin with name
            // and type cells, and a nullable column shows its type as 'Nullable Int32'.
            string table = api.SignedIn().GetStringAsync("/api/v1/direct/schema/clinplus/crs_ref_result").Result;
            Assert.Contains("<td>RESULT_ID</td><td>Int32</td><td></td><td>True</td>", table);
            Assert.Contains("<td>PATIENT_ID</td><td>Nullable Int32</td>", table);

            // An unknown table answers 404 with a plain message naming it.
            var missing = api.SignedIn().GetAsync("/api/v1/direct/schema/superplus/NOTHING").Result;
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Equal("Table name NOTHING does not exist in database", missing.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void FhirPatientIsWrittenAndReadBack()
        {
            using (var scope = api.Server.Host.Services.CreateScope())
            {
                // The family name has a trailing space and the birth date has a time of day; the
                // Medicare number converts without issue.
                var patient = new RenmeraPatient
                {
                    Id = 7, Ihi = "8003608166690503", IhiNumberStatus = 1, IhiRecordStatus = 3, MedicareNumber = "21234567011",
                    MedicareNumberExpiry = new DateTime(2031, 5, 31), FamilyName = "Jones ", GivenName = "Mary", PopularName = "Molly",
                    Gender = "F", BirthDate = new DateTime(1980, 3, 5, 14, 30, 0), HomeAddressLine1 = "1 Main St", HomePostcode = "3000", StatusCode = "CUR"
                };
                // Goes from Renmera to FHIR to JSON and back to Renmera; the JSON step checks what
                // the resource looks like on the wire.
                string json = new FhirJsonSerializer().SerializeToString(scope.ServiceProvider.GetRequiredService<IFhirPatient>().RenmeraToFhir(patient));
                var fhir = JObject.Parse(json);
                // The birth date is written as a date only, dropping 14:30. The popular name
                // becomes a second, 'usual' name after the 'official' one.
                Assert.Equal("1980-03-05", (string)fhir["birthDate"]);
                Assert.Equal(new[] { "official", "usual" }, fhir["name"].Select(n => (string)n["use"]));
                Assert.Equal("Molly", (string)fhir["name"][1]["given"][0]);

                var converted = scope.ServiceProvider.GetRequiredService<IRenmeraPatientConverter>()
                    .ConvertFromFhir(new FhirJsonParser().Parse<Patient>(json), out var outcome);
                // A null outcome means the conversion raised no issue, and the trailing space of
                // the family name is trimmed on the way back.
                Assert.Null(outcome);
                Assert.Equal(7, converted.Id);
                Assert.Equal("Jones", converted.FamilyName);
                Assert.Equal(3, converted.IhiRecordStatus);
                Assert.Equal(new DateTime(2031, 5, 31), converted.MedicareNumberExpiry);
                Assert.Equal("CUR", converted.StatusCode);

                // One changed digit in the Medicare number makes the conversion return no patient
                // and an outcome with one issue.
                patient.MedicareNumber = "21234567811";
                var invalid = scope.ServiceProvider.GetRequiredService<IRenmeraPatientConverter>().ConvertFromFhir(
                    new FhirJsonParser().Parse<Patient>(new FhirJsonSerializer().SerializeToString(scope.ServiceProvider.GetRequiredService<IFhirPatient>().RenmeraToFhir(patient))), out outcome);
                Assert.Null(invalid);
                Assert.Contains("Invalid Medicare Number", outcome.Issue.Single().Diagnostics);
            }
        }

        [Fact]
        public void FhirPatientSearchesThatAreRefusedAnswer403WithTheirOutcome()
        {
            // 101 rows of 'Fhirmany', ids 6000 to 6100, go past the 100-match limit; Once keeps
            // them from being inserted twice.
            api.Once("fhir many", () =>
            {
                for (int i = 0; i < 101; i++)
                {
                    api.Exec("superplus", "INSERT INTO PATIENTS (PATIENT_ID, FAMILY_NAME, GIVEN_NAME, GENDER) VALUES (@p0, 'Fhirmany', 'Same', 'F')", 6000 + i);
                }
            });
            // No parameters, too many matches and an unreadable birth date are each refused with
            // 403; the third outcome is expected to contain a 'fatal' entry.
            Assert.Contains("No valid search parameters", RefusedSearch(""));
            Assert.Contains("More than 100 matches found", RefusedSearch("?family=fhirmany"));
            Assert.Contains("\"fatal\"", RefusedSearch("?birthdate=someday"));
        }

        /// <summary>
        /// Calls the FHIR controller directly so the ObjectResult and its string value can be
        /// checked. RequestServices is set to the scope, and the query string is set on the request
        /// before Get.
        /// </summary>
        private string RefusedSearch(string query)
        {
            using (var scope = api.Server.Host.Services.CreateScope())
            {
                var controller = ActivatorUtilities.CreateInstance<FHIRPatientController>(scope.ServiceProvider);
                controller.ControllerContext.HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
                controller.Request.QueryString = new QueryString(query);
                var refused = Assert.IsType<ObjectResult>(controller.Get().Result);
                Assert.Equal(403, refused.StatusCode);
                return (string)refused.Value;
            }
        }

        [Fact]
        public void TraceLevelLogsRequestsWithTheAuthorizationHeaderMasked()
        {
            // Gives the trace server its own folder under the fixture's folder.
            string folder = Path.Combine(api.Folder, "trace");
            Directory.CreateDirectory(folder);
            var config = api.Configuration(folder, "Default", "LogLevel=Trace");
            var logs = new List<string>();
            // A separate TestServer built from the program's own host builder, with the trace
            // configuration added as a singleton and the list logger taking only categories that
            // end in RequestLoggingMiddleware.
            using (var server = new TestServer(Program.CreateWebHostBuilder(new string[0])
                .ConfigureServices(s => s.AddSingleton(config))
                .ConfigureLogging(l => l.AddProvider(new ListLoggerProvider(logs, "RequestLoggingMiddleware")))))
            {
                var client = server.CreateClient();
                client.DefaultRequestHeaders.Add("Authorization", "Bearer secret-token");
                client.GetAsync("/api/values").Wait();
            }
            // The logs are read only after the server has been disposed at the end of the using
            // block.
            string request = logs.First(l => l.Contains("Request:"));
            // The Authorization value is logged as '***' and the token appears in no line; the
            // response body is logged as well.
            Assert.Contains("Authorization:***", request);
            Assert.DoesNotContain("secret-token", string.Join("\n", logs));
            Assert.Contains(logs, l => l.Contains("Response:") && l.Contains("CLINIC_CODE"));
        }

    }
}
