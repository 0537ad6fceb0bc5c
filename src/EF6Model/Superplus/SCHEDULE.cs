/*
 * Maps the SCHEDULES table, though the class name is singular, to a doctor-and-clinic schedule
 * with a begin date, an optional end date, a repeat count and its daily entries.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("SCHEDULES")]
    public partial class SCHEDULE
    {
        public SCHEDULE()
        {
            DAILY_SCHEDULES = new HashSet<DAILY_SCHEDULES>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int SCHEDULE_ID { get; set; }

        [StringLength(3)]
        public string DOCTOR_CODE { get; set; }

        [StringLength(3)]
        public string CLINIC_CODE { get; set; }

        public DateTime BEGIN_DATE { get; set; }

        /// <summary>
        /// Nullable, unlike BEGIN_DATE, so a schedule may have no end date.
        /// </summary>
        public DateTime? END_DATE { get; set; }

        public int DAYS_TO_REPEAT { get; set; }

        public virtual ICollection<DAILY_SCHEDULES> DAILY_SCHEDULES { get; set; }
    }
}
