/*
 * Returns summaries of a stored document for a patient as JSON, taking the document id from the
 * route and the patient and blob file type from the query string. The provider signals a missing
 * document by throwing ArgumentNullException, which is logged together with the exception and
 * mapped to 404. Any other exception propagates.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using WelleVia.ActionConstraints;
using WelleVia.DataObjects;
using WelleVia.Providers.DataObjects;

namespace WelleVia.Controllers.Renmera
{
    [Authorize]
    [Route("api/v1/[controller]")]
    public class ResultContentsController : ControllerBase
    {
        private readonly ILogger<ResultContentsController> log;
        private readonly IBlobProvider blobAccess;

        public ResultContentsController(ILogger<ResultContentsController> log, IBlobProvider blobAccess)
        {
            this.log = log;
            this.blobAccess = blobAccess;
        }

        [HttpGet("{id:int}")]
        [Produces("application/json")]
        public ActionResult Get(int id, [RequiredFromQuery] int patient, [RequiredFromQuery] BlobFile.BlobFileType type)
        {
            // This is logged before the call so the request parameters are recorded even when the
            // lookup fails.
            log.LogDebug("Retrieving summary for document {0}, patient {1}, type is: {2}", id, patient, type);
            try
            {
                var summary = blobAccess.GetBlobSummaries(patient, id, type);
                return Ok(summary);
            }
            catch (ArgumentNullException e)
            {
                log.LogWarning(e, "Could not find document with id: {0} of type: {1} for patient {2}", id, type, patient);
                return NotFound(string.Format("Could not find document with id: {0} of type: {1} for patient {2}", id, type, patient));
            }
        }
    }
}
