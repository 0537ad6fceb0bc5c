/*
 * Returns active clinics from the injected provider, either all of them or those matching an
 * optional clinic code in the route. A lookup by code that finds nothing becomes a 404 with a
 * warning logged.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using WelleVia.DataObjects;
using WelleVia.Providers.DataObjects;

namespace WelleVia.Controllers.Renmera
{
    [Authorize]
    [Route("api/v1/[controller]")]
    public class ClinicDetailsController : ControllerBase
    {
        private readonly ILogger<ClinicDetailsController> logger;
        private readonly IClinicDetailsProvider clinicDetailsProvider;

        public ClinicDetailsController(ILogger<ClinicDetailsController> logger, IClinicDetailsProvider clinicDetailsProvider)
        {
            this.logger = logger;
            this.clinicDetailsProvider = clinicDetailsProvider;
        }

        // GET api/v1/ClinicDetails
        // GET api/v1/ClinicDetails/CLTEST

        [HttpGet("{id?}")]
        [Produces("application/json")]
        public ActionResult<ClinicDetails> Get(string id = null)
        {
            logger.LogDebug("Getting list of clinics with code: {0}", id);
            List<ClinicDetails> dbResult = clinicDetailsProvider.GetActiveClinics(id);
            // Only a lookup by code can fail. With no id, an empty list still comes back as 200
            // with an empty array. For example, GET api/v1/ClinicDetails/XYZ with no active match
            // gives 404 "Clinic code XYZ not found".
            if (id != null && dbResult.Count == 0)
            {
                logger.LogWarning("Clinic code " + id + " not found");
                return NotFound("Clinic code " + id + " not found");
            }
            else
            {
                return Ok(dbResult);
            }
        }

    }
}
