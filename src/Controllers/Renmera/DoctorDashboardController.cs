/*
 * Returns one doctor's dashboard from the injected provider for an optional code in the route. A
 * null result from the provider becomes a 404.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using WelleVia.DataObjects;
using WelleVia.Providers.DataObjects;

namespace WelleVia.Controllers.Renmera
{
    [Authorize]
    [Route("api/v1/[controller]")]
    public class DoctorDashboardController : ControllerBase
    {
        private readonly ILogger<DoctorDashboardController> log;
        private readonly IDoctorDashboardProvider doctorDashboard;

        public DoctorDashboardController(ILogger<DoctorDashboardController> log, IDoctorDashboardProvider doctorDashboard)
        {
            this.log = log;
            this.doctorDashboard = doctorDashboard;
        }

        // GET api/v1/DoctorDashboard/CCH
        [HttpGet("{id?}")]
        [Produces("application/json")]
        public ActionResult<DoctorDashboard> Get(string id = null)
        {
            log.LogDebug("Getting dashboard for doctor: {0}", id);
            // The id may be null when the route segment is omitted, and it is passed to the
            // provider as-is.
            DoctorDashboard dashboard = doctorDashboard.GetDashboardForDoctor(id);
            if (dashboard == null)
            {
                log.LogDebug("Doctor with code {0} not found", id);
                // string.Format renders a null id as an empty string, so a request with no code
                // yields "Doctor with code  not found".
                return NotFound(string.Format("Doctor with code {0} not found", id));
            }
            else
            {
                return Ok(dashboard);
            }
        }
    }
}
