/*
 * Maps INTRAMAIL rows: caller-keyed messages from a sender to a recipient, with a subject, a body,
 * a creation time and state flags.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("INTRAMAIL")]
    public partial class INTRAMAIL
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int INTRAMAIL_ID { get; set; }

        [StringLength(30)]
        public string SENDER { get; set; }

        [StringLength(30)]
        public string RECIPIENT { get; set; }

        [StringLength(100)]
        public string SUBJECT { get; set; }

        /// <summary>
        /// MESSAGE allows up to 4000 characters, while SUBJECT allows 100.
        /// </summary>
        [StringLength(4000)]
        public string MESSAGE { get; set; }

        public DateTime? CREATION_TIME { get; set; }

        /// <summary>
        /// IS_READ, IN_PATIENT_HISTORY and IS_DELETED each hold one character; the model declares
        /// no allowed values.
        /// </summary>
        [StringLength(1)]
        public string IS_READ { get; set; }

        /// <summary>
        /// The patient link is a nullable int without a navigation property.
        /// </summary>
        public int? LINKED_PATIENT_ID { get; set; }

        [StringLength(1)]
        public string IN_PATIENT_HISTORY { get; set; }

        [StringLength(1)]
        public string IS_DELETED { get; set; }
    }
}
