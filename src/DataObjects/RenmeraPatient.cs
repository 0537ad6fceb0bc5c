/*
 * Holds a patient record whose properties carry DbField attributes naming their database columns,
 * and serves as a search template. GetSearchParameters takes URL query pairs and looks each key up
 * in a mapping built by CreateFHIRtoDatabaseMapping. It sets every mapped property from the string
 * value through SetPropertyWithString and returns how many properties it set. PatientController
 * depends on that count to reject searches that carry no usable criteria.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

// Setting up mapping of data object to database tables
using Attributes = System.ComponentModel.DataAnnotations.Schema;

namespace WelleVia.DataObjects
{
    public class RenmeraPatient
    {
        /// <summary>
        /// Every value-type property is nullable, so a freshly created instance has all fields null
        /// until something sets them.
        /// </summary>
        [DbField("PATIENT_ID")]
        public int? Id { get; set; }

        [DbField("EHEALTHID")]
        public string Ihi { get; set; }

        [DbField("EHEALTHID_NUMBER_STATUS")]
        public int? IhiNumberStatus { get; set; }

        [DbField("EHEALTHID_RECORD_STATUS")]
        public int? IhiRecordStatus { get; set; }

        [DbField("MEDICARE_NUMBER")]
        public string MedicareNumber { get; set; }

        [DbField("MEDICARE_NUMBER_EXPIRY")]
        public DateTime? MedicareNumberExpiry { get; set; }

        [DbField("PATIENT_HEALTH_CARE_CARD")]
        public string HealthCareCard { get; set; }

        [DbField("PATIENT_HLTH_CARE_CARD_EX_DATE")]
        public DateTime? HealthCareCardExpiry { get; set; }

        [DbField("VETERAN_AFFAIRS_NUMBER")]
        public string DvaNumber { get; set; }

        [DbField("VETERAN_FILE_NUMBER_EXPIRY_DATE")]
        public DateTime? DvaNumberExpiry { get; set; }

        [DbField("ATSI")]
        public string AtsiStatus { get; set; }

        [DbField("FAMILY_NAME")]
        public string FamilyName { get; set; }

        [DbField("GIVEN_NAME")]
        public string GivenName { get; set; }

        [DbField("INITIAL")]
        public string Initial { get; set; }

        [DbField("POPULAR_NAME")]
        public string PopularName { get; set; }

        [DbField("TITLE")]
        public string Title { get; set; }

        [DbField("GENDER")]
        public string Gender { get; set; }

        [DbField("DATE_OF_BIRTH")]
        public DateTime? BirthDate { get; set; }

        [DbField("AGE")]
        public int? Age { get; set; }

        [DbField("EMAIL_ADDRESS")]
        public string Email { get; set; }

        [DbField("HOME_PHONE")]
        public string HomePhone { get; set; }

        [DbField("WORK_PHONE")]
        public string WorkPhone { get; set; }

        [DbField("MOBILE_PHONE")]
        public string MobilePhone { get; set; }

        /// <summary>
        /// This is the only property with no DbField attribute, so no column is named for it.
        /// </summary>
        public string PreferredContact { get; set; }

        [DbField("HOME_ADDRESS_LINE_1")]
        public string HomeAddressLine1 { get; set; }

        [DbField("HOME_ADDRESS_LINE_2")]
        public string HomeAddressLine2 { get; set; }

        [DbField("HOME_SUBURB_TOWN")]
        public string HomeSuburb { get; set; }

        [DbField("HOME_POSTCODE")]
        public string HomePostcode { get; set; }

        [DbField("MAILING_ADDRESS_LINE_1")]
        public string MailingAddressLine1 { get; set; }

        [DbField("MAILING_ADDRESS_LINE_2")]
        public string MailingAddressLine2 { get; set; }

        [DbField("MAILING_SUBURB_TOWN")]
        public string MailingSuburb { get; set; }

        [DbField("MAILING_POSTCODE")]
        public string MailingPostcode { get; set; }

        [DbField("STATUS_CODE")]
        public string StatusCode { get; set; }

        [DbField("EMERG_CONTACT_NAME")]
        public string EmergencyContactName { get; set; }

        [DbField("EMERG_CONTACT_HOME_PHONE")]
        public string EmergencyContactHomePhone { get; set; }

        [DbField("EMERG_CONTACT_WORK_PHONE")]
        public string EmergencyContactWorkPhone { get; set; }

        [DbField("EMERG_CONTACT_MOBILE_PHONE")]
        public string EmergencyContactMobilePhone { get; set; }

        [DbField("NOK_NAME")]
        public string NextOfKin { get; set; }

        [DbField("NOK_RELATIONSHIP")]
        public string NextOfKinRelationship { get; set; }

        [DbField("NOK_HOME_PHONE")]
        public string NextOfKinHomePhone { get; set; }

        [DbField("NOK_WORK_PHONE")]
        public string NextOfKinWorkPhone { get; set; }

        [DbField("NOK_MOBILE_PHONE")]
        public string NextOfKinMobilePhone { get; set; }

        /// <summary>
        /// The count is of properties set, not of keys matched. A blank value sets and counts
        /// nothing for its key.
        /// </summary>
        public int GetSearchParameters(Dictionary<string,string> SearchParams)
        {
            // This routine takes an input dictionary of search parameters from the URL and populates the main object.
            SearchMapping SearchTypeToPropertyMappings = CreateFHIRtoDatabaseMapping();
            int ValidSearchParamsCount = 0;

            // FHIR to DB is many to many, so one search key may set several properties
            foreach (var PassedParam in SearchParams)
            {
                // A key with no entry in the mapping is skipped without being counted.
                if (SearchTypeToPropertyMappings.ContainsKey(PassedParam.Key))
                {
                    foreach (var ValidSearch in SearchTypeToPropertyMappings[PassedParam.Key])
                    {
                        // The blank check sits inside the inner loop, so a blank value skips all
                        // of a key's properties. A non-blank phone sets HomePhone, WorkPhone and
                        // MobilePhone and adds 3.
                        if (!string.IsNullOrWhiteSpace(PassedParam.Value))
                        {
                            // Turning the string into the property's type, such as an int for Id
                            // or a date for BirthDate, is left to SetPropertyWithString.
                            this.SetPropertyWithString(ValidSearch, PassedParam.Value);
                            ValidSearchParamsCount++;
                        }
                    }
                }
            }
            return ValidSearchParamsCount;
        }

        /// <summary>
        /// A fresh mapping is built on every call. Because the loop above reads every property
        /// listed under one key, SearchMapping must keep all values added for the same key, as
        /// phone shows.
        /// </summary>
        private SearchMapping CreateFHIRtoDatabaseMapping()
        {
            SearchMapping FHIRtoDBmapping = new SearchMapping();
            // _id maps to Id, so ?_id=2165 searches on the patient id; the other keys map
            // one-to-one apart from phone.
            FHIRtoDBmapping.Add("_id", "Id");
            FHIRtoDBmapping.Add("family", "FamilyName");
            FHIRtoDBmapping.Add("given", "GivenName");
            FHIRtoDBmapping.Add("gender", "Gender");
            FHIRtoDBmapping.Add("email", "Email");
            // These three lines give phone three targets, so one phone value fills all three phone
            // properties of the template.
            FHIRtoDBmapping.Add("phone", "HomePhone");
            FHIRtoDBmapping.Add("phone", "WorkPhone");
            FHIRtoDBmapping.Add("phone", "MobilePhone");
            FHIRtoDBmapping.Add("birthdate", "BirthDate");
            FHIRtoDBmapping.Add("medicare", "MedicareNumber");
            FHIRtoDBmapping.Add("ihi", "Ihi");
            FHIRtoDBmapping.Add("dva", "DvaNumber");
            FHIRtoDBmapping.Add("healthcare", "HealthCareCard");

            return FHIRtoDBmapping;
        }
    }
}
