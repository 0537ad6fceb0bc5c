/*
 * Turns stored patient result documents into page lists and Base64 page payloads for display.
 * Blobs come from the blob provider. LoadDocumentToMemoryStream copies an image document into a
 * rewound in-memory stream, which the TIFF, JPEG and BMP methods then read; TIFF frames and BMP
 * data are re-encoded as PNG. EDoc blobs go through GetEdocResultData, where RTF and PDF are
 * rendered to fixed-layout HTML with the SautinSoft library and any other type is passed through
 * unchanged. The page lists built here set MimeType to the type the matching data method later
 * returns, so the two sides must change together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Extensions.Logging;
using SautinSoft.Document;
using WelleVia.DataObjects;

namespace WelleVia.Providers.DataObjects
{
    public class ResultDataConverter : IResultDataConvertor
    {
        /// <summary>
        /// Source of every blob read here, both the summaries used for page lists and the file
        /// contents.
        /// </summary>
        private readonly IBlobProvider blobProvider;
        private readonly ILogger<ResultDataConverter> log;


        public ResultDataConverter(IBlobProvider blobProvider, ILogger<ResultDataConverter> log)
        {
            this.blobProvider = blobProvider;
            this.log = log;
        }

        /// <summary>
        /// Convert RTF (Rich Text Format) data to raw HTML using SautinSoft lib
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string ConvertRTFToHTML(Stream data)
        {
            // Collects the rendered HTML in memory so that its bytes can be Base64-encoded into a
            // single string.
            using (var stream = new MemoryStream())
            {
                // The library serial is set on every call, before Load; ConvertPDFToHTML does the
                // same.
                DocumentCore.Serial = "<SAUTINSOFT_SERIAL>";
                var docRTF = DocumentCore.Load(data, LoadOptions.RtfDefault);
                var options = SaveOptions.HtmlFixedDefault;
                // Images are written into the HTML itself, so the one returned string holds
                // everything needed to show the page.
                options.EmbedImages = true;
                docRTF.Save(stream, options);
                stream.Position = 0;
                // The result is Base64 text of the HTML bytes, not the HTML itself;
                // GetEdocResultData stores it as Data with MimeType text/html.
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Convert PDF (Portable Document Format) data to raw HTML using SautinSoft lib
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string ConvertPDFToHTML(Stream data)
        {
            // Same flow as ConvertRTFToHTML, differing only in loading the input as PDF.
            using (var stream = new MemoryStream())
            {
                DocumentCore.Serial = "<SAUTINSOFT_SERIAL>";
                var docPDF = DocumentCore.Load(data, LoadOptions.PdfDefault);
                var options = SaveOptions.HtmlFixedDefault;
                options.EmbedImages = true;
                docPDF.Save(stream, options);
                stream.Position = 0;
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Create the pages for an EDoc
        /// </summary>
        /// <param name="docData"></param>
        /// <param name="result"></param>
        public void CreateEDocPages(ZedDocData docData, List<ResultPage> result)
        {
            // Reads only blob summaries, not file contents; a missing PatientId or Id is passed as
            // 0.
            var blobList = blobProvider.GetBlobSummaries(docData.PatientId.GetValueOrDefault(), docData.Id.GetValueOrDefault(), BlobFile.BlobFileType.EDoc);

            // Adds one page per blob to the caller's list, appending to whatever it already holds;
            // page numbers come from each blob's DocumentSequence.
            foreach (var blob in blobList)
            {
                var page = new ResultPage
                {
                    DocumentID = docData.Id.Value,
                    PageNo = blob.DocumentSequence,
                    PatientID = blob.PatientID
                };

                // PDF and RTF are listed as text/html because GetEdocResultData converts those two
                // types to HTML before returning them; for example, a blob of type application/rtf
                // yields a page with MimeType text/html.
                switch (blob.FileType)
                {
                    case "application/pdf": page.MimeType = "text/html"; break;
                    case "application/rtf": page.MimeType = "text/html"; break;
                    // other types such as application/msword return the raw data
                    default: page.MimeType = blob.FileType; break;
                }

                result.Add(page);
            }
        }


        /// <summary>
        /// Convert a Jpeg stream to a ResultPageData
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="documentId"></param>
        /// <returns></returns>
        public ResultPageData GetResultPageDataForJpeg(int patientId, int documentId)
        {
            // A missing blob gives null here, and the method then returns null instead of page
            // data. The JPEG bytes are returned exactly as stored, without re-encoding.
            var memStream = LoadDocumentToMemoryStream(patientId, documentId);

            return memStream == null ? null : new ResultPageData
            {
                MimeType = "image/jpeg",
                Data = Convert.ToBase64String(memStream.ToArray())
            };
        }

        /// <summary>
        /// Convert a Tiff stream to a ResultPageData
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="documentId"></param>
        /// <param name="pageNo"></param>
        public ResultPageData GetResultPageDataForTiff(int patientId, int documentId, int pageNo)
        {
            var resultPageData = new ResultPageData();
            var newMemStream = new MemoryStream();
            // Null when the blob is missing; decoding is then skipped and the method returns null.
            var memStream = LoadDocumentToMemoryStream(patientId, documentId);

            if (memStream != null)
            {
                using (var image = Image.FromStream(memStream))
                {
                    // Counts the pages of the multi-page image. Page numbers are 1-based, while
                    // frame indexes are 0-based.
                    var pageCount = image.GetFrameCount(FrameDimension.Page);

                    // Requests past the last page return null after logging. Example: for a 3-page
                    // file, page 4 gives null, while page 3 selects frame index 2.
                    if (pageNo > pageCount)
                    {
                        log.LogDebug("Requested page {0} of Tiff file for patient: {1}, DocumentID: {2}. Maximum page count is {3}", pageNo, patientId, documentId, pageCount);
                        return null;
                    }

                    image.SelectActiveFrame(FrameDimension.Page, pageNo - 1);
                    // Only the selected frame is written, and it is written as PNG. That is why
                    // the pages built by GetResultPagesForTiff use image/png.
                    image.Save(newMemStream, ImageFormat.Png);
                }

                newMemStream.Position = 0;
                resultPageData.MimeType = "image/png";
                resultPageData.Data = Convert.ToBase64String(newMemStream.ToArray());
                return resultPageData;
            }

            return null;
        }

        /// <summary>
        /// Get all the result pages for a TIFF image docuent
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="documentId"></param>
        /// <returns></returns>
        public List<ResultPage> GetResultPagesForTiff(int patientId, int documentId)
        {
            log.LogDebug("Document {0} is a TIFF file, will need to load it to determine how many pages", documentId);
            
            var result = new List<ResultPage>();
            var pageCount = 0;
            // The whole TIFF blob is loaded and decoded just to count its frames; a missing blob
            // leaves the list empty.
            var memStream = LoadDocumentToMemoryStream(patientId, documentId);
            
            if (memStream != null)
            {
                // Any failure while decoding, such as data that is not a readable image, is logged
                // and turned into an empty list instead of an exception.
                try
                {
                    using (var image = Image.FromStream(memStream))
                    {
                        pageCount = image.GetFrameCount(FrameDimension.Page);
                        log.LogDebug("File contains {0} pages", pageCount);
                    }

                    // Adds one page entry per frame, numbered from 1. Example: 3 frames give pages
                    // 1, 2 and 3, each later served as PNG by GetResultPageDataForTiff.
                    for (var pageNo = 1; pageNo <= pageCount; pageNo++)
                    {
                        result.Add(new ResultPage
                        {
                            PageNo = pageNo,
                            MimeType = "image/png",
                            DocumentID = documentId,
                            PatientID = patientId
                        });
                    }
                }
                catch (Exception e)
                {
                    log.LogError(e, "Exception in GetResultPagesForTiff, returning empty list");
                    return new List<ResultPage>();
                }
            }

            return result;

        }

        /// <summary>
        /// Get the result pages for an image of mimetype Jpeg or Bmp
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="mimeType"></param>
        /// <returns></returns>
        public ResultPage GetResultPagesForImage(ZedDocData doc, string mimeType)
        {
            log.LogDebug("Document is a {0}, single page", mimeType);
            // JPEG and BMP documents are always one page, so no blob is loaded. The caller picks
            // the MIME type, and a missing document Id becomes 0.
            return new ResultPage
            {
                DocumentID = doc.Id.GetValueOrDefault(),
                PageNo = 1,
                MimeType = mimeType,
                PatientID = doc.PatientId
            };
        }

        /// <summary>
        /// Get the EDoc documents blob data
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="documentId"></param>
        /// <param name="pageNo"></param>
        /// <returns></returns>
        public ResultPageData GetEdocResultData(int patientId, int documentId, int pageNo)
        {
            // pageNo is passed straight to the blob provider; the pages from CreateEDocPages carry
            // each blob's DocumentSequence in that field.
            var blobData = blobProvider.GetResultBlob(patientId, documentId, pageNo);
            var docData = new ResultPageData();

            if (blobData == null)
            {
                log.LogError("EDoc with document ID: {0} requested, but could not be found", documentId);
                return null;
            }

            // The branch is chosen on the exact MIME text of the file type: application/rtf and
            // application/pdf are converted to HTML, and anything else is returned as stored.
            if (blobData.FileType.ToString() == "application/rtf")
            {
                log.LogDebug("Data is RTF, converting to HTML");
                docData.MimeType = "text/html";
                docData.Data = ConvertRTFToHTML(blobData.File);
            }
            else if (blobData.FileType.ToString() == "application/pdf")
            {
                log.LogDebug("Data is PDF, return html error message as PDF not supported");
                docData.MimeType = "text/html";
                docData.Data = ConvertPDFToHTML(blobData.File);
            }
            else
            {
                log.LogDebug("Not PDF or RTF, returning as type: {0}", blobData.FileType.ToString());
                docData.MimeType = blobData.FileType.ToString();
                // Passing the data through requires the blob's File to be a MemoryStream, since it
                // is cast directly and read with ToArray. Its bytes go out Base64-encoded under
                // the stored MIME type.
                docData.Data = Convert.ToBase64String(((MemoryStream)blobData.File).ToArray());
            }

            return docData;
        }

        /// <summary>
        /// Load a document from the database into a memory stream
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="documentId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private MemoryStream LoadDocumentToMemoryStream(int patientId, int documentId,
            BlobFile.BlobFileType type = BlobFile.BlobFileType.ImageDoc)
        {
            // Image documents are the default type, and every caller in this class uses that
            // default.
            var src = blobProvider.GetBlobFile(patientId, documentId, type);

            if (src == null)
            {
                log.LogError("Could not find document id: {0}, for patient: {1}, type: {2}", documentId, patientId, type);
                return null;
            }

            // Copies the source into a new in-memory stream and rewinds it, so that
            // Image.FromStream in the callers reads the file from its start.
            var ms = new MemoryStream();
            src.CopyTo(ms);
            ms.Position = 0;

            return ms;
        }

        /// <summary>
        /// Convert a Bmp stream to a ResultPageData
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="documentId"></param>
        /// <returns></returns>
        public ResultPageData GetResultPageDataForBmp(int patientId, int documentId)
        {
            var resultPageData = new ResultPageData();
            var newMemStream = new MemoryStream();
            var memStream = LoadDocumentToMemoryStream(patientId, documentId);

            if (memStream != null)
            {
                // Any format that Image.FromStream can read is re-encoded as PNG. This matches the
                // image/png MIME type that ResultDetailsProvider gives BMP pages.
                using (var image = Image.FromStream(memStream))
                {
                    image.Save(newMemStream, ImageFormat.Png);
                }

                newMemStream.Position = 0;
                resultPageData.MimeType = "image/png";
                resultPageData.Data = Convert.ToBase64String(newMemStream.ToArray());
                return resultPageData;
            }

            return null;
        }
    }
}
