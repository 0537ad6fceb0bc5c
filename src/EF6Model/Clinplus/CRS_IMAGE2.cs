/*
 * Maps the CRS_IMAGE table under the class name CRS_IMAGE2, with the Table attribute giving the
 * real name. IMAGE_ID is required, while IMAGE_DOC_ID and PAGE_NO are optional.
 */
namespace EF6Model.Clinplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("CRS_IMAGE")]
    public partial class CRS_IMAGE2
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int CRS_IMAGE_ID { get; set; }

        public int? IMAGE_DOC_ID { get; set; }

        public int IMAGE_ID { get; set; }

        public int? PAGE_NO { get; set; }

        public DateTime? DOCUMENT_DATETIME { get; set; }
    }
}
