/*
 * Returns data for one page of a patient's result document as JSON, taking the id from the route
 * and the patient, page number and blob file type from the query string. Everything is forwarded
 * to the result details provider, and its null result is the only path to 404.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using WelleVia.ActionConstraints;
using WelleVia.DataObjects;
using WelleVia.Providers;
using WelleVia.Providers.DataObjects;

namespace WelleVia.Controllers.Renmera
{
    [Authorize]
    [Route("api/v1/[controller]")]
    public class ResultPageDataController : ControllerBase
    {
        private readonly ILogger<ResultPageDataController> log;
        private readonly IResultDetailsProvider resultDetails;

        public ResultPageDataController(ILogger<ResultPageDataController> log, IResultDetailsProvider resultDetails)
        {
            this.log = log;
            this.resultDetails = resultDetails;
        }

        [HttpGet("{id:int}")]
        [Produces("application/json")]
        public ActionResult Get(int id, [RequiredFromQuery] int patient, [RequiredFromQuery] int page,[RequiredFromQuery] BlobFile.BlobFileType type)
        {
            log.LogDebug("Retrieving result data for id: {0}, patient {1}, type is: {2}, page: {3}", id, patient, type, page);

            
            // Arguments go in the order patient, id, page, type, which differs from the action's
            // own parameter order, so keep them aligned when editing either side.
            var data = resultDetails.GetResultPageData(patient, id, page, type);
            if (data == null)
            {
                return NotFound(string.Format("No document found for id: {0}, patient {1}, type: {2}, page: {3}", id, patient, type, page));
            }
            else
            {
                return Ok(data);
            }
        }
        
    }
}
