using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.IO.Compression;
using System.Linq;
using HL7.Dotnetcore;
using Microsoft.Extensions.Logging;
using System.Net.Http.Headers;
using WelleVia.DataObjects;
using WelleVia.Providers.Database;
using WelleVia.Configuration;

namespace WelleVia.Providers.DataObjects
{
    /// <summary>
    /// Serves patient blob files from storage, either plain or inside per-patient zip archives, and
    /// turns HL7 result messages into downloadable documents.
    /// </summary>
    public class BlobProvider : IBlobProvider
    {
        private readonly IHL7Factory hl7Factory;
        private readonly IResultDocumentQuery resultDocumentQuery;
        private readonly IFileSystem fileSystem;
        private readonly IBlobFileConfiguration blobConfig;
        private readonly ILogger<BlobProvider> log;

        /// <summary>
        /// Create instance of BlobProvider class with dependency injection
        /// </summary>
        /// <param name="hl7Factory">Factory to create wrapped HL7 message object</param>
        /// <param name="resultDocumentQuery">Document query provider</param>
        /// <param name="fileSystem">File system provider</param>
        /// <param name="blobConfig">Blob file configuration</param>
        /// <param name="log">Logging provider</param>
        public BlobProvider(IHL7Factory hl7Factory, IResultDocumentQuery resultDocumentQuery, 
            IFileSystem fileSystem, IBlobFileConfiguration blobConfig, ILogger<BlobProvider> log)
        {
            this.hl7Factory = hl7Factory;
            this.resultDocumentQuery = resultDocumentQuery;
            this.fileSystem = fileSystem;
            this.blobConfig = blobConfig;
            this.log = log;
        }

        /// <summary>
        /// Get a blob file object that represents the image document that is then provided as a downloadable file to the caller
        /// </summary>
        /// <param name="patientID">Patient ID for the patient, the image is attached to</param>
        /// <param name="documentID">Image document ID</param>
        /// <returns>The blob file object</returns>
        public BlobFile GetImageBlob(int patientID, int documentID)
        {
            BlobFile imageBlob = new BlobFile()
            {
                File = GetBlobFile(patientID, documentID, BlobFile.BlobFileType.ImageDoc),
                FileType = GetImageBlobFileType(documentID),
            };

            log.LogDebug("Created blob with type {0}", imageBlob.FileType.MediaType);

            return imageBlob;
        }

        /// <summary>
        /// Create a blob file object from the HL7 data string 
        /// </summary>
        /// <param name="patientID">Patient ID for the patient the result is attached to</param>
        /// <param name="documentID">Result document ID</param>
        /// <param name="sequenceNumber">OBX segment sequence number in the HL7 message</param>
        /// <returns>Blob file object</returns>
        public BlobFile GetResultBlob(int patientID, int documentID, int sequenceNumber)
        {
            log.LogDebug("Loading HL7 Data for patient {0}, id {1}", patientID, documentID);
            
            // Read contents of blob file as string, return null if no blob file found
            String data = ReadResultToString(patientID, documentID);
            if (data == null)
            {
                log.LogError("No blob data found for patient {0}, document {1}", patientID, documentID);
                return null;
            }

            // Create a HL7 Message object from the data string
            Message message = hl7Factory.CreateHL7Message(data);

            log.LogDebug("Extracting OBX Segment");

            // Extract the OBX Segment with the corresponding sequence number
            Segment obx = message.Segments("OBX").Find(x => x.Fields(1).Value == sequenceNumber.ToString());
            if (obx == null)
            {
                log.LogError( "No segments found");
                return null;
            }

            // Create the file type object for this doc segment
            BlobFile blob = new BlobFile();
            String fileType = GetFileTypeFromHl7(obx);
            blob.FileType = new MediaTypeHeaderValue(GetResultFileType(fileType));

            // The report payload should be in OBX.5
            if (obx.Fields(5) != null)
            {
                // If OBX.5.4 is set, the payload is in OBX.5.5
                if (obx.Fields(5).Components(4) != null)
                {
                    // If OBX.5.4 = Base64 then the payload should be a base64 encoded MemoryStream
                    if (obx.Fields(5).Components(4).Value.ToLower() == "Base64".ToLower())
                    {
                        log.LogDebug("Payload in OBX5.4 is base64 encoded so need to decode");

                        // Extract the base64 encoded text as a string and then convert it to a byte stream
                        String base64 = obx.Fields(5).Components(5).Value;
                        // Malformed base64 makes Convert.FromBase64String throw FormatException,
                        // and nothing in this method catches it.
                        blob.File = new MemoryStream(Convert.FromBase64String(base64));
                    }
                    else
                    {
                        log.LogDebug("Payload in OBX5.4 is not encoded, strip escape characters");

                        String txt = obx.Fields(5).Components(5).Value;
                        // Plain text payloads are unescaped and then sent as UTF-8 bytes.
                        blob.File = new MemoryStream(Encoding.UTF8.GetBytes(StripEscapeCharsFromHL7Text(txt)));
                    }
                }
                else
                {
                    log.LogDebug("Payload in OBX5.1 is not encoded, strip escape characters");

                    // This representation doesn't allow for pagenated reports and strips the formatting
                    String txt = obx.Fields(5).Components(1).Value;
                    blob.File = new MemoryStream(Encoding.UTF8.GetBytes(StripEscapeCharsFromHL7Text(txt)));
                }

                // Return the blob file object
                return blob;
            }

            log.LogError("No payload detected, possibly malformed HL7 message");
            return null;
        }

        /// <summary>
        /// Get a summary of the document blob, list of sequences with data
        /// </summary>
        /// <param name="patientID">Patient ID for the patient, the image is attached to</param>
        /// <param name="documentID">Image document ID</param>
        /// <param name="type">Blob data type (EDocument, ImageDoc)</param>
        /// <returns></returns>
        public List<BlobSummary> GetBlobSummaries(int patientID, int documentID, BlobFile.BlobFileType type)
        {
            // Create a list to store the summary entries and populate with the appropriate values for each type
            List<BlobSummary> summaries = new List<BlobSummary>();
            if (type == BlobFile.BlobFileType.ImageDoc)
            {
                // An image blob holds exactly one document, so the file is not opened. The single
                // summary always has sequence 1.
                log.LogDebug("Type is ImageDoc, so only one record possible");

                // Create the sunmary record
                BlobSummary summary = new BlobSummary
                {
                    DocumentID = documentID,
                    PatientID = patientID,
                    DocumentSequence = 1,
                    FileType = GetImageBlobFileType(documentID).MediaType
                };

                // Add it to the collection and return as we only allow one image document per blob file
                summaries.Add(summary);
                return summaries;
            }

            // For eDocument doc blobs, we need to extract the sequence numbers from the OBX segment numbers in the HL7 message
            log.LogDebug("Type is EDoc, generate list of documents in message");
            return GetResultSummaries(patientID, documentID);
        }

        /// <summary>
        /// Strip the HL7 escape characters from the passed HL7 formatted text
        /// documentation provided by: https://www.interopengine.com/ace/escape-sequences.shtml
        /// </summary>
        /// <param name="text">HL7 escaped text</param>
        /// <returns>Unescaped output</returns>
        private String StripEscapeCharsFromHL7Text(string text)
        {
            // Strip the HL7 escape characters from the passed HL7 formatted text
            String output = text.Replace(@"\.br\", Environment.NewLine);
            // Order matters: "\E\" is restored to a backslash before the other sequences are
            // matched. The text "\E\F\E\" therefore becomes "\F\" and then "|".
            output = output.Replace(@"\E\", @"\");  // We need to this one first as the next few sequences use escapes of the form: \xxx\, so we need to fid and replace all the escape escapes (yo!)
            output = output.Replace(@"\F\", @"|");  // field separator
            output = output.Replace(@"\H\", @"");   // start highlighted
            output = output.Replace(@"\N\", @"");   // normal text
            output = output.Replace(@"\R\", @"~");  // repetition separator
            output = output.Replace(@"\S\", @"^");  // component separator
            output = output.Replace(@"\T\", @"&");  // subcomponment separator

            // Remaing sequences that may be included consist of one or more integers, e.g. \ni\ and \ni1 i2 i3\ so the simpliest approach
            // is to strip all sequences that match the format specified.
            output = output.Replace(@"\.nf\", @"");            // begin non printing region
            output = output.Replace(@"\.fi\", @"");            // end of non printing region
            // The digits are optional, so "\.sp\" and "\.sp3\" are both removed. The '.' in these
            // patterns matches any character, not only a literal dot.
            output = Regex.Replace(output, @"\\.sp[0-9]*\\", @"");      // skip spaces
            output = Regex.Replace(output, @"\\.in[0-9]*\\", @"");      // indent subsequent text
            output = Regex.Replace(output, @"\\.ti[0-9]*\\", @"");      // temp indent
            output = Regex.Replace(output, @"\\.sk[0-9]*\\", @"");      // skip lines

            return output;
        }

        /// <summary>
        /// Extract the result file type from the HL7 OBX.3.1 segment
        /// </summary>
        /// <param name="segment">HL7 Segment to be inspected</param>
        /// <returns></returns>
        private string GetFileTypeFromHl7(Segment segment)
        {
            if (segment.Fields(3).Components(1) != null)
            {
                return segment.Fields(3).Components(1).Value;
            }
            else return "";
        }

         /// <summary>
         /// Read the blob file to a string
         /// </summary>
         /// <param name="patientID">Patient ID for the patient, the image is attached to</param>
         /// <param name="documentID">Image document ID</param>
         /// <returns>String containg the contents of the blob file</returns>
        private string ReadResultToString(int patientID, int documentID)
        {
            // The stream is disposed when the read finishes, so callers get text rather than an
            // open stream. A null stream means no blob was found.
            using (Stream stream = GetBlobFile(patientID, documentID, BlobFile.BlobFileType.EDoc))
            {
                if (stream == null) return null;
                using (StreamReader sr = new StreamReader(stream))
                {
                    String data = sr.ReadToEnd();
                    log.LogTrace("HL7 input string: {0}", data);
                    return data;
                }
            }
        }

        /// <summary>
        /// Get a summary of the document blob, list of sequences with data
        /// </summary>
        /// <param name="patientID">Patient ID for the patient, the image is attached to</param>
        /// <param name="documentID">Image document ID</param>
        /// <returns>List of blob summary objects wrapped as HI7 messages are not sequential and could have gaps in the sequence numbers</returns>
        private List<BlobSummary> GetResultSummaries(int patientID, int documentID)
        {
            // Create a list to store the blob records
            List<BlobSummary> summaries = new List<BlobSummary>();

            log.LogDebug("Loading HL7 Data for patient {0}, id {1}", patientID, documentID);

            // Read contents of blob file as string, return null if no blob file found
            String data = ReadResultToString(patientID, documentID);
            if (data == null)
            {
                log.LogError("No blob data found for patient {0}, document {1}", patientID, documentID);
                // Missing data returns an empty list, not null, unlike GetResultBlob.
                return summaries;
            }

            // Create a HL7 Message object from the data string
            Message message = hl7Factory.CreateHL7Message(data);

            log.LogDebug("Extracting OBX Segment");

            // Extract the OBX Segments
            List<Segment> obxSegments = message.Segments("OBX");

            // Add a record for each OBX segment with one HL7 message
            log.LogDebug("Creating summary entries for patient: {0}, document {1}", patientID, documentID);
            foreach (Segment obx in obxSegments)
            {
                // We need to know that the value in OBX.2 is either FT (Filename) or ED (Encoded Data)
                // any other value we ignore as we don't know how to handle it at this time. Furthermore we
                // blow up if the value contains spaces so error trap for '_'
                if (obx.Fields(2).Value == "FT" || obx.Fields(2).Value == "ED")
                {
                    String type = GetFileTypeFromHl7(obx);
                    String fileType = GetResultFileType(type);
                    if (fileType != "unknown")
                    {
                        // If OBX.1 contains an integer then all good
                        // otherwise ignore this segment
                        try
                        {
                            BlobSummary summary = new BlobSummary
                            {
                                PatientID = patientID,
                                DocumentID = documentID,
                                DocumentSequence = Int32.Parse(obx.Fields(1).Value),
                                FileType = fileType
                            };

                            log.LogDebug("Summary entry created; sequence: {0}, type: {1}", summary.DocumentSequence, summary.FileType);
                            
                            // Add it to the collection
                            summaries.Add(summary);
                        }
                        catch
                        {
                            log.LogWarning("Skipping document segment as there is no id: {0}", obx.ToString());
                        }
                    }
                    else
                    {
                        log.LogWarning("File type {0} is unknown, skipping record", type);
                    }
                }
            }

            // Return the collection
            return summaries;
        }

        /// <summary>
        /// Return the HTTP MediaType header value for the type of result document
        /// </summary>
        /// <param name="type">String describing the result document type</param>
        /// <returns>String for the HTTP Header MediaType</returns>
        private string GetResultFileType(String type)
        {
            // Check for types we know about
            switch (type.ToUpper())
            {
                case "PDF":
                    return "application/pdf";
                case "REPORT":
                    return "text/*";
                case "TXT":
                    return "text/*";
                case "FT":
                    return "text/*";
                case "HTML":
                    return "text/html";
                case "RTF":
                    return "application/rtf";
            }

            // Default: return a generic text file type
            return "text/*";
        }

        /// <summary>
        /// Get a file type to use in the HTTP Header information
        /// Here we only handle the standard image file types, JPG,
        /// TIF and BMP. If we don't recognise this type, we just
        /// default to HTML, because of the ACTION_TEXT values
        /// </summary>
        /// <param name="documentID">ID of the image document we want to get the file type for</param>
        /// <returns></returns>
        public MediaTypeHeaderValue GetImageBlobFileType(int documentID)
        {
            // Query the database to work out the file type
            String type = resultDocumentQuery.GetImageDocFileType(documentID);

            // Check for types we know about
            switch (type)
            {
                case "TIF":
                    return new MediaTypeHeaderValue("image/tiff");
                case "JPG":
                    return new MediaTypeHeaderValue("image/jpeg");
                case "BMP":
                    return new MediaTypeHeaderValue("image/bmp");
                default:
                    return new MediaTypeHeaderValue("text/html");
            }
        }

        /// <summary>
        /// Get the blob storage path, zip directory and file path from the patient ID and
        /// document ID values provided, return the contents of the blob file as a stream
        /// </summary>
        /// <param name="patientID">Patient within the Renmera database</param>
        /// <param name="documentID">Document unique number in Renmera database</param>
        /// <param name="type">Type of blob file</param>
        /// <returns>A stream containg the contents of the blob file</returns>
        public Stream GetBlobFile(int patientID, int documentID, BlobFile.BlobFileType type)
        {
            // Ten-digit zero padding has to match the folder names, so 42 becomes "0000000042".
            string patientString = patientID.ToString().PadLeft(10, '0');
            string zipPath, blobPath, filePath;

            // Groups patients into zip folders of 1000 ids each, padded to ten digits. For
            // example, patient 12345 gives "0000012000-0000012999".
            zipPath = ((patientID/ 1000).ToString() + "000").PadLeft(10, '0') + "-" + ((patientID / 1000).ToString() + "999").PadLeft(10, '0');

            blobPath = Path.Combine(blobConfig.BlobsPath, zipPath, patientString);

            log.LogDebug("Path to blob file is: {0}", blobPath);

            // Create the file name based on the type of blob this is, we currently support eDocment and Image Document
            switch (type)
            {
                case BlobFile.BlobFileType.EDoc:
                    filePath = @"CRS_EDOCUMENT/DATA/" + documentID.ToString();
                    break;
                case BlobFile.BlobFileType.ImageDoc:
                    filePath = @"ATTACHMENT/DATA/" + documentID.ToString();
                    break;
                default:
                    // Any blob type other than EDoc or ImageDoc has no known path, so it returns
                    // null rather than throwing.
                    return null;
            }

            // If patientID == 0, then no zip file is generated for it, so we can just access the blob file straightaway
            if (patientID == 0)
            {
                // The entry path inside the zip uses '/', but the plain file system path needs '\'
                // separators, so the slashes are swapped here.
                blobPath = Path.Combine(blobPath, filePath.Replace('/', '\\'));

                log.LogDebug("Patient ID is 0, so data is not zipped, path is: {0}", blobPath);

                // A failed read is logged and turned into null so that callers treat it the same
                // as a missing blob.
                try
                {
                    return fileSystem.ReadFile(blobPath);
                }
                catch (Exception e)
                {
                    log.LogError(e, "Unable to access image file");
                    return null;
                }
            }

            log.LogDebug("Blob file is zipped; path: {0}, zip path: {1}", blobPath, filePath);
            // Exceptions from the zip read are not caught here, unlike the unzipped branch.
            return fileSystem.ReadFileFromBlobZip(blobPath, filePath, type);
        }
    }
}
