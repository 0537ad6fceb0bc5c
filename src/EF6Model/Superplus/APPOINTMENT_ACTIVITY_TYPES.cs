/*
 * Maps APPOINTMENT_ACTIVITY_TYPES rows, each a caller-keyed id and a description. DAILY_SCHEDULES
 * refers to them through ACTIVITY_TYPE_ID.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("APPOINTMENT_ACTIVITY_TYPES")]
    public partial class APPOINTMENT_ACTIVITY_TYPES
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ACTIVITY_TYPE_ID { get; set; }

        [StringLength(40)]
        public string DESCRIPTION { get; set; }
    }
}
