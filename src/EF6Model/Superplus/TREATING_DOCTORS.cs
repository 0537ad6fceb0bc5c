/*
 * Maps a TREATING_DOCTORS row: a doctor's names, home contact details, qualifications, prescriber
 * number and active flag, keyed by a three-character code that other tables store as plain strings
 * rather than navigations.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("TREATING_DOCTORS")]
    public partial class TREATING_DOCTORS
    {
        /// <summary>
        /// A string key gets no database-generated value under EF convention, so the caller
        /// supplies the code; EncounterQuery trims codes before comparing them to this one.
        /// </summary>
        [Key]
        [StringLength(3)]
        public string DOCTOR_CODE { get; set; }

        [StringLength(60)]
        public string NAME { get; set; }

        [StringLength(10)]
        public string TITLE { get; set; }

        [StringLength(30)]
        public string GIVEN_NAME { get; set; }

        [StringLength(30)]
        public string FAMILY_NAME { get; set; }

        [StringLength(30)]
        public string HOME_ADDRESS_LINE_1 { get; set; }

        [StringLength(30)]
        public string HOME_ADDRESS_LINE_2 { get; set; }

        [StringLength(30)]
        public string HOME_SUBURB_TOWN { get; set; }

        /// <summary>
        /// At most four characters; a longer value fails EF validation on save.
        /// </summary>
        [StringLength(4)]
        public string HOME_POSTCODE { get; set; }

        [StringLength(20)]
        public string HOME_PHONE_NUMBER { get; set; }

        [StringLength(20)]
        public string HOME_FAX_NUMBER { get; set; }

        [StringLength(20)]
        public string MOBILE_PHONE_NUMBER { get; set; }

        [StringLength(40)]
        public string DOCTOR_TYPE_DESCRIPTION { get; set; }

        [StringLength(60)]
        public string COMPANY_NAME { get; set; }

        [StringLength(60)]
        public string QUALS { get; set; }

        [StringLength(10)]
        public string PRESCRIBER_NO { get; set; }

        [StringLength(60)]
        public string EMAIL { get; set; }

        [StringLength(1)]
        public string IS_ACTIVE { get; set; }
    }
}
