/*
 * Declares blob lookups by patient and document: image and result blobs, summaries per blob type,
 * an image's media type and a raw file stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http.Headers;
using WelleVia.DataObjects;

namespace WelleVia.Providers.DataObjects
{
    public interface IBlobProvider
    {
        BlobFile GetImageBlob(int patientID, int documentID);
        BlobFile GetResultBlob(int patientID, int documentID, int sequenceNumber);
        List<BlobSummary> GetBlobSummaries(int patientID, int documentID, BlobFile.BlobFileType type);
        MediaTypeHeaderValue GetImageBlobFileType(int documentID);
        Stream GetBlobFile(int patientID, int documentID, BlobFile.BlobFileType type);
    }
}
