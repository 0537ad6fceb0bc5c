/*
 * Runs a patient search from a required query string, forwarding the optional from value and the
 * fixed value 10 to the provider and returning its result unchanged with 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using WelleVia.ActionConstraints;
using WelleVia.Providers.DataObjects;

namespace WelleVia.Controllers.Renmera
{
    [Authorize]
    [Route("api/v1/[controller]")]
    public class PatientSearchController : ControllerBase
    {
        private readonly IPatientSearchProvider patientSearch;

        public PatientSearchController(IPatientSearchProvider patientSearch)
        {
            this.patientSearch = patientSearch;
        }

        [HttpGet]
        public ActionResult Get([RequiredFromQuery] string query, int? from = null)
        {
            // The 10 is hard-coded, so clients cannot change it through the request.
            return Ok(patientSearch.ProcessSearchString(query, from, 10));
        }
    }
}
