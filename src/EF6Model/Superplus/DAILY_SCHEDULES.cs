/*
 * Maps DAILY_SCHEDULES rows, each a time range with an interval on one day of a schedule. Each row
 * links to its SCHEDULE and to its APPOINTMENT_ACTIVITY_TYPES entry.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("DAILY_SCHEDULES")]
    public partial class DAILY_SCHEDULES
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int DAILY_SCHEDULE_ID { get; set; }

        public int SCHEDULE_ID { get; set; }

        public int DAY_ID { get; set; }

        public DateTime START_TIME { get; set; }

        public DateTime END_TIME { get; set; }

        public int INTERVAL { get; set; }

        public int ACTIVITY_TYPE_ID { get; set; }

        /// <summary>
        /// ForeignKey binds this navigation to SCHEDULE_ID; because that column is a non-nullable
        /// int, EF6 treats the relationship as required.
        /// </summary>
        [ForeignKey("SCHEDULE_ID")]
        public virtual SCHEDULE SCHEDULE { get; set; }

        /// <summary>
        /// ACTIVITY_TYPE_ID is likewise non-nullable, so every row must point at an existing
        /// activity type.
        /// </summary>
        [ForeignKey("ACTIVITY_TYPE_ID")]
        public virtual APPOINTMENT_ACTIVITY_TYPES APPOINTMENT_ACTIVITY_TYPES { get; set; }
    }
}
