/*
 * Describes one document page by number, document id and MIME type, with PatientID kept out of
 * JSON; ZedDocData carries a similar page reference in which every field is nullable.
 */
using Newtonsoft.Json;

namespace WelleVia.DataObjects
{
    public class ResultPage
    {
        [JsonIgnore]
        public int? PatientID { get; set; }
        public int PageNo { get; set; }
        public int DocumentID { get; set; }
        public string MimeType { get; set; }
    }

    public class ZedDocData
    {
        public int? Id { get; set; }
        public int? ImageDocID { get; set; }
        public int? PageNo { get; set; }
        public string FileExtension { get; set; }
        public int? PatientId { get; set; }
    }
}
