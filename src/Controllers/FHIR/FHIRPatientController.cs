using System;
using System.Linq;
using Hl7.Fhir.Model;
using Hl7.Fhir.Serialization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using WelleVia.DataObjects;
using WelleVia.FHIR;
using WelleVia.Providers;
using WelleVia.Providers.DataObjects;
using WelleVia.Providers.Database;

namespace WelleVia.Controllers.FHIR
{
    //This controller is based on FHIR2 R3 Patient.
    //https://www.hl7.org/fhir/patient.html for more details
    //https://www.hl7.org/fhir/http.html is the REST specification

 
    [Authorize(Roles = "NotAvailable")] // This line is added to disable this class's endpoints

    public class FHIRPatientController : ControllerBase
    {
        /// <summary>
        /// The FHIR and Renmera conversions, the patient queries and the logger all come from
        /// dependency injection and are kept for the life of the controller.
        /// </summary>
        private readonly IFhirPatient fhirPatient;
        private readonly IPatientQuery patientQuery;
        private readonly IRenmeraPatientConverter renmeraPatientConverter;
        private readonly ILogger<FHIRPatientController> log;

        /// <summary>
        /// One serialiser and one parser per controller instance, reused by every action below to
        /// write OperationOutcome and Patient JSON.
        /// </summary>
        private readonly FhirJsonSerializer Serialiser = new FhirJsonSerializer();
        private readonly FhirJsonParser Parser = new FhirJsonParser();
     
        public FHIRPatientController(
            IFhirPatient fhirPatient,
            IPatientQuery patientQuery,
            IRenmeraPatientConverter renmeraPatientConverter,
            ILogger<FHIRPatientController> log
            )
        {
            this.fhirPatient = fhirPatient;
            this.patientQuery = patientQuery;
            this.renmeraPatientConverter = renmeraPatientConverter;
            this.log = log;
        }

        [Produces("application/json")]
        public ActionResult<string> Get(int id)
        {

            log.LogDebug("Request for Patient with id: {0}", id);

            // A null result is the only not-found signal here, and it becomes a 404 carrying a
            // serialised OperationOutcome instead of an empty body.
            var renmeraPatient = patientQuery.GetPatientFromID(id);
            if (renmeraPatient != null)
            {
                log.LogDebug("Patient found serialising FHIR data for output");

                // The response is the Patient resource converted from the Renmera record,
                // serialised to a JSON string.
                var fhirData = Serialiser.SerializeToString(fhirPatient.RenmeraToFhir(renmeraPatient));

                return Ok(fhirData);
            }
            else
            {
                log.LogWarning("Patient with id: {0} not found",id);

                return NotFound(Serialiser.SerializeToString(OperationOutcome.ForMessage("Patient ID not found", OperationOutcome.IssueType.NotFound, OperationOutcome.IssueSeverity.Error)));

            }

        }

        /// <summary>
        /// Search takes its criteria from the query string, so no search parameters means no
        /// results, by design.
        /// </summary>
        public ActionResult<string> Get()
        {
            var renmeraPatient = new RenmeraPatient();
            var results = new Bundle();

            log.LogDebug("Request for Patient based on search criteria in URL");
            try
            {
                //track how many search params were found against the patient class
                var SearchParamCount = renmeraPatient.
                            GetSearchParameters(Request.Query.ToDictionary(x => x.Key, v => v.Value.ToString()));

                //abort if no search parameters, as returning the entire data set is excessive
                if (SearchParamCount == 0)
                {
                    log.LogWarning("No valid search parameters, will not return entire dataset.  Empty parameters are ignored");
                    // Refused with 403, the OperationOutcome JSON as the body.
                    return StatusCode(403, Serialiser.SerializeToString(OperationOutcome.ForMessage("No valid search parameters, will not return entire dataset.  Empty parameters are ignored", OperationOutcome.IssueType.Forbidden, OperationOutcome.IssueSeverity.Error)));
                }

                // The result count is checked only after the query runs, so the whole match set is
                // loaded before the 100 limit applies.
                var SearchResults = patientQuery.SearchPatients(renmeraPatient);

                //abort if more then 100 results
                if (SearchResults.Count > 100)
                {
                    // Exactly 100 matches still pass, and 101 or more are refused.
                    log.LogWarning("More than 100 matches found, supply more specific search parameters");
                    return StatusCode(403, Serialiser.SerializeToString(
                        OperationOutcome.
                        ForMessage("More than 100 matches found, supply more specific search parameters", OperationOutcome.IssueType.Forbidden, OperationOutcome.IssueSeverity.Error)));
                }

                //need the URL of the server to generate/create the full URI in the bundle response
                var srvrLoc = new Uri(Request.GetDisplayUrl()).GetLeftPart(UriPartial.Authority);

                // convert the data to fhir format and add to the bundle
                foreach (var patient in SearchResults)
                {
                    log.LogDebug("Adding Patient {0} to resource", patient.Id);
                    results.AddResourceEntry(fhirPatient.RenmeraToFhir(patient), srvrLoc + "/patient/" + patient.Id);
                }
                //and serialise the results
                var jsonResult = Serialiser.SerializeToString(results);

                return Ok(jsonResult);
            }
            catch (Exception x)
            {
                // Any failure while parsing, searching or converting ends up here, and the
                // exception goes back to the caller as a fatal OperationOutcome.
                log.LogError(x,"Failed Search for Patient");
                return StatusCode(403,
                    Serialiser.SerializeToString(
                        OperationOutcome.ForException(x, OperationOutcome.IssueType.Invalid, OperationOutcome.IssueSeverity.Fatal)));
            }
        }

        public ActionResult<string> Put(int id, [FromBody]string JsonText)
        {
            var thePatient = new Patient();
            var zPatient = new RenmeraPatient();

            log.LogDebug("Update Patient with id: {0}", id);
            //check that the body of the request contains text
            if (string.IsNullOrWhiteSpace(JsonText))
            {
                log.LogWarning("No valid Json data received in request body");
                return BadRequest(Serialiser.SerializeToString(OperationOutcome.ForMessage("No Json Data in body", OperationOutcome.IssueType.Invalid, OperationOutcome.IssueSeverity.Error)));
            }
              
            //refuse the operation with 405
            //as the ID doesn't exist in the database yet (we may not accept Id's from clients)
            //difference between POST and PUT is that POST assigns the id, whereas in PUT the client can define
            //the id attribute, however Renmera doesn't permit this
            if (!patientQuery.IsValidPatientID(id))
            {
                // The 405 comes before any parsing, so a body is never read for an id that is not
                // already in the database.
                log.LogWarning("Patient id: {0} does not exist",id);
                return StatusCode(405,Serialiser.SerializeToString(
                    OperationOutcome.ForMessage("Patient ID not found in database, client defined IDs not permitted", OperationOutcome.IssueType.Invalid, OperationOutcome.IssueSeverity.Error)));
            }

            try
            {
                //parse the Json text into a Fhir Patient object
                thePatient = Parser.Parse<Patient>(JsonText);
                //convert the fhir patient data into a RenmeraPatient object
                  
                OperationOutcome oOut = null;

                //validate the names andconvert
                zPatient = renmeraPatientConverter.ConvertFromFhir(thePatient, out oOut);

                //if the conversion failed return the OperationOutcome data
                if (zPatient == null)
                {
                    // When ConvertFromFhir returns null, oOut holds the reasons and is sent back
                    // unchanged.
                    return BadRequest(Serialiser.SerializeToString(oOut));
                }

                // The id always comes from the route, never from the id inside the posted
                // resource.
                patientQuery.UpdatePatientWithID(id, zPatient);


            }
            catch (Exception x)
            {
                log.LogError(x,"Failed update of patient");
                return BadRequest(Serialiser.SerializeToString(OperationOutcome.ForException(x, OperationOutcome.IssueType.Invalid, OperationOutcome.IssueSeverity.Fatal)));
            }

            //all being well return the data so that the index vendor can update var ZIDs if necessary
            log.LogDebug("Update was successful, reading back data to return to client");
           
            // Reading the patient back means the reply shows what was actually stored, and it
            // comes through the same path as a plain Get.
            return Get(id);

        }

        public ActionResult<string> Post([FromBody]string JsonText)
        {
          
            var thePatient = new Patient();
            var zPatient = new RenmeraPatient();

            log.LogDebug("Create new patient");
            //check that the body of the request contains text
            if (string.IsNullOrWhiteSpace(JsonText))
            {
                log.LogWarning("No valid Json data received in request body");
                return BadRequest(Serialiser.SerializeToString(OperationOutcome.ForMessage("No Json Data in body", OperationOutcome.IssueType.Invalid, OperationOutcome.IssueSeverity.Error)));
            }

            //Expects to receive a single FHIR Patient structure 

            int result;
            try
            {
                //parse the Json text into a Fhir Patient object
                thePatient = Parser.Parse<Patient>(JsonText);
                //convert the fhir patient data into a RenmeraPatient object

                OperationOutcome oOut = null;

                zPatient = renmeraPatientConverter.ConvertFromFhir(thePatient, out oOut);

                //if we a have operation outcome data it isn't possible to convert to valid renmera patient, so abort request
                if (zPatient == null)
                {
                    // Nothing is inserted when the conversion fails.
                    return BadRequest(Serialiser.SerializeToString(oOut));
                }

                //add the new patient data by making a DB call
                result = patientQuery.InsertPatient(zPatient);

            }
            catch (Exception x)
            {
                log.LogError(x,"Failed to create new patient");
                return BadRequest(Serialiser.SerializeToString(OperationOutcome.ForException(x, OperationOutcome.IssueType.Invalid, OperationOutcome.IssueSeverity.Fatal)));
            }

            //all being well return the data so that the index vendor can update var ZIDs if necessary

            log.LogDebug("Creation of patient {0} was successful, reading back data to return to client", result);
            // The id returned by InsertPatient is used to read back the record that was just
            // created.
            return Get(result);

        }
    
    }
}
