/*
 * Streams the binary content of a stored document to the client and chooses the provider call by
 * blob file type: image documents are fetched by patient and id, while result documents also need
 * a sequence. A null document, or a document whose File is null, gives 404. Otherwise the stream
 * is returned with the media type the document carries.
 */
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
    public class ResultDocumentController : ControllerBase
    {
        private readonly ILogger<ResultDocumentController> log;
        private readonly IBlobProvider blobAccess;

        public ResultDocumentController(ILogger<ResultDocumentController> log, IBlobProvider blobAccess)
        {
            this.log = log;
            this.blobAccess = blobAccess;
        }

        [HttpGet("{id:int}")]
        public IActionResult Get(int id, [RequiredFromQuery] int patient,  
            [RequiredFromQuery] BlobFile.BlobFileType type, [RequiredFromQuery] int sequence = 1)
        {
            BlobFile document = null;
            // Any type other than ImageDoc or EDoc matches neither branch and leaves document
            // null, so the request ends in 404 below.
            if (type == BlobFile.BlobFileType.ImageDoc)
            {
                log.LogDebug("Requested file: {0} is an image, retrieving from zip archive for patient: {1}", id, patient);
                document = blobAccess.GetImageBlob(patient, id);
            }
            else if (type == BlobFile.BlobFileType.EDoc)
            {
                log.LogDebug("Requested file: {0} is a result, retrieving from zip archive for patient: {1} at sequence {2}", id, patient, sequence);
                document = blobAccess.GetResultBlob(patient, id, sequence);
            }

            if (document == null || document.File == null)
            {
                log.LogWarning("Could not locate document for patient: {0}, id: {1}, sequence: {2}",  patient, id, sequence);
                return NotFound();
            }
            else
            {
                log.LogDebug("Found document for patient: {0}, id: {1}, sequence: {2}", patient, id, sequence);
                // FileStreamResult writes the stream to the response and then disposes it, so the
                // provider must hand over a stream that this request owns.
                return new FileStreamResult(document.File, document.FileType.MediaType);
            }
        }
        
    }
}
