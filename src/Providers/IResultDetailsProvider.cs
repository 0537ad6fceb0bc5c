/*
 * Declares how to get a result's contents and one page's data, each chosen by a
 * BlobFile.BlobFileType.
 */
using WelleVia.DataObjects;

namespace WelleVia.Providers
{
    public interface IResultDetailsProvider
    {
        ResultContents GetResultContents(int resultId, BlobFile.BlobFileType type);
        ResultPageData GetResultPageData(int patientId, int documentId, int pageNo, BlobFile.BlobFileType type);
    }
}
