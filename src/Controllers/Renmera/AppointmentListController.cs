/*
 * Serves appointment lookups through the injected appointment provider. The query-string endpoint
 * returns a patient's next appointment or 404. The route endpoint returns a detail list for a
 * string id from a required start date, with an optional end and an optional starting record.
 * Neither endpoint does any filtering itself; it logs, calls the provider and wraps the result.
 */
using System;
using System.Linq;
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
    public class AppointmentListController : ControllerBase
    {
        private readonly ILogger<AppointmentListController> log;
        private readonly IAppointmentProvider appointmentProvider;

        public AppointmentListController(IAppointmentProvider appointmentProvider, ILogger<AppointmentListController> logger)
        {
            this.appointmentProvider = appointmentProvider;
            log = logger;
        }

        // GET api/v1/AppointmentList?nextappointmentfor=2158
        // GET :443/api/v1/AppointmentList?nextappointmentfor=2158 
        [HttpGet]
        [Produces("application/json")]
        public ActionResult<AppointmentDetailList> Get([RequiredFromQuery]int nextappointmentfor)
        {
            log.LogDebug("Request for next appointment for patient {0}", nextappointmentfor);
            Appointment appointment = appointmentProvider.GetNextAppointmentForPatient(nextappointmentfor);

            // A null from the provider covers both an unknown patient and a patient with no
            // upcoming appointment, so both give the same 404 message.
            if (appointment != null)
            {
                // The single Appointment object is what goes into the 200 response.
                return Ok(appointment);
            }
            else
            {
                return NotFound("Patient does not exist or no upcoming appointments");
            }

        }

        /// <summary>
        /// Here from is the record to start at, as the debug log below describes, and it is
        /// optional like end.
        /// </summary>
        [HttpGet("{id}")]
        public ActionResult<AppointmentDetailList> Get(string id,
            [RequiredFromQuery]DateTime start,
            DateTime? end = null,
            int? from = null)
        {
            log.LogDebug("Request for list of appointments for {0}, between {1} and {2}, from record {3}",
                id, start, end, from);
            // The provider takes its arguments as id, start, from, end, which is not the order of
            // this action's parameters, so match them by name when changing either side.
            AppointmentDetailList appointments = appointmentProvider.GetAppointmentDetailList(id, start, from, end);
            return Ok(appointments);
        }
    }


}
