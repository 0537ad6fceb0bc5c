/*
 * Summarises one result for output, with its patient, dates, status and document kind. The
 * serialised DocumentType is derived from two hidden document ids whenever either one is set.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace WelleVia.DataObjects
{
    public class ResultSummary
    {
        private int? _edocId;
        private int? _imageDocID;

        public int ResultID { get; set; }

        //This is needed to reverse foreign key the Full Patient Object.
        [JsonIgnore]
        public int? PatientID { get; set; }

        public RenmeraPatient Patient {get; set;}

        public string Description { get; set; }

        /// <summary>
        /// Written as "EDoc" or "ImageDoc".
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public BlobFile.BlobFileType DocumentType { get; set; }

        /// <summary>
        /// Setting either id reruns UpdateDocumentTypeID, so ImageDocID and EdocID can be assigned
        /// in any order.
        /// </summary>
        [JsonIgnore]
        public int? EdocID
        {
            get
            {
                return _edocId;
            }
            set
            {
                _edocId = value;
                UpdateDocumentTypeID();
            }
        }

        [JsonIgnore]
        public int? ImageDocID
        {
            get
            {
                return _imageDocID;
            }
            set
            {
                _imageDocID = value;
                UpdateDocumentTypeID();
            }
        }

        public int? Status { get; set; }
        public int? Priority { get; set; }
        public string InterimFlag { get; set; }
        public string AssignedUser { get; set; }
        public DateTime? CollectedDate { get; set; }
        public DateTime? ReportedDate { get; set; }
        public DateTime? RequestedDate { get; set; }
        public DateTime? RecievedByLabDate { get; set; }
        public DateTime? DocumentDate { get; set; }

        /// <summary>
        /// ImageDocID outranks EdocID, so with both set the type is ImageDoc. With both null,
        /// DocumentType keeps its current value, which for a new object is EDoc, the enum's zero
        /// value. Example: ImageDocID null and EdocID 7 give EDoc.
        /// </summary>
        private void UpdateDocumentTypeID()
        {
            if (ImageDocID != null) {
                DocumentType = BlobFile.BlobFileType.ImageDoc;
            }
            else if (EdocID != null)
            {
                DocumentType = BlobFile.BlobFileType.EDoc;
            }           
        }
    }
}
