using Newtonsoft.Json.Linq;
using Xunit;

namespace WelleVia.Tests
{
    [Collection("Api")]
    public class StartTests
    {
        private readonly ApiFixture api;

        public StartTests(ApiFixture api)
        {
            this.api = api;
        }

        [Fact]
        public void ValuesAnswersTheFirstClinic()
        {
            var clinic = JObject.Parse(api.Client().GetStringAsync("/api/values").Result);
            Assert.Equal("CL1", (string)clinic["CLINIC_CODE"]);
            Assert.Equal("Main Clinic", (string)clinic["CLINIC_NAME"]);
        }
    }
}
