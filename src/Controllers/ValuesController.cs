/*
 * Holds sample endpoints under api/values. The GET without an id writes test log entries and
 * returns the first CLINIC row from the injected SuperplusDB context. The other actions return a
 * fixed string or do nothing.
 */
using System.IO.Compression;
using System.Linq;
using EF6Model.Superplus;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace WelleVia.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ValuesController : ControllerBase
    {
        private readonly ILogger<ValuesController> logger;
        private readonly SuperplusDB superplus;

        public ValuesController(ILogger<ValuesController> logger, SuperplusDB superplus)
        {
            this.logger = logger;
            this.superplus = superplus;
        }

        // GET api/values
        [HttpGet]
        public ActionResult<CLINIC> Get()
        {
            // One entry at each of the error, debug and information levels shows which levels the
            // current logging setup lets through.
            logger.LogError("test error");
            logger.LogDebug("Log configuration complete");
            logger.LogInformation("test info");
            // Turning lazy loading off on this context stops the returned CLINIC's navigation
            // properties from being loaded when the response is serialized.
            superplus.Configuration.LazyLoadingEnabled = false;
            // First throws InvalidOperationException if the CLINICS table is empty.
            return superplus.CLINICS.First();
        }

        // GET api/values/5
        [HttpGet("{id}")]
        public ActionResult<string> Get(int id)
        {
            // The id is ignored; the same string comes back for every id.
            return "value";
        }

        // POST api/values
        [HttpPost]
        public void Post([FromBody] string value)
        {
        }

        // PUT api/values/5
        [HttpPut("{id}")]
        public void Put(int id, [FromBody] string value)
        {
        }

        // DELETE api/values/5
        [HttpDelete("{id}")]
        public void Delete(int id)
        {
        }
    }
}
