/*
 * Integration tests of the results endpoints: per-patient and per-doctor lists and counts, page
 * lists, page data and raw documents of EDocs and image documents, and the client configuration.
 * ResultsTests.Data seeds the rows once for the class. It also writes the blob files the document
 * endpoints read: a zip for patient 200 and one loose HL7 file for patient 0. The zip holds an HL7
 * message with a PDF and an RTF part, plus two nested zips holding a TIFF and a JPEG. Every
 * document is built in code, so each expected text, size and byte array comes from Data.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace WelleVia.Tests
{
    [Collection("Api")]
    public class ResultsTests : IClassFixture<ResultsTests.Data>
    {
        /// <summary>
        /// Results of patients 200 and 201: an EDoc (HL7 with a PDF and an RTF page) and an image
        /// document of a two-page TIFF and a JPEG, stored in the patient's zip file.
        /// </summary>
        public class Data
        {
            /// <summary>
            /// Result 10 has an EDoc and is assigned to DRSMITH, and 11 has an image document with
            /// no user or role. 12 is assigned to role 'doctors', 13 to another user, and 14 to
            /// DRSMITH with status 3; the doctor tests pick among these.
            /// </summary>
            public Data(ApiFixture api)
            {
                api.Exec("superplus", "INSERT INTO PATIENTS (PATIENT_ID, NAME, FAMILY_NAME, GIVEN_NAME) VALUES (200, 'White, Eve', 'White', 'Eve')");
                api.Exec("superplus", "INSERT INTO PATIENTS (PATIENT_ID, NAME, FAMILY_NAME, GIVEN_NAME) VALUES (201, 'Black, Joe', 'Black', 'Joe')");
                string insert = "INSERT INTO CRS_REF_RESULT (RESULT_ID, PATIENT_ID, EDOC_ID, IMAGE_DOC_ID, RESULT_STATUS, RESULT_PRIORITY, ASSIGNED_TO_USER, ASSIGNED_TO_ROLE, DESCRIPTION, DOCUMENT_DATETIME) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)";
                api.Exec("clinplus", insert, 10, 200, 10, null, 1, 2, "DRSMITH", null, "Pathology", new DateTime(2029, 5, 1));
                api.Exec("clinplus", insert, 11, 200, null, 20, 2, null, null, null, "Scan", new DateTime(2029, 6, 1));
                api.Exec("clinplus", insert, 12, 201, null, null, 1, 1, null, "doctors", "Role result", null);
                api.Exec("clinplus", insert, 13, 201, null, null, 1, 1, "OTHER", null, "Someone else's", null);
                api.Exec("clinplus", insert, 14, 201, null, null, 3, 1, "DRSMITH", null, "Filed", null);
                api.AddStaff(4, "NOROLE", "pw", "NR", "Y", null);
                // EDoc 10's collected date is a day before the result's own date, and it is what
                // the list shows.
                api.Exec("clinplus", "INSERT INTO CRS_EDOCUMENT (EDOC_ID, RST_COLLECTED_DATE) VALUES (10, '2029-04-30 08:00')");
                // Image document 20 has two pages: page 1 is image 30, a TIF, and page 2 is image
                // 31, a JPG.
                api.Exec("clinplus", "INSERT INTO CRS_IMAGE (CRS_IMAGE_ID, IMAGE_DOC_ID, IMAGE_ID, PAGE_NO, DOCUMENT_DATETIME) VALUES (1, 20, 30, 1, '2029-06-02 10:00')");
                api.Exec("clinplus", "INSERT INTO CRS_IMAGE (CRS_IMAGE_ID, IMAGE_DOC_ID, IMAGE_ID, PAGE_NO, DOCUMENT_DATETIME) VALUES (2, 20, 31, 2, '2029-06-02 10:00')");
                api.Exec("clinplus", "INSERT INTO IMAGE (IMAGE_ID, FILE_EXTENSION, PATIENT_ID) VALUES (30, 'TIF', 200)");
                api.Exec("clinplus", "INSERT INTO IMAGE (IMAGE_ID, FILE_EXTENSION, PATIENT_ID) VALUES (31, 'JPG', 200)");

                // Segments end with '\r'. OBX 1 carries the PDF as Base64, and OBX 2 carries the
                // RTF with each backslash written as the HL7 escape \E\, which the document
                // endpoint is expected to undo.
                string hl7 = "MSH|^~\\&|LAB|PATH|CLINIC|CL1|202905010800||ORU^R01|1|P|2.3\r" +
                             "PID|1||200||White^Eve\r" +
                             "OBX|1|ED|PDF^Report||^application^pdf^Base64^" + Convert.ToBase64String(Pdf("Haemoglobin normal")) + "\r" +
                             "OBX|2|FT|RTF^Report||" + @"{\E\rtf1\E\ansi {\E\b Cholesterol} high\E\par}" + "\r";
                // Patient 200's zip is named by its ten-digit id, inside the folder named for ids
                // 0 to 999.
                string zip = Path.Combine(api.Folder, "blobs", "0000000000-0000000999", "0000000200");
                Directory.CreateDirectory(Path.GetDirectoryName(zip));
                // Patient 0 has no zip file: its documents lie in its folder as they are.
                string unzipped = Path.Combine(api.Folder, "blobs", "0000000000-0000000999", "0000000000", "CRS_EDOCUMENT", "DATA");
                Directory.CreateDirectory(unzipped);
                // The '\.br\' escape in this note is expected back as a line break.
                File.WriteAllText(Path.Combine(unzipped, "15"), "MSH|^~\\&|LAB|PATH\rOBX|1|FT|TXT^Note||Patient unknown\\.br\\seen\r");
                // Entries are named table/DATA/id: the EDoc by EDOC_ID and each image by IMAGE_ID,
                // and each image entry is itself a zip of one file.
                using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    Write(archive, "CRS_EDOCUMENT/DATA/10", Encoding.UTF8.GetBytes(hl7));
                    Write(archive, "ATTACHMENT/DATA/30", Zipped("scan.tif", Tiff()));
                    Write(archive, "ATTACHMENT/DATA/31", Zipped("photo.jpg", Jpeg));
                }
            }

            /// <summary>
            /// Built once, so tests can compare the served bytes with exactly these.
            /// </summary>
            public static readonly byte[] Jpeg = Encode(new Bitmap(4, 3), ImageFormat.Jpeg);

            /// <summary>
            /// A one-page A4 PDF with the text at a fixed spot, so the HTML made from it can be
            /// searched for that text.
            /// </summary>
            private static byte[] Pdf(string text)
            {
                var builder = new PdfDocumentBuilder();
                var font = builder.AddStandard14Font(Standard14Font.Helvetica);
                builder.AddPage(PageSize.A4).AddText(text, 12, new UglyToad.PdfPig.Core.PdfPoint(50, 700), font);
                return builder.Build();
            }

            /// <summary>
            /// Two pages, 2x2 and 3x1 pixels, 8-bit grey, uncompressed.
            /// </summary>
            private static byte[] Tiff()
            {
                var tiff = new MemoryStream();
                var writer = new BinaryWriter(tiff);
                writer.Write(new byte[] { (byte)'I', (byte)'I', 42, 0 });
                // BinaryWriter writes little-endian, as the 'II' header declares; the first
                // directory starts at 8, right after the header and this offset.
                writer.Write(8);
                int[][] sizes = { new[] { 2, 2 }, new[] { 3, 1 } };
                for (int page = 0; page < 2; page++)
                {
                    int width = sizes[page][0], height = sizes[page][1];
                    long ifd = tiff.Position;
                    // Each directory is a 2-byte count, 9 entries of 12 bytes and a 4-byte next
                    // offset, with the pixels right after it. Page 0: ifd 8, pixels at 8 + 2 + 108
                    // + 4 = 122, four bytes. Page 1: ifd 126, pixels at 240, three bytes.
                    int pixels = (int)ifd + 2 + 9 * 12 + 4;
                    ushort[][] tags =
                    {
                        new ushort[] { 256, 3 }, new ushort[] { 257, 3 }, new ushort[] { 258, 3 }, new ushort[] { 259, 3 }, new ushort[] { 262, 3 },
                        new ushort[] { 273, 4 }, new ushort[] { 277, 3 }, new ushort[] { 278, 3 }, new ushort[] { 279, 4 }
                    };
                    // values[t] goes with tags[t]; only the sizes, the pixel offset and the byte
                    // count change from page to page.
                    int[] values = { width, height, 8, 1, 1, pixels, 1, height, width * height };
                    writer.Write((ushort)tags.Length);
                    for (int t = 0; t < tags.Length; t++)
                    {
                        // Each entry is the tag, the type, a count of 1 and a four-byte value
                        // field. A type 3 value takes two bytes padded with two zero bytes, and
                        // any other value takes all four.
                        writer.Write(tags[t][0]);
                        writer.Write(tags[t][1]);
                        writer.Write(1);
                        if (tags[t][1] == 3)
                        {
                            writer.Write((ushort)values[t]);
                            writer.Write((ushort)0);
                        }
                        else
                        {
                            writer.Write(values[t]);
                        }
                    }
                    // Page 0 points just past its pixels, 122 + 4 = 126, where page 1's directory
                    // starts; page 1 writes 0 to end the chain.
                    writer.Write(page == 0 ? pixels + width * height : 0);
                    // Page 0's pixels are all 20 and page 1's all 220, one byte each.
                    writer.Write(Enumerable.Repeat((byte)(page * 200 + 20), width * height).ToArray());
                }
                return tiff.ToArray();
            }

            private static byte[] Encode(Image image, ImageFormat format)
            {
                var stream = new MemoryStream();
                image.Save(stream, format);
                return stream.ToArray();
            }

            /// <summary>
            /// The archive is disposed before ToArray so its central directory is written;
            /// leaveOpen keeps the stream usable.
            /// </summary>
            private static byte[] Zipped(string name, byte[] content)
            {
                var stream = new MemoryStream();
                using (var inner = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    Write(inner, name, content);
                }
                return stream.ToArray();
            }

            private static void Write(ZipArchive archive, string name, byte[] content)
            {
                // Disposing the entry stream finishes the entry.
                using (var entry = archive.CreateEntry(name).Open())
                {
                    entry.Write(content, 0, content.Length);
                }
            }
        }

        private readonly ApiFixture api;

        /// <summary>
        /// data is unused; asking for it seeds the rows before any test runs.
        /// </summary>
        public ResultsTests(ApiFixture api, Data data)
        {
            this.api = api;
        }

        [Fact]
        public void ResultsOfAPatientComeWithPatientAndDocumentDetails()
        {
            var results = (JArray)api.Get("/api/v1/Results?patientid=200");
            // Both results of patient 200 come back in id order, each with its document type and
            // the patient's details.
            Assert.Equal(new[] { 10, 11 }, results.Select(r => (int)r["ResultID"]));
            Assert.Equal("EDoc", (string)results[0]["DocumentType"]);
            Assert.Equal(new DateTime(2029, 4, 30, 8, 0, 0), (DateTime)results[0]["CollectedDate"]);
            Assert.Equal("White", (string)results[0]["Patient"]["FamilyName"]);
            Assert.Equal("ImageDoc", (string)results[1]["DocumentType"]);
            // For an image document, the date comes from its CRS_IMAGE pages, 2 June, not from the
            // result's own 1 June.
            Assert.Equal(new DateTime(2029, 6, 2, 10, 0, 0), (DateTime)results[1]["DocumentDate"]);
            Assert.Equal(11, (int)api.Get("/api/v1/Results?patientid=200&from=1").Single()["ResultID"]);
            Assert.Equal(2, (int)api.Get("/api/v1/ResultCount?patientid=200")["Count"]);
        }

        [Fact]
        public void ResultsOfADoctorFollowTheirUserAndRoles()
        {
            // DS is expected to see 10 (assigned to DRSMITH), 11 (unassigned) and 12 (role
            // 'doctors'), but not 13 (another user) or 14 (status 3).
            var ids = ((JArray)api.Get("/api/v1/Results/ds")).Select(r => (int)r["ResultID"]).ToList();
            Assert.Contains(10, ids);
            Assert.Contains(11, ids);
            Assert.Contains(12, ids);
            Assert.DoesNotContain(13, ids);
            Assert.DoesNotContain(14, ids);
            // from=1 gives the same list minus its first item, so the order is stable between
            // calls.
            Assert.Equal(ids.Skip(1), ((JArray)api.Get("/api/v1/Results/DS?from=1")).Select(r => (int)r["ResultID"]));
            Assert.Equal(ids.Count, (int)api.Get("/api/v1/ResultCount/DS")["Count"]);
            // An unknown doctor counts 0 results, but its list answers 404.
            Assert.Equal(0, (int)api.Get("/api/v1/ResultCount/ZZ")["Count"]);
            Assert.Equal(HttpStatusCode.NotFound, api.SignedIn().GetAsync("/api/v1/Results/ZZ").Result.StatusCode);

            // A doctor without roles sees what is assigned to nobody.
            var unassigned = ((JArray)api.Get("/api/v1/Results/NR")).Select(r => (int)r["ResultID"]).ToList();
            Assert.Contains(11, unassigned);
            Assert.DoesNotContain(10, unassigned);
            Assert.DoesNotContain(12, unassigned);
            Assert.Equal(unassigned.Count, (int)api.Get("/api/v1/ResultCount/NR")["Count"]);
        }

        [Fact]
        public void EDocPagesAreListedAndEachComesAsHtml()
        {
            // Both EDoc pages come as HTML, converted from the PDF and the RTF, and the page list
            // response includes the first page.
            var contents = api.Get("/api/v1/ResultPages/10?type=EDoc");
            Assert.Equal(200, (int)contents["PatientID"]);
            Assert.Equal(new[] { 1, 2 }, contents["Pages"].Select(p => (int)p["PageNo"]));
            Assert.All(contents["Pages"], p => Assert.Equal("text/html", (string)p["MimeType"]));
            Assert.Contains("Haemoglobin normal", Html(contents["FirstPage"]));

            string rtf = Html(api.Get("/api/v1/ResultPageData/10?patient=200&page=2&type=EDoc"));
            Assert.Contains("Cholesterol", rtf);
            // The converted RTF is expected to carry the text 'evaluation version' along with the
            // document's own text.
            Assert.Contains("evaluation version", rtf);
            Assert.Equal(2, api.Get("/api/v1/ResultContents/10?patient=200&type=EDoc").Count());
            // Patient 0's document 15 is read from the loose file, with no zip and no result row.
            Assert.Equal(1, (int)api.Get("/api/v1/ResultContents/15?patient=0&type=EDoc").Single()["DocumentSequence"]);
            var note = api.SignedIn().GetAsync("/api/v1/ResultDocument/15?patient=0&type=EDoc&sequence=1").Result;
            Assert.Equal("Patient unknown" + Environment.NewLine + "seen", note.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ReadsFromAZipLeaveTheBlobFileClosed()
        {
            // One read hits a document in the zip, and one asks for a document the zip lacks,
            // which gives an empty list.
            api.Get("/api/v1/ResultContents/10?patient=200&type=EDoc");
            Assert.Empty(api.Get("/api/v1/ResultContents/77?patient=200&type=EDoc"));
            // Lists the process's open file descriptors through /proc; the zip's name must not
            // appear among their targets, so both reads must have closed the file. This needs
            // /proc and ls.
            var fds = Process.Start(new ProcessStartInfo("ls", "-l /proc/" + Process.GetCurrentProcess().Id + "/fd") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.DoesNotContain("0000000200", fds.StandardOutput.ReadToEnd());
        }

        [Fact]
        public void ImageDocumentPagesComeAsPngAndJpeg()
        {
            var contents = api.Get("/api/v1/ResultPages/11?type=ImageDoc");
            // The two TIFF pages are served as PNG and the JPEG stays JPEG, so two images give
            // three pages.
            Assert.Equal(new[] { "image/png", "image/png", "image/jpeg" }, contents["Pages"].Select(p => (string)p["MimeType"]));
            Assert.Equal("image/png", (string)contents["FirstPage"]["MimeType"]);

            // Page 2 of image 30 is the 3x1 TIFF page, and asking for page 3 answers 404.
            var second = api.Get("/api/v1/ResultPageData/30?patient=200&page=2&type=ImageDoc");
            using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String((string)second["Data"]))))
            {
                Assert.Equal(new Size(3, 1), image.Size);
            }
            Assert.Equal(HttpStatusCode.NotFound, api.SignedIn().GetAsync("/api/v1/ResultPageData/30?patient=200&page=3&type=ImageDoc").Result.StatusCode);
            var jpeg = api.Get("/api/v1/ResultPageData/31?patient=200&page=1&type=ImageDoc");
            // The JPEG is served byte for byte as stored.
            Assert.Equal(Data.Jpeg, Convert.FromBase64String((string)jpeg["Data"]));
        }

        [Fact]
        public void ResultDocumentStreamsOneSegmentWithItsMediaType()
        {
            // Sequence 2 of EDoc 10 is the RTF part, served raw with its media type and with the
            // \E\ escapes turned back into backslashes.
            var response = api.SignedIn().GetAsync("/api/v1/ResultDocument/10?patient=200&type=EDoc&sequence=2").Result;
            Assert.Equal("application/rtf", response.Content.Headers.ContentType.MediaType);
            Assert.StartsWith(@"{\rtf1\ansi", response.Content.ReadAsStringAsync().Result);

            var image = api.SignedIn().GetAsync("/api/v1/ResultDocument/31?patient=200&type=ImageDoc&sequence=1").Result;
            Assert.Equal("image/jpeg", image.Content.Headers.ContentType.MediaType);
            Assert.Equal(Data.Jpeg, image.Content.ReadAsByteArrayAsync().Result);

            // A sequence past the document's parts, or a document not in the patient's zip,
            // answers 404.
            Assert.Equal(HttpStatusCode.NotFound, api.SignedIn().GetAsync("/api/v1/ResultDocument/10?patient=200&type=EDoc&sequence=9").Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, api.SignedIn().GetAsync("/api/v1/ResultDocument/77?patient=201&type=EDoc&sequence=1").Result.StatusCode);
        }

        [Fact]
        public void ClientConfigurationNamesTheHostTheClientUsed()
        {
            var client = api.SignedIn();
            // The test server still answers in memory, but the request now names this host, and
            // the configuration is built from it: the path starts with the host, and the HI
            // service URL uses port 5020.
            client.BaseAddress = new Uri("http://practice.example/");
            var body = JObject.Parse(client.GetStringAsync("/api/v1/RenmeraClientConfiguration").Result);
            Assert.StartsWith("practice.example:/", (string)body["SuperplusPath"]);
            Assert.Equal("http://practice.example:5020", (string)body["HiServiceUrl"]);
            Assert.Equal(ApiFixture.DbUser, (string)body["DatabaseUsername"]);
        }

        /// <summary>
        /// Checks that a page is HTML and returns its Base64 data decoded as UTF-8.
        /// </summary>
        private static string Html(JToken page)
        {
            Assert.Equal("text/html", (string)page["MimeType"]);
            return Encoding.UTF8.GetString(Convert.FromBase64String((string)page["Data"]));
        }
    }
}
