/*
 * Maps CRS_ENCOUNTER_SEGMENT rows, each identified by an encounter and a segment number, with
 * one-character SEGMENT_TYPE and text fields.
 */
namespace EF6Model.Clinplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("CRS_ENCOUNTER_SEGMENT")]
    public partial class CRS_ENCOUNTER_SEGMENT
    {
        /// <summary>
        /// The key is the pair ENCOUNTER_ID and SEGMENT_ID. Column Order fixes their sequence,
        /// which EF6 needs for a composite key, so Find takes the encounter id first and then the
        /// segment id.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ENCOUNTER_ID { get; set; }

        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int SEGMENT_ID { get; set; }

        [StringLength(1)]
        public string SEGMENT_TYPE { get; set; }

        [StringLength(100)]
        public string PROBLEM_TEXT { get; set; }

        [StringLength(100)]
        public string RFE_TEXT { get; set; }

        [StringLength(100)]
        public string ALLERGY_TEXT { get; set; }

        /// <summary>
        /// NOTES allows 4000 characters, far more than the 100 allowed in each other text field.
        /// </summary>
        [StringLength(4000)]
        public string NOTES { get; set; }
    }
}
