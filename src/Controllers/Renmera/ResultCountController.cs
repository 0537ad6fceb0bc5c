/*
 * Serves result counts from the injected result summary provider. The query-string endpoint counts
 * by patient id and the route endpoint counts by doctor code. CountValue, also defined here, wraps
 * each integer as an object with a Count property, and the appointment count endpoints use it too.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using WelleVia.ActionConstraints;
using WelleVia.Providers;
using WelleVia.Providers.DataObjects;

namespace WelleVia.Controllers.Renmera
{
    [Authorize]
    [Route("api/v1/[controller]")]
    public class ResultCountController : ControllerBase
    {
        private readonly ILogger<ResultCountController> log;
        private readonly IResultSummaryProvider resultSummary;

        public ResultCountController(ILogger<ResultCountController> log, IResultSummaryProvider resultSummary)
        {
            this.log = log;
            this.resultSummary = resultSummary;
        }

        // GET api/v1/ResultCount?patientid=2158
        // GET :443/api/v1/ResultCount?patientid=2158 
        [HttpGet]
        public ActionResult<CountValue> Get([RequiredFromQuery]int patientid)
        {
            log.LogDebug("Request for count of results for patient {0}", patientid);
            return Ok(new CountValue(resultSummary.GetPatientResultCount(patientid)));
        }

        // GET api/v1/ResultCount/XY
        // GET :443/api/v1/ResultCount/XY
        [HttpGet("{id}")]
        public ActionResult<CountValue> Get(string id)
        {
            log.LogDebug("Request for count of results for doctor {0}", id);
            return Ok(new CountValue(resultSummary.GetDoctorResultCount(id)));
        }
    }

    /// <summary>
    /// Its only constructor takes the value, so a count is always given when the object is created.
    /// </summary>
    public class CountValue
    {
        public int Count { get; set; }
        public CountValue(int value)
        {
            this.Count = value;
        }
    }

}
