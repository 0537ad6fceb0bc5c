/*
 * Returns the page contents of a result document as JSON, looked up by result id and blob file
 * type. A null from the provider becomes a 404 that names the id and type, and any other value is
 * returned with 200.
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
    public class ResultPagesController : ControllerBase
    {
        private readonly ILogger<ResultPagesController> log;
        private readonly IResultDetailsProvider resultDetails;

        public ResultPagesController(ILogger<ResultPagesController> log, IResultDetailsProvider resultDetails)
        {
            this.log = log;
            this.resultDetails = resultDetails;
        }

        [HttpGet("{id:int}")]
        [Produces("application/json")]
        public ActionResult Get(int id, [RequiredFromQuery] BlobFile.BlobFileType type)
        {
            log.LogDebug("Retrieving result pages for result id: {0}, type is: {1}", id, type);

            
            var data = resultDetails.GetResultContents(id, type);
            if (data == null)
            {
                return NotFound(string.Format("No document found for id: {0}, type: {1}", id, type));
            }
            else
            {
                return Ok(data);
            }
        }
        
    }
}
