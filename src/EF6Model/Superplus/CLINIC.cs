/*
 * Maps the CLINICS table to the CLINIC class, which holds a clinic's name, type, address, phone
 * numbers, opening time and active flag.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("CLINICS")]
    public partial class CLINIC
    {
        /// <summary>
        /// EF6 does not treat a string key as generated by the database, so callers set the
        /// three-character code themselves.
        /// </summary>
        [Key]
        [StringLength(3)]
        public string CLINIC_CODE { get; set; }

        [StringLength(40)]
        public string CLINIC_NAME { get; set; }

        [StringLength(20)]
        public string CLINIC_TYPE { get; set; }

        [StringLength(30)]
        public string ADDRESS_LINE_1 { get; set; }

        [StringLength(30)]
        public string ADDRESS_LINE_2 { get; set; }

        /// <summary>
        /// POSTCODE is four characters wide, as are the PATIENT postcodes.
        /// </summary>
        [StringLength(4)]
        public string POSTCODE { get; set; }

        [StringLength(30)]
        public string SUBURB_TOWN { get; set; }

        [StringLength(20)]
        public string PHONE_NUMBER_1 { get; set; }

        [StringLength(20)]
        public string PHONE_NUMBER_2 { get; set; }

        [StringLength(20)]
        public string PHONE_NUMBER_3 { get; set; }

        [StringLength(20)]
        public string FAX_NUMBER { get; set; }

        public DateTime? OPENING_TIME { get; set; }

        /// <summary>
        /// ISACTIVE holds one character; the model declares no allowed values.
        /// </summary>
        [StringLength(1)]
        public string ISACTIVE { get; set; }
    }
}
