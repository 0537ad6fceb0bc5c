/*
 * Lists current result summaries for a patient, given as a required patientid query value, or for
 * a doctor, given as the route segment. Both actions forward the optional from value and the fixed
 * value 10. Both map an InvalidOperationException from the provider to 404 as a missing patient or
 * doctor, and other exceptions propagate.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using WelleVia.ActionConstraints;
using WelleVia.Providers;
using WelleVia.Providers.DataObjects;

namespace WelleVia.Controllers.Renmera
{
    [Authorize]
    [Route("api/v1/[controller]")]
    public class ResultsController : ControllerBase
    {
        private readonly ILogger<ResultsController> log;
        private readonly IResultSummaryProvider resultSummary;

        public ResultsController(ILogger<ResultsController> log, IResultSummaryProvider resultSummary)
        {
            this.log = log;
            this.resultSummary = resultSummary;
        }

        /// <summary>
        /// This action has no route segment, so it answers only the bare route, with the patient
        /// taken from the query string.
        /// </summary>
        [HttpGet]
        [Produces("application/json")]
        public ActionResult Get([RequiredFromQuery] int patientid, int? from = null)
        {
            try
            {
                log.LogDebug("Get list of pending results for patient: {0}", patientid);
                return Ok(resultSummary.GetCurrentResultSummariesForPatient(patientid, from, 10));
            }
            catch (InvalidOperationException e)
            {
                log.LogWarning(e, "Patient ID {0} does not exist", patientid);
                return NotFound(string.Format("Patient with ID {0} does not exist.", patientid));
            }
        }

        /// <summary>
        /// The string segment has no int constraint, so a numeric segment such as 123 also lands
        /// here and is treated as a doctor code.
        /// </summary>
        [HttpGet("{id}")]
        [Produces("application/json")]
        public ActionResult Get(string id, int? from = null)
        {
            try
            {
                log.LogDebug("Get list of pending results for doctor: {0}", id);
                return Ok(resultSummary.GetCurrentResultSummariesForDoctor(id, from, 10));
            }
            catch (InvalidOperationException e)
            {
                log.LogWarning(e, "Doctor code {0} does not exist", id);
                return NotFound("Doctor with code " + id + " does not exist.");
            }
        }
    }
}
