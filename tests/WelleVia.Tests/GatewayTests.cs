/*
 * Runs the API on a real port, beside the Gateway project running as a child dotnet process on a
 * free loopback port, and checks requests relayed through the gateway's /practice/42 URL.
 * GatewayHost writes an ini whose GatewayServers points at that process, starts the web host, and
 * starts the gateway connectors. It then blocks until a relayed request returns OK. The gateway's
 * standard output is collected line by line, so tests can wait for the audit and SMS lines it
 * prints. The tests compare relayed and direct answers, sign in with an access_token header of the
 * form ZED:site:key, step through the OTP flow, restart the gateway, and stop connectors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using WelleVia.Configuration;
using WelleVia.Providers.Database;
using WelleVia.WebSocketsClient;
using Xunit;

namespace WelleVia.Tests
{
    /// <summary>
    /// The API on a real port, connected as Program connects it to the gateway stand-in
    /// (stubs/Gateway), which runs as its own process.
    /// </summary>
    public class GatewayHost : IDisposable
    {
        private readonly IWebHost host;
        /// <summary>
        /// The port is chosen once per host and reused by every gateway restart, so the Gateway URL
        /// and the configured GatewayServers stay valid.
        /// </summary>
        private readonly int gatewayPort = FreePort();
        /// <summary>
        /// Each call to StartGateway replaces this with a new process.
        /// </summary>
        private Process gateway;
        /// <summary>
        /// Process output arrives on other threads, so every read and write of this list takes its
        /// lock.
        /// </summary>
        private readonly List<string> gatewayLog = new List<string>();

        public GatewayHost(ApiFixture api)
        {
            // This gives staff 1 the key "app-key" for the access_token header, with no OTP
            // required at first.
            api.Exec("superplus", "INSERT INTO STAFF_API_ACCESS (STAFF_API_ACCESS_ID, STAFF_ID, API_KEY, OTP_REQUIRED) VALUES (1, 1, 'app-key', 'N')");
            StartGateway();
            string folder = Path.Combine(api.Folder, "gateway");
            Directory.CreateDirectory(folder);
            // A later Port line wins over the fixture's.
            Config = api.Configuration(folder, "Default", $"GatewayServers=http://127.0.0.1:{gatewayPort}/practicehub\nPort={FreePort()}");
            host = Program.CreateWebHostBuilder(new string[0]).ConfigureServices(s => s.AddSingleton(Config)).UseUrls($"http://*:{Config.Port}/").Build();
            host.Start();
            var services = host.Services;
            // The connectors are started here with an AuthQuery over the superplus connection
            // string of this configuration.
            ClientConnector.StartConnectionsToGateways(new AuthQuery(services.GetRequiredService<ILogger<AuthQuery>>(), new EF6Model.Superplus.SuperplusDB(Config.SuperplusConnectionString)),
                new HttpClient(), Config, services.GetRequiredService<ILogger<ClientConnector>>(), services.GetRequiredService<ILogger<SignalRMessageProcessor>>(),
                services.GetRequiredService<ILogger<SignalRClientMethods>>());
            WaitForPractice();
        }

        public AppConfiguration Config { get; }

        /// <summary>
        /// The site 42 is the database id the fixture seeds.
        /// </summary>
        public string Gateway => $"http://127.0.0.1:{gatewayPort}/practice/42";

        public string[] Log
        {
            get
            {
                lock (gatewayLog)
                {
                    // A copy is returned, so callers can search it while new lines keep arriving.
                    return gatewayLog.ToArray();
                }
            }
        }

        public void RestartGateway()
        {
            // The process is killed and waited on, and there is a two-second pause before it
            // restarts on the same port. WaitForPractice then blocks until the connector has
            // reconnected.
            gateway.Kill();
            gateway.WaitForExit();
            Thread.Sleep(2000);
            StartGateway();
            WaitForPractice();
        }

        /// <summary>
        /// Waits until a relayed request is answered by the practice.
        /// </summary>
        private void WaitForPractice()
        {
            var client = new HttpClient();
            // This tries up to 120 times at 500 ms, which is about a minute. An answer other than
            // OK also leads to another try.
            for (int i = 0; i < 120; i++)
            {
                try
                {
                    // Calling Result wraps a refused connection in an AggregateException, which is
                    // caught below.
                    if (client.GetAsync(Gateway + "/api/values").Result.StatusCode == HttpStatusCode.OK)
                    {
                        return;
                    }
                }
                catch (AggregateException)
                {
                    // The gateway is still starting.
                }
                Thread.Sleep(500);
            }
            throw new TimeoutException("The practice did not connect to the gateway");
        }

        private void StartGateway()
        {
            // The gateway must already be built in Debug under the solution root.
            string dll = Path.Combine(Root(), "stubs", "Gateway", "bin", "Debug", "net10.0", "Gateway.dll");
            gateway = new Process
            {
                StartInfo = new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:{gatewayPort}")
                {
                    UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
                }
            };
            // Only standard output is kept. A null Data at the end of the stream is stored as an
            // empty line.
            gateway.OutputDataReceived += (s, e) =>
            {
                lock (gatewayLog)
                {
                    gatewayLog.Add(e.Data ?? "");
                }
            };
            gateway.Start();
            gateway.BeginOutputReadLine();
            // Standard error is redirected and read but its lines are not handled.
            gateway.BeginErrorReadLine();
        }

        private static string Root()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // The loop climbs from the test output folder until it finds the solution file. If
            // none is found, Parent eventually becomes null and the loop throws.
            while (!File.Exists(Path.Combine(folder.FullName, "WelleVia.slnx")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the system pick a free port, which is read back and released
            // before it is used.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // The gateway process is killed first, and then the web host is disposed.
            gateway.Kill();
            host.Dispose();
        }
    }

    /// <summary>
    /// xUnit creates one GatewayHost for this class and gives it the shared ApiFixture from the Api
    /// collection.
    /// </summary>
    [Collection("Api")]
    public class GatewayTests : IClassFixture<GatewayHost>
    {
        private readonly ApiFixture api;
        private readonly GatewayHost gateway;

        public GatewayTests(ApiFixture api, GatewayHost gateway)
        {
            this.api = api;
            this.gateway = gateway;
        }

        [Fact]
        public void RelayedGetAnswersAsADirectCall()
        {
            var client = new HttpClient();
            string direct = client.GetStringAsync($"http://localhost:{gateway.Config.Port}/api/values").Result;
            // The relayed body must equal the direct body exactly.
            Assert.Equal(direct, client.GetStringAsync(gateway.Gateway + "/api/values").Result);

            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = ApiFixture.UserName, ["password"] = ApiFixture.UserPassword });
            // The token comes from the direct endpoint and is reused on the relayed call, so the
            // relay has to pass the Authorization header through.
            var token = (string)JObject.Parse(client.PostAsync($"http://localhost:{gateway.Config.Port}/api/v1/auth", form).Result.Content.ReadAsStringAsync().Result)["access_token"];
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
            Assert.Equal(client.GetStringAsync($"http://localhost:{gateway.Config.Port}/api/v1/ClinicDetails/CL1").Result,
                client.GetStringAsync(gateway.Gateway + "/api/v1/ClinicDetails/CL1").Result);
        }

        [Fact]
        public void RelayedSignInIsAuditedAndAsksForAnOtpWhenRequired()
        {
            // This test changes the shared STAFF_API_ACCESS row, so it holds the fixture's lock
            // for the whole sequence.
            lock (api)
            {
                var signedIn = SignIn("app-key", null);
                Assert.Equal(HttpStatusCode.OK, signedIn.StatusCode);
                Assert.NotNull((string)JObject.Parse(signedIn.Content.ReadAsStringAsync().Result)["access_token"]);
                // The gateway logs an audit line with the site and the lower-cased user name.
                WaitFor("AuditLogAuthSuccess site=42 user=drsmith");

                api.Exec("superplus", "UPDATE STAFF_API_ACCESS SET OTP_REQUIRED = 'Y' WHERE STAFF_API_ACCESS_ID = 1");
                var asked = SignIn("app-key", null);
                // With OTP required and no code given, the answer is 400 with an "OTP"
                // WWW-Authenticate header and "otp" as the body's type.
                Assert.Equal(HttpStatusCode.BadRequest, asked.StatusCode);
                Assert.Equal("OTP", asked.Headers.WwwAuthenticate.ToString());
                Assert.Equal("otp", (string)JObject.Parse(asked.Content.ReadAsStringAsync().Result)["type"]);
                // The code is the six characters after "code=" in the newest SMS line. For
                // example, "code=123456 phone=..." gives 123456.
                string code = WaitFor("SmsOtpCode site=42 user=drsmith").Split(new[] { "code=" }, StringSplitOptions.None)[1].Substring(0, 6);
                // The seeded mobile number is expected in international form, with the leading 0
                // replaced by 61.
                Assert.Contains("phone=61412345678", WaitFor("code=" + code));

                // The wrong code is chosen so that it never equals the real one.
                string wrong = code == "000000" ? "111111" : "000000";
                Assert.Equal(HttpStatusCode.BadRequest, SignIn("app-key", wrong).StatusCode);
                // The test expects a rejected code to trigger a new SMS. The second argument skips
                // SMS lines that still hold the old code.
                string fresh = Regex.Match(WaitFor("SmsOtpCode", code), "code=(\\d{6})").Groups[1].Value;

                Assert.Equal(HttpStatusCode.OK, SignIn("app-key", fresh).StatusCode);
                // After a sign-in with an OTP, a sign-in without a code is expected to succeed
                // again.
                Assert.Equal(HttpStatusCode.OK, SignIn("app-key", null).StatusCode);
            }
        }

        [Fact]
        public void BadAccessTokenAndBadBodyGetErrorBodies()
        {
            // An unknown key gets a 400 answer with "access_token" as its type, and an audit
            // failure line in the gateway's log.
            var badKey = SignIn("wrong-key", null);
            Assert.Equal(HttpStatusCode.BadRequest, badKey.StatusCode);
            Assert.Equal("access_token", (string)JObject.Parse(badKey.Content.ReadAsStringAsync().Result)["type"]);
            WaitFor("AuditLogAuthFailure site=42 user=drsmith");

            // This body has no grant_type, and the answer's type is expected to be
            // "invalid_format".
            var request = new HttpRequestMessage(HttpMethod.Post, gateway.Gateway + "/api/v1/auth")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "drsmith", ["password"] = "x" })
            };
            request.Headers.Add("access_token", "ZED:42:app-key");
            var body = JObject.Parse(new HttpClient().SendAsync(request).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal("invalid_format", (string)body["type"]);
        }

        [Fact]
        public void PracticeReconnectsWhenTheGatewayComesBack()
        {
            gateway.RestartGateway();
            // RestartGateway has already waited for a relayed OK, and this checks the relay once
            // more.
            Assert.Equal(HttpStatusCode.OK, new HttpClient().GetAsync(gateway.Gateway + "/api/values").Result.StatusCode);
        }

        [Fact]
        public void StoppedConnectorStaysStoppedAndStopsRetrying()
        {
            // A second connector is registered as site 77 through the query string and uses the
            // practice's gateway key.
            var connected = Connector(gateway.Config.GatewayServers[0] + "?site=77");
            var running = Task.Run(connected.StartAsync);
            WaitFor("Practice 77 connected");
            connected.RequestStop();
            // After RequestStop, StartAsync must finish within 20 seconds.
            Assert.True(running.Wait(TimeSpan.FromSeconds(20)));
            Thread.Sleep(2000);
            // After a two-second pause, the gateway answers 503 for site 77, which shows the
            // stopped connector did not connect again.
            Assert.Equal(HttpStatusCode.ServiceUnavailable, new HttpClient().GetAsync(gateway.Gateway.Replace("/42", "/77") + "/api/values").Result.StatusCode);

            // This connector's gateway URL is not one that connects, so it keeps retrying, and
            // RequestStop must still end StartAsync.
            var unreachable = Connector("http://127.0.0.1:9/practicehub?site=78");
            running = Task.Run(unreachable.StartAsync);
            Thread.Sleep(1000);
            unreachable.RequestStop();
            Assert.True(running.Wait(TimeSpan.FromSeconds(20)));
        }

        private ClientConnector Connector(string url)
        {
            return new ClientConnector(url, new HttpClient(), "gateway-key", gateway.Config, gateway.Config, NullLogger<ClientConnector>.Instance,
                NullLogger<SignalRMessageProcessor>.Instance, NullLogger<SignalRClientMethods>.Instance);
        }

        private HttpResponseMessage SignIn(string apiKey, string otpCode)
        {
            var form = new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = "drsmith", ["password"] = ApiFixture.UserPassword };
            if (otpCode != null)
            {
                form["otp_code"] = otpCode;
            }
            var request = new HttpRequestMessage(HttpMethod.Post, gateway.Gateway + "/api/v1/auth") { Content = new FormUrlEncodedContent(form) };
            // The header joins a prefix, site 42 and the key with colons, and the tests read the
            // server's "type" field to tell which part failed.
            request.Headers.Add("access_token", "ZED:42:" + apiKey);
            return new HttpClient().SendAsync(request).Result;
        }

        /// <summary>
        /// The newest gateway log line holding text (and not other), once it appears.
        /// </summary>
        private string WaitFor(string text, string other = null)
        {
            // This tries up to 100 times at 100 ms, which is about ten seconds. LastOrDefault
            // returns the newest matching line.
            for (int i = 0; i < 100; i++)
            {
                var line = gateway.Log.LastOrDefault(l => l.Contains(text) && (other == null || !l.Contains(other)));
                if (line != null)
                {
                    return line;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("No gateway log line with " + text);
        }
    }
}
