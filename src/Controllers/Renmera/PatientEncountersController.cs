using System;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using WelleVia.ActionConstraints;
using WelleVia.DataObjects;
using WelleVia.Providers.DataObjects;

namespace WelleVia.Controllers.Renmera
{
    /// <summary>
    /// Patient encounters; every action needs an authenticated user.
    /// </summary>
    [Authorize]
    [Route("api/v1/[controller]")]
    public class PatientEncountersController : ControllerBase
    {
        private readonly IPatientEncounterProvider patientEncounter;

        public PatientEncountersController(IPatientEncounterProvider patientEncounter)
        {
            this.patientEncounter = patientEncounter;
        }

        // We want to always keep patientid in the URL as this ID is not supposed to change,
        // while practice ID could change a lot, so keep it as a mandatory URL parameter
        [HttpGet("{id:int}")]
        public ActionResult<PatientEncounter> Get(int id,
            [RequiredFromQuery]string doctor,
            int? from = null)
        {
            // The doctor code is upper-cased before lookup, so "abc" and "ABC" return the same
            // encounters.
            return Ok(patientEncounter.GetPatientEncounters(id, doctor.ToUpper(), from));
        }



    }
}
