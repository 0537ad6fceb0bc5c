/*
 * Maps a UNIFIED_APPOINTMENTS row: a patient's booking with a doctor and clinic between
 * START_POINT and END_POINT, with an optional resource, a status code and a type kept both as text
 * and as an optional link.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("UNIFIED_APPOINTMENTS")]
    public partial class UNIFIED_APPOINTMENTS
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int APPOINTMENT_ID { get; set; }

        [StringLength(3)]
        public string DOCTOR_CODE { get; set; }

        public int? RESOURCE_ID { get; set; }

        [StringLength(3)]
        public string CLINIC_CODE { get; set; }

        public DateTime START_POINT { get; set; }

        public DateTime END_POINT { get; set; }

        public int PATIENT_ID { get; set; }

        [StringLength(40)]
        public string TYPE_DESCRIPTION { get; set; }

        public int? APPOINTMENT_TYPE_ID { get; set; }

        [StringLength(2)]
        public string STATUS_CODE { get; set; }

        [StringLength(200)]
        public string NOTES { get; set; }

        /// <summary>
        /// APPOINTMENT_TYPE_ID is nullable, so this is null for an appointment with no type row;
        /// TYPE_DESCRIPTION is a separate column.
        /// </summary>
        [ForeignKey("APPOINTMENT_TYPE_ID")]
        public virtual APPOINTMENT_TYPES APPOINTMENT_TYPES { get; set; }
    }
}
