/*
 * Maps CRS_REF_RESULT rows under a caller-supplied RESULT_ID, with optional links, status fields,
 * assignment and dates.
 */
namespace EF6Model.Clinplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("CRS_REF_RESULT")]
    public partial class CRS_REF_RESULT
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int RESULT_ID { get; set; }

        /// <summary>
        /// The patient, e-document and image-document links are nullable ints with no navigation
        /// properties, so any join on them must be written in the query itself.
        /// </summary>
        public int? PATIENT_ID { get; set; }

        public int? EDOC_ID { get; set; }

        public int? IMAGE_DOC_ID { get; set; }

        public int? RESULT_STATUS { get; set; }

        public int? RESULT_PRIORITY { get; set; }

        /// <summary>
        /// INTERIM_FLAG holds one character.
        /// </summary>
        [StringLength(1)]
        public string INTERIM_FLAG { get; set; }

        /// <summary>
        /// Assigned user and role are at most 30 characters wide, the same width as INTRAMAIL's
        /// SENDER and RECIPIENT.
        /// </summary>
        [StringLength(30)]
        public string ASSIGNED_TO_USER { get; set; }

        [StringLength(30)]
        public string ASSIGNED_TO_ROLE { get; set; }

        [StringLength(100)]
        public string DESCRIPTION { get; set; }

        public DateTime? SAVED_DATETIME { get; set; }

        public DateTime? DOCUMENT_DATETIME { get; set; }
    }
}
