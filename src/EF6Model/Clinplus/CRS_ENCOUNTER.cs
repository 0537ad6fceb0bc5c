/*
 * Maps CRS_ENCOUNTER rows under a caller-supplied ENCOUNTER_ID. PATIENT_ID and START_DATETIME are
 * required, while DURATION and GROUP_ID are nullable.
 */
namespace EF6Model.Clinplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("CRS_ENCOUNTER")]
    public partial class CRS_ENCOUNTER
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ENCOUNTER_ID { get; set; }

        public int PATIENT_ID { get; set; }

        /// <summary>
        /// DOCTOR_CODE is at most three characters wide, like the doctor codes in the Superplus
        /// tables.
        /// </summary>
        [StringLength(3)]
        public string DOCTOR_CODE { get; set; }

        public DateTime START_DATETIME { get; set; }

        public DateTime? DURATION { get; set; }

        public int? GROUP_ID { get; set; }
    }
}
