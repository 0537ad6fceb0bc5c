/*
 * Maps LIC_DATABASE rows, keyed by DATABASEID, each with a required STATS_DATE.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("LIC_DATABASE")]
    public partial class LIC_DATABASE
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int DATABASEID { get; set; }

        public DateTime STATS_DATE { get; set; }
    }
}
