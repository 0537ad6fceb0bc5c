/*
 * Assembles a result's page list and the data for single pages, choosing the route by
 * BlobFileType. ImageDoc results are dispatched on their file extension to TIFF, JPEG or BMP
 * handling, and every other type is treated as an EDoc. The document query finds the documents and
 * their file types, while the result data converter builds the pages and loads their contents.
 * GetResultContents runs GetResultPages first and then loads only the first page's data, leaving
 * the other pages to later GetResultPageData calls.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using WelleVia.DataObjects;
using WelleVia.Providers.Database;

namespace WelleVia.Providers.DataObjects
{
    public class ResultDetailsProvider : IResultDetailsProvider
    {
        /// <summary>
        /// Extensions are matched exactly against these upper-case values, so an extension stored
        /// in lower case, such as tif, is not recognized.
        /// </summary>
        private const string CTiff = "TIFF";
        private const string CTif = "TIF";
        private const string CJpeg = "JPEG";
        private const string CJpg = "JPG";
        private const string CBmp = "BMP";

        private readonly IResultDocumentQuery resultDocumentQuery;
        private readonly IResultDataConvertor resultDataConverter;
        private readonly ILogger<ResultDetailsProvider> log;


        public ResultDetailsProvider(IResultDocumentQuery resultDocumentQuery,
            IResultDataConvertor resultDataConverter,
            ILogger<ResultDetailsProvider> log)
        {
            this.resultDocumentQuery = resultDocumentQuery;
            this.resultDataConverter = resultDataConverter;
            this.log = log;
        }

        /// <summary>
        /// Get all the result pages and data associated with result
        /// </summary>
        /// <param name="resultId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public ResultContents GetResultContents(int resultId, BlobFile.BlobFileType type)
        {
            // An empty list can also mean that no document had a supported format; in either case
            // no contents object is built.
            var pages = GetResultPages(resultId, type);

            // pages count will be 0 if the contents was not found
            if (pages.Count == 0)
                return null;

            // get the first page data for this document (get the first in the list)
            var page = pages.First();

            // FirstPage holds the data of whichever page the list starts with, for example page 1
            // of the first TIFF. A missing PatientID becomes 0 in both fields.
            return new ResultContents
            {
                PatientID = page.PatientID.GetValueOrDefault(),
                DocumentType = type,
                FirstPage = GetResultPageData(page.PatientID.GetValueOrDefault(), page.DocumentID, page.PageNo, type),
                Pages = pages
            };
        }

        /// <summary>
        /// Create result pages for contents
        /// </summary>
        /// <param name="resultId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private List<ResultPage> GetResultPages(int resultId, BlobFile.BlobFileType type)
        {
            var result = new List<ResultPage>();

            if (type == BlobFile.BlobFileType.ImageDoc)
            {
                log.LogDebug("Getting pages for ImageDoc result {0}", resultId);
                
                // One result may hold several image documents, and their pages are concatenated in
                // the order the query returns them.
                var data = resultDocumentQuery.GetImageDocData(resultId);

                if (data.Count == 0)
                {
                    log.LogError("ImageDoc with result ID: {0} requested, but could not be found", resultId);
                    return result;
                }

                log.LogDebug("Processing results");

                foreach (var doc in data)
                {
                    if (doc.FileExtension == CTiff || doc.FileExtension == CTif)
                    {
                        result.AddRange(resultDataConverter.GetResultPagesForTiff(doc.PatientId.GetValueOrDefault(), doc.Id.GetValueOrDefault()));
                    }
                    else
                    if (doc.FileExtension == CJpeg || doc.FileExtension == CJpg)
                    {
                        result.Add(resultDataConverter.GetResultPagesForImage(doc, "image/jpeg"));
                    }
                    else
                    if (doc.FileExtension == CBmp)
                    {
                        // BMP pages are listed as image/png because GetResultPageDataForBmp
                        // re-encodes them as PNG. The type chosen here must match what the data
                        // method returns.
                        result.Add(resultDataConverter.GetResultPagesForImage(doc, "image/png"));
                    }
                    else
                    {
                        // An unsupported document is skipped, so the remaining documents still
                        // contribute pages.
                        log.LogError("Only TIF(F), BMP and JP(E)G formats are supported for an ImageDoc, format found is: {0}", doc.FileExtension);
                    }
                }
            }
            else
            {
                log.LogDebug("Getting pages for EDoc result {0}", resultId);
                // A null EDoc leaves the list empty, which GetResultContents turns into null.
                var data = resultDocumentQuery.GetEDocData(resultId);
                if (data != null)
                {
                    resultDataConverter.CreateEDocPages(data, result);
                }
            }


            return result;
        }

        /// <summary>
        /// Get the result page data (ie the contents of the file) for an individual page of result
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="documentId"></param>
        /// <param name="pageNo"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public ResultPageData GetResultPageData(int patientId, int documentId, int pageNo, BlobFile.BlobFileType type)
        {
            if (type == BlobFile.BlobFileType.ImageDoc)
            {
                // The file type is read from the document itself rather than from the page list,
                // and is compared with the same constants as in GetResultPages.
                var fileType = resultDocumentQuery.GetImageDocFileType(documentId);
                if (fileType == null)
                {
                    log.LogError("ImageDoc with document ID: {0} requested, but could not be found", documentId);
                    return null;
                }
                
                if (fileType == CTiff || fileType == CTif)
                {
                    // TIFF is the only type here for which pageNo matters; JPEG and BMP are
                    // single-page, so pageNo is not passed on.
                    return resultDataConverter.GetResultPageDataForTiff(patientId, documentId, pageNo);
                }

                if (fileType == CJpeg || fileType == CJpg)
                {
                    return resultDataConverter.GetResultPageDataForJpeg(patientId, documentId);
                }

                if (fileType == CBmp)
                {
                    return resultDataConverter.GetResultPageDataForBmp(patientId, documentId);
                }

                log.LogError("Only TIF(F), BMP and JP(E)G formats are supported for an ImageDoc, format found is: {0}", fileType);
                return null;
            }
            else
            {
                // Every non-ImageDoc type is handled as an EDoc page, mirroring the else branch in
                // GetResultPages.
                return resultDataConverter.GetEdocResultData(patientId, documentId, pageNo);
            }

        }

    }
}
