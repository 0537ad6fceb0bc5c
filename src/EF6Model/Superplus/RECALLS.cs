/*
 * Maps a RECALLS row: a patient's recall with clinic and doctor codes, creation and maturity dates
 * and notes, tied to its type through RECALL_TYPE_ID.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("RECALLS")]
    public partial class RECALLS
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int RECALL_ID { get; set; }

        public int PATIENT_ID { get; set; }

        [StringLength(3)]
        public string CLINIC_CODE { get; set; }

        [StringLength(3)]
        public string DOCTOR_CODE { get; set; }

        public DateTime CREATION_DATE { get; set; }

        public DateTime MATURITY_DATE { get; set; }

        public int RECALL_TYPE_ID { get; set; }

        [StringLength(200)]
        public string NOTES { get; set; }

        [StringLength(1)]
        public string ON_GOING { get; set; }

        /// <summary>
        /// EF loads this from the RECALL_TYPES row whose key equals RECALL_TYPE_ID; that column is
        /// a non-nullable int, so every recall must point at a type.
        /// </summary>
        [ForeignKey("RECALL_TYPE_ID")]
        public virtual RECALL_TYPES RECALL_TYPES { get; set; }
    }
}
