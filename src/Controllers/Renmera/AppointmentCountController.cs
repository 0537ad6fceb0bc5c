/*
 * Serves two authorized GET endpoints that return appointment counts wrapped in a CountValue
 * object. One counts by a patient id taken from the query string, the other by a string route id
 * within a date range. Both hand the counting to the injected appointment provider and only log
 * the request themselves.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using WelleVia.ActionConstraints;
using WelleVia.Providers.DataObjects;

namespace WelleVia.Controllers.Renmera
{
    [Authorize]
    [Route("api/v1/[controller]")]
    public class AppointmentCountController : ControllerBase
    {
        private readonly ILogger<AppointmentCountController> log;
        private readonly IAppointmentProvider appointmentProvider;

        public AppointmentCountController(ILogger<AppointmentCountController> log, IAppointmentProvider appointmentProvider)
        {
            this.log = log;
            this.appointmentProvider = appointmentProvider;
        }

        // GET api/v1/AppointmentCount?patientid=2158
        // GET :443/api/v1/AppointmentCount?patientid=2158 
        [HttpGet]
        public ActionResult<CountValue> Get([RequiredFromQuery]int patientid)
        {
            log.LogDebug("Request for count of future appointments for patient {0}", patientid);
            // The provider's int is wrapped in CountValue so the JSON body is an object with a
            // Count property, not a bare number.
            return Ok(new CountValue(appointmentProvider.GetCountOfAppointmentsForPatient(patientid)));
        }


        /// <summary>
        /// The id and both dates are passed through unchanged; a missing end stays null, and the
        /// provider decides how an open-ended range is counted.
        /// </summary>
        [HttpGet("{id}")]
        public ActionResult<CountValue> Get(string id, [RequiredFromQuery]DateTime start, DateTime? end = null)
        {
            log.LogDebug("Request for count of appointments for {0}, between {1} and {2}",
                id, start, end);
            return Ok(new CountValue(appointmentProvider.GetCountOfAppointments(id, start, end)));
        }
    }



}
