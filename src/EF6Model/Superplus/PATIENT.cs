/*
 * Maps the PATIENTS table to the PATIENT class, keyed by a caller-supplied PATIENT_ID. A row holds
 * names, identifiers and card numbers with their expiry dates, contact details, home and mailing
 * addresses, emergency and next-of-kin contacts, and single-character flags. Only the key and the
 * value-type columns are required; every date and number column beside the key is nullable. The
 * one navigation property, LUCONTACTMETHOD, is reached through PREFERREDCONTACTMETHOD.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("PATIENTS")]
    public partial class PATIENT
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int PATIENT_ID { get; set; }

        /// <summary>
        /// PATIENT_CODE holds one character.
        /// </summary>
        [StringLength(1)]
        public string PATIENT_CODE { get; set; }

        /// <summary>
        /// FAMILY_ID is a nullable int with no navigation property.
        /// </summary>
        public int? FAMILY_ID { get; set; }

        /// <summary>
        /// NAME allows 70 characters, while FAMILY_NAME and GIVEN_NAME allow 30 each; nothing in
        /// this class keeps them in step.
        /// </summary>
        [StringLength(70)]
        public string NAME { get; set; }

        /// <summary>
        /// EHEALTHID allows 16 characters, and the two status columns after it are nullable ints
        /// whose values are not defined here.
        /// </summary>
        [StringLength(16)]
        public string EHEALTHID { get; set; }

        public int? EHEALTHID_NUMBER_STATUS { get; set; }

        public int? EHEALTHID_RECORD_STATUS { get; set; }

        /// <summary>
        /// Card and file numbers are stored as text, so leading zeros are kept.
        /// </summary>
        [StringLength(11)]
        public string MEDICARE_NUMBER { get; set; }

        /// <summary>
        /// Each expiry date is nullable and separate from its number; the model does not require
        /// them to be set together.
        /// </summary>
        public DateTime? MEDICARE_NUMBER_EXPIRY { get; set; }

        [StringLength(12)]
        public string PATIENT_HEALTH_CARE_CARD { get; set; }

        public DateTime? PATIENT_HLTH_CARE_CARD_EX_DATE { get; set; }

        [StringLength(12)]
        public string VETERAN_AFFAIRS_NUMBER { get; set; }

        public DateTime? VETERAN_FILE_NUMBER_EXPIRY_DATE { get; set; }

        [StringLength(1)]
        public string ATSI { get; set; }

        [StringLength(30)]
        public string FAMILY_NAME { get; set; }

        [StringLength(30)]
        public string GIVEN_NAME { get; set; }

        [StringLength(1)]
        public string INITIAL { get; set; }

        [StringLength(30)]
        public string POPULAR_NAME { get; set; }

        [StringLength(4)]
        public string TITLE { get; set; }

        [StringLength(1)]
        public string GENDER { get; set; }

        public DateTime? DATE_OF_BIRTH { get; set; }

        /// <summary>
        /// AGE is stored beside DATE_OF_BIRTH, and nothing in this class derives one from the
        /// other.
        /// </summary>
        public int? AGE { get; set; }

        [StringLength(60)]
        public string EMAIL_ADDRESS { get; set; }

        [StringLength(20)]
        public string HOME_PHONE { get; set; }

        [StringLength(20)]
        public string WORK_PHONE { get; set; }

        [StringLength(20)]
        public string MOBILE_PHONE { get; set; }

        /// <summary>
        /// This column is the foreign key used by the LUCONTACTMETHOD navigation at the end of the
        /// class.
        /// </summary>
        public int? PREFERREDCONTACTMETHOD { get; set; }

        [StringLength(30)]
        public string HOME_ADDRESS_LINE_1 { get; set; }

        [StringLength(30)]
        public string HOME_ADDRESS_LINE_2 { get; set; }

        [StringLength(30)]
        public string HOME_SUBURB_TOWN { get; set; }

        /// <summary>
        /// Postcodes are four characters wide, like CLINIC.POSTCODE.
        /// </summary>
        [StringLength(4)]
        public string HOME_POSTCODE { get; set; }

        [StringLength(30)]
        public string MAILING_ADDRESS_LINE_1 { get; set; }

        [StringLength(30)]
        public string MAILING_ADDRESS_LINE_2 { get; set; }

        [StringLength(30)]
        public string MAILING_SUBURB_TOWN { get; set; }

        [StringLength(4)]
        public string MAILING_POSTCODE { get; set; }

        [StringLength(3)]
        public string STATUS_CODE { get; set; }

        [StringLength(40)]
        public string EMERG_CONTACT_NAME { get; set; }

        [StringLength(20)]
        public string EMERG_CONTACT_HOME_PHONE { get; set; }

        [StringLength(20)]
        public string EMERG_CONTACT_WORK_PHONE { get; set; }

        [StringLength(20)]
        public string EMERG_CONTACT_MOBILE_PHONE { get; set; }

        [StringLength(40)]
        public string NOK_NAME { get; set; }

        [StringLength(20)]
        public string NOK_RELATIONSHIP { get; set; }

        [StringLength(20)]
        public string NOK_HOME_PHONE { get; set; }

        [StringLength(20)]
        public string NOK_WORK_PHONE { get; set; }

        [StringLength(20)]
        public string NOK_MOBILE_PHONE { get; set; }

        /// <summary>
        /// These flag columns hold one character each, and the model declares no allowed values for
        /// them.
        /// </summary>
        [StringLength(1)]
        public string SUPPRESS_ACCT_REMINDER { get; set; }

        [StringLength(1)]
        public string PULL_FILE { get; set; }

        [StringLength(1)]
        public string ALLOW_SMS { get; set; }

        [StringLength(1)]
        public string SEND_RECALL { get; set; }

        [StringLength(1)]
        public string PBS_CO_PAYMENT_RELIEF { get; set; }

        [StringLength(1)]
        public string DO_NOT_SEND_SMS { get; set; }

        /// <summary>
        /// ForeignKey makes PREFERREDCONTACTMETHOD the key of this navigation. Since that column is
        /// a nullable int, the relationship is optional and a patient may have no contact method.
        /// </summary>
        [ForeignKey("PREFERREDCONTACTMETHOD")]
        public virtual LUCONTACTMETHOD LUCONTACTMETHOD { get; set; }
    }
}
