/*
 * Identifies one stored document by document id, patient id and sequence, with its file type as
 * text.
 */
namespace WelleVia.DataObjects
{
    public class BlobSummary
    {
        public int DocumentID { get; set; }
        public int PatientID { get; set; }
        public int DocumentSequence { get; set; }
        public string FileType { get; set; }
    }
}
