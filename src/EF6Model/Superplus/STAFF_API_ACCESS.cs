/*
 * Maps STAFF_API_ACCESS, which ties an API key, one-time-code fields and disable and link dates to
 * one STAFF row.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("STAFF_API_ACCESS")]
    public partial class STAFF_API_ACCESS
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int STAFF_API_ACCESS_ID { get; set; }

        public int STAFF_ID { get; set; }

        [StringLength(64)]
        public string API_KEY { get; set; }

        public DateTime? DATE_DISABLED { get; set; }

        [StringLength(1)]
        public string OTP_REQUIRED { get; set; }

        [StringLength(6)]
        public string OTP_CODE { get; set; }

        public DateTime? OTP_EXPIRY { get; set; }

        public DateTime? DATE_LINKED { get; set; }

        /// <summary>
        /// Loaded from the STAFF row whose STAFF_ID matches; the column is non-nullable, so each
        /// access row belongs to a staff member.
        /// </summary>
        [ForeignKey("STAFF_ID")]
        public virtual STAFF STAFF { get; set; }
    }
}
