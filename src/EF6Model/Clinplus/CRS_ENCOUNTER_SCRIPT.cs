/*
 * Maps CRS_ENCOUNTER_SCRIPT rows under a caller-supplied SCRIPT_ID, linked to an encounter segment
 * only through the plain ENCOUNTER_ID and SEGMENT_ID columns.
 */
namespace EF6Model.Clinplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("CRS_ENCOUNTER_SCRIPT")]
    public partial class CRS_ENCOUNTER_SCRIPT
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int SCRIPT_ID { get; set; }

        public int ENCOUNTER_ID { get; set; }

        public int SEGMENT_ID { get; set; }

        [StringLength(100)]
        public string DESCRIPTION { get; set; }

        [StringLength(100)]
        public string DOSAGE { get; set; }
    }
}
