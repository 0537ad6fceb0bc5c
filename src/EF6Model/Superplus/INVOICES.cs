/*
 * Maps INVOICES rows: a caller-keyed invoice with a required date and a treating doctor code of up
 * to three characters.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("INVOICES")]
    public partial class INVOICES
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int INVOICE_ID { get; set; }

        [StringLength(3)]
        public string TREATING_DOCTOR_CODE { get; set; }

        public DateTime INVOICE_DATE { get; set; }
    }
}
