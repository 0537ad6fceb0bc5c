/*
 * Maps rows of CRS_EDOCUMENT, keyed by EDOC_ID, with four optional dates.
 * DatabaseGeneratedOption.None means the caller supplies the key.
 */
namespace EF6Model.Clinplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("CRS_EDOCUMENT")]
    public partial class CRS_EDOCUMENT
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int EDOC_ID { get; set; }

        public DateTime? RST_COLLECTED_DATE { get; set; }

        public DateTime? RST_REPORTED_DATE { get; set; }

        public DateTime? RST_REQUESTED_DATE { get; set; }

        public DateTime? RST_RECEIVED_BY_LAB_DATE { get; set; }
    }
}
