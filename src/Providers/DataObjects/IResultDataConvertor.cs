/*
 * Declares how stored result documents become viewable output. RTF and PDF streams become HTML
 * strings, and TIFF, JPEG, BMP and edoc pages are looked up by patient, document and page numbers.
 */
using System.Collections.Generic;
using System.IO;
using WelleVia.DataObjects;

namespace WelleVia.Providers.DataObjects
{
    public interface IResultDataConvertor
    {
        string ConvertRTFToHTML(Stream data);
        string ConvertPDFToHTML(Stream data);
        /// <summary>
        /// Returns nothing and adds the pages to the caller's list, so the caller passes in an
        /// existing list to collect them.
        /// </summary>
        void CreateEDocPages(ZedDocData docData, List<ResultPage> result);
        List<ResultPage> GetResultPagesForTiff(int patientId, int documentId);
        ResultPage GetResultPagesForImage(ZedDocData doc, string mimeType);
        ResultPageData GetResultPageDataForTiff(int patientId, int documentId, int pageNo);
        ResultPageData GetResultPageDataForJpeg(int patientId, int documentId);
        ResultPageData GetResultPageDataForBmp(int patientId, int documentId);
        ResultPageData GetEdocResultData(int patientId, int documentId, int pageNo);
    }
}
