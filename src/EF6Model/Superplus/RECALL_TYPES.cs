/*
 * Maps the RECALL_TYPES lookup table that RECALLS.RECALL_TYPE_ID refers to; its key is set by the
 * caller, not the database.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("RECALL_TYPES")]
    public partial class RECALL_TYPES
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int RECALL_TYPE_ID { get; set; }

        [StringLength(40)]
        public string RECALL_TYPE_DESCRIPTION { get; set; }
    }
}
