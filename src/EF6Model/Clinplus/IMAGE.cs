/*
 * Maps IMAGE rows under a caller-supplied IMAGE_ID, with a file extension of up to four characters
 * and an optional PATIENT_ID.
 */
namespace EF6Model.Clinplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("IMAGE")]
    public partial class IMAGE
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int IMAGE_ID { get; set; }

        [StringLength(4)]
        public string FILE_EXTENSION { get; set; }

        public int? PATIENT_ID { get; set; }
    }
}
