/*
 * Maps CLINICAL_HIST_GROUP_ITEMS rows, each keyed by ITEM_ID and holding a required GROUP_ID and
 * an optional SHARED_GROUP_ID.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("CLINICAL_HIST_GROUP_ITEMS")]
    public partial class CLINICAL_HIST_GROUP_ITEMS
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ITEM_ID { get; set; }

        public int GROUP_ID { get; set; }

        public int? SHARED_GROUP_ID { get; set; }
    }
}
