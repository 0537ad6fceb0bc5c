/*
 * Maps DOCTOR_SCHEDULE_EXCLUSIONS rows: a caller-keyed period, with required start and end dates,
 * for a doctor and clinic code.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("DOCTOR_SCHEDULE_EXCLUSIONS")]
    public partial class DOCTOR_SCHEDULE_EXCLUSIONS
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int EXCLUSION_ID { get; set; }

        /// <summary>
        /// Both codes are three characters wide, matching CRS_ENCOUNTER.DOCTOR_CODE and CLINIC's
        /// key, but no navigation properties are declared.
        /// </summary>
        [StringLength(3)]
        public string DOCTOR_CODE { get; set; }

        [StringLength(3)]
        public string CLINIC_CODE { get; set; }

        public DateTime START_DATE { get; set; }

        public DateTime END_DATE { get; set; }
    }
}
