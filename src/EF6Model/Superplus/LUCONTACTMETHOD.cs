/*
 * Maps LUCONTACTMETHOD rows, each a caller-keyed ID with a description of up to 30 characters.
 * PATIENT refers to them through PREFERREDCONTACTMETHOD.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("LUCONTACTMETHOD")]
    public partial class LUCONTACTMETHOD
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ID { get; set; }

        [StringLength(30)]
        public string DESCRIPTION { get; set; }
    }
}
