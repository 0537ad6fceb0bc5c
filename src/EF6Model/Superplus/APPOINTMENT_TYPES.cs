/*
 * Maps APPOINTMENT_TYPES rows, each a caller-keyed id, a description of up to 40 characters and an
 * optional BACKGROUND_COLOUR integer.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("APPOINTMENT_TYPES")]
    public partial class APPOINTMENT_TYPES
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int APPOINTMENT_TYPE_ID { get; set; }

        [StringLength(40)]
        public string DESCRIPTION { get; set; }

        public int? BACKGROUND_COLOUR { get; set; }
    }
}
