/*
 * Handles patient reads, searches, updates and creation over the injected patient query object. A
 * search builds a blank RenmeraPatient from the URL query and uses it as a template; it is refused
 * when no recognised criterion was given or when more than 100 rows match. Update and create both
 * finish by calling the read-by-id action, so every write responds with the record as stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using WelleVia.DataObjects;
using WelleVia.Providers.Database;

namespace WelleVia.Controllers.Renmera
{
    [Authorize]
    [Route("api/v1/[controller]")]
    public class PatientController : ControllerBase
    {
        private readonly ILogger<PatientController> log;
        private readonly IPatientQuery patientQuery;

        public PatientController(ILogger<PatientController> log, IPatientQuery patientQuery)
        {
            this.log = log;
            this.patientQuery = patientQuery;
        }

        // GET api/v1/Patient/2165
        [HttpGet("{id:int}")]
        [Produces("application/json")]
        public ActionResult<RenmeraPatient> Get(int id)
        {
            log.LogDebug("Request for Patient with id: {0}", id);
            // A null result means no patient with that id, which becomes a 404.
            RenmeraPatient patient = patientQuery.GetPatientFromID(id);
            if (patient != null)
            {
                log.LogDebug("Patient found, returning to client");
                return Ok(patient);
            }
            else
            {
                log.LogWarning("Patient with id: {0} not found", id);
                return NotFound("Patient ID not found");
            }
        }

        [HttpGet]
        public ActionResult<List<RenmeraPatient>> Get()
        {
            log.LogDebug("Request for Patient based on search criteria in URL");
            RenmeraPatient patient = new RenmeraPatient();
            // Each query value is flattened to one string (repeated keys join with commas).
            // GetSearchParameters fills the blank patient and returns how many properties it set,
            // so ?phone=123 counts 3.
            int ValidSearchParameters = patient.GetSearchParameters(Request.Query.ToDictionary(x => x.Key, v => v.Value.ToString()));

            // Zero means no key was recognised or every recognised value was blank, as in ?foo=bar
            // or ?family=. Refusing here keeps the whole patient table from being returned.
            if (ValidSearchParameters == 0)
            {
                log.LogWarning("No valid search parameters, will not return entire dataset.  Empty parameters are ignored");
                return StatusCode(403, "No valid search parameters, will not return entire dataset.  Empty parameters are ignored");
            }

            var dataResult = patientQuery.SearchPatients(patient);

            // Exactly 100 matches is still returned; from 101 on, the caller gets 403 and must
            // narrow the search.
            if (dataResult.Count() > 100)
            {
                log.LogWarning("More than 100 matches found, supply more specific search parameters");
                return StatusCode(403, "More than 100 matches found, supply more specific search parameters");
            }

            return Ok(dataResult.ToList());
        }

        [HttpPut("{id:int}")]
        public ActionResult<RenmeraPatient> Put(int id, [FromBody] RenmeraPatient InputPat)
        {
            log.LogDebug("Update Patient with id: {0}", id);

            // The id must exist before the update runs; an unknown id returns 405 and no update is
            // attempted.
            if (!patientQuery.IsValidPatientID(id))
            {
                log.LogWarning("Patient id: {0} does not exist", id);
                return StatusCode(405, "Patient ID not found in database");
            }

            // The route id picks the row to update.
            patientQuery.UpdatePatientWithID(id, InputPat);

            log.LogDebug("Update was successful, reading back data to return to client");
            // Reading back through Get returns the stored values; if the read finds nothing, the
            // response is that 404.
            return Get(id);
        }


        [HttpPost]
        public ActionResult<RenmeraPatient> Post([FromBody] RenmeraPatient InputPat)
        {
            log.LogDebug("Create new patient");
            // InsertPatient's return value is the new patient's id, which is used to read the
            // created record back.
            var id = patientQuery.InsertPatient(InputPat);
            log.LogDebug("Creation of patient {0} was successful, reading back data to return to client", id);
            return Get(id);
        }
    }


}
