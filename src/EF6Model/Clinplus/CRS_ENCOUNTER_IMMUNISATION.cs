/*
 * Maps CRS_ENCOUNTER_IMMUNISATION rows under a caller-supplied IMMUNISATION_ID. ENCOUNTER_ID and
 * SEGMENT_ID form the same pair that keys CRS_ENCOUNTER_SEGMENT, though no navigation property
 * links the two.
 */
namespace EF6Model.Clinplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("CRS_ENCOUNTER_IMMUNISATION")]
    public partial class CRS_ENCOUNTER_IMMUNISATION
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int IMMUNISATION_ID { get; set; }

        public int ENCOUNTER_ID { get; set; }

        public int SEGMENT_ID { get; set; }

        [StringLength(100)]
        public string DESCRIPTION { get; set; }

        public int? DOSE { get; set; }

        [StringLength(200)]
        public string NOTES { get; set; }
    }
}
