/*
 * Looks up treating doctor details for a code taken from the route and returns them as JSON only
 * when the provider yields exactly one entry.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Linq;
using WelleVia.Providers;
using WelleVia.Providers.DataObjects;

namespace WelleVia.Controllers.Renmera
{
    [Authorize]
    [Route("api/v1/[controller]")]
    public class TreatingDoctorController : ControllerBase
    {
        private readonly ILogger<TreatingDoctorController> log;
        private readonly ITreatingDoctorProvider treatingDoctor;

        public TreatingDoctorController(ILogger<TreatingDoctorController> log, ITreatingDoctorProvider treatingDoctor)
        {
            this.log = log;
            this.treatingDoctor = treatingDoctor;
        }

        [HttpGet("{id}")]
        [Produces("application/json")]
        public ActionResult Get(string id)
        {
            var details = treatingDoctor.GetTreatingDoctorDetails(id);

            // Zero entries and more than one entry both end in 404, so a code that matches several
            // records is reported as having no record.
            if (details.Count() == 1)
            {
                log.LogDebug("Doctor details found, returning to client");
                return Ok(details.First());
            }
            else
            {
                log.LogWarning("No doctor details found for user: {0}", id);
                return NotFound("No record for: " + id);
            }
        }

    }
}
