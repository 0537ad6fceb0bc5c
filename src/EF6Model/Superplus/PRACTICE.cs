/*
 * Maps one row of the PRACTICE table; EF expects the caller to set PRACTICE_ID, and on save it
 * rejects strings longer than the stated lengths.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("PRACTICE")]
    public partial class PRACTICE
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int PRACTICE_ID { get; set; }

        [StringLength(60)]
        public string PRACTICE_NAME { get; set; }

        [StringLength(64)]
        public string GATEWAY_API_KEY { get; set; }
    }
}
