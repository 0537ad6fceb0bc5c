using System;
using System.IO;
using System.Linq;
using System.Net;
using AspNet.Security.OpenIdConnect.Server;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WelleVia.Tests
{
    [Collection("Api")]
    public class SignInTests
    {
        private readonly ApiFixture api;

        public SignInTests(ApiFixture api)
        {
            this.api = api;
        }

        [Fact]
        public void TokenOfAnActiveUserWithFunction1215OpensProtectedRoutes()
        {
            var response = api.RequestToken(ApiFixture.UserName.ToLower(), ApiFixture.UserPassword);
            var body = JObject.Parse(response.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("Bearer", (string)body["token_type"]);
            Assert.Equal(8 * 3600, (int)body["expires_in"]);

            var clinics = api.Client((string)body["access_token"]).GetAsync("/api/v1/ClinicDetails").Result;
            Assert.Equal(HttpStatusCode.OK, clinics.StatusCode);

            var claims = OpenIdConnectServerDefaults.AccessTokenFormat(api.Server.Host.Services).Unprotect((string)body["access_token"]).Principal.Claims;
            Assert.Equal(new[] { "sub:drsmith", "role:user" }, claims.Select(c => c.Type + ":" + c.Value));
        }

        [Theory]
        [InlineData(ApiFixture.UserName, "wrong", "password", "access_denied")]
        [InlineData("NOFUNC", "pw", "password", "invalid_grant")]
        [InlineData("GONE", "pw", "password", "access_denied")]
        [InlineData(ApiFixture.UserName, ApiFixture.UserPassword, "client_credentials", "unsupported_grant_type")]
        public void RefusedSignInsAnswerTheirOAuthError(string user, string password, string grantType, string error)
        {
            EnsureOtherUsers();
            var response = api.RequestToken(user, password, grantType);
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal(error, (string)JObject.Parse(response.Content.ReadAsStringAsync().Result)["error"]);
        }

        [Fact]
        public void CallsWithoutOrWithAnExpiredOrForgedTokenAreUnauthorised()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, api.Client().GetAsync("/api/v1/ClinicDetails").Result.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, api.Client("forged").GetAsync("/api/v1/ClinicDetails").Result.StatusCode);

            string folder = Path.Combine(api.Folder, "expired");
            Directory.CreateDirectory(folder);
            var config = api.Configuration(folder, "Default", "TokenTimeout=0");
            using (var server = new TestServer(Program.CreateWebHostBuilder(new string[0]).ConfigureServices(s => s.AddSingleton(config))))
            {
                var token = (string)JObject.Parse(server.CreateClient().PostAsync("/api/v1/auth", new System.Net.Http.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
                {
                    ["grant_type"] = "password", ["username"] = ApiFixture.UserName, ["password"] = ApiFixture.UserPassword
                })).Result.Content.ReadAsStringAsync().Result)["access_token"];
                // Expiry is kept to the second, so a token of no lifetime lapses within one.
                System.Threading.Thread.Sleep(1100);
                var client = server.CreateClient();
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                Assert.Equal(HttpStatusCode.Unauthorized, client.GetAsync("/api/v1/ClinicDetails").Result.StatusCode);
            }
        }

        [Fact]
        public void IntramailIsForbiddenToEverySignedInUser()
        {
            Assert.Equal(HttpStatusCode.Forbidden, api.SignedIn().GetAsync("/api/v1/intramail/unread").Result.StatusCode);
        }

        private void EnsureOtherUsers()
        {
            api.Once("other users", () =>
            {
                api.AddStaff(2, "NOFUNC", "pw", "NF", "Y", null);
                api.AddStaff(3, "GONE", "pw", "GN", "N", 1);
            });
        }
    }
}
