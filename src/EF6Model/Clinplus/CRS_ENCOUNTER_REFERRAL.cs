/*
 * Maps CRS_ENCOUNTER_REFERRAL rows under a caller-supplied REFERRAL_ID. ENCOUNTER_ID and
 * SEGMENT_ID match CRS_ENCOUNTER_SEGMENT's composite key, but EF is told of no relationship.
 */
namespace EF6Model.Clinplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("CRS_ENCOUNTER_REFERRAL")]
    public partial class CRS_ENCOUNTER_REFERRAL
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int REFERRAL_ID { get; set; }

        public int ENCOUNTER_ID { get; set; }

        public int SEGMENT_ID { get; set; }

        /// <summary>
        /// EF6 checks StringLength when saving, so a 61-character RECIPIENT fails validation.
        /// </summary>
        [StringLength(60)]
        public string RECIPIENT { get; set; }

        [StringLength(20)]
        public string REFERRAL_TYPE { get; set; }

        [StringLength(100)]
        public string PATH_TEST { get; set; }

        [StringLength(100)]
        public string RAD_TEXT { get; set; }
    }
}
