/*
 * Returns the history of one patient as JSON, taking the integer patient id from the route and a
 * doctor code from the query string. A null result from the provider is the only not-found signal;
 * it is logged as a warning and answered with 404.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using WelleVia.ActionConstraints;
using WelleVia.DataObjects;
using WelleVia.Providers.DataObjects;

namespace WelleVia.Controllers.Renmera
{
    [Authorize]
    [Route("api/v1/[controller]")]
    public class PatientHistoryController : ControllerBase
    {
        private readonly ILogger<PatientHistoryController> log;
        private readonly IPatientHistoryProvider patientHistory;

        public PatientHistoryController(ILogger<PatientHistoryController> log, IPatientHistoryProvider patientHistory)
        {
            this.log = log;
            this.patientHistory = patientHistory;
        }

        /// <summary>
        /// The int constraint means a non-numeric id does not match this action at all.
        /// </summary>
        [HttpGet("{id:int}")]
        [Produces("application/json")]
        public ActionResult<PatientHistory> Get(int id, [RequiredFromQuery] string doctor)
        {
            // The doctor code is upper-cased before the lookup, so the provider sees upper case
            // whatever the client sent.
            var history = patientHistory.GetHistoryForPatient(id, doctor.ToUpper());

            if (history != null)
            {
                log.LogDebug("Patient found, returning to client");
                return Ok(history);
            }
            else
            {
                log.LogWarning("Patient with id: {0} not found", id);
                return NotFound(string.Format("Patient with ID: {0} not found", id));
            }
        }
    }
}
