/*
 * Holds a treating doctor's name parts, home contact details, qualifications and prescriber
 * number, with a list of clinic locations.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelleVia.DataObjects
{
    public class TreatingDoctor
    {
        public string DoctorCode { get; set; }
        public string Title { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string HomeAddressLine1 { get; set; }
        public string HomeAddressLine2 { get; set; }
        public string HomeSuburbTown { get; set; }
        public string HomePostcode { get; set; }
        public string HomePhoneNumber { get; set; }
        public string HomeFaxNumber { get; set; }
        public string MobilePhoneNumber { get; set; }
        public string CompanyName { get; set; }
        public string DoctorTypeDescription { get; set; }
        /// <summary>
        /// Name is a separate field from GivenName and FamilyName; nothing here builds one from the
        /// others.
        /// </summary>
        public string Name { get; set; }
        public string Quals { get; set; }
        public string PrescriberNo { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Not initialised here, so it is null until assigned; each TreatingDoctorLocation repeats
        /// the DoctorCode beside a ClinicCode and ProviderNumber.
        /// </summary>
        public List<TreatingDoctorLocation> TreatingDoctorLocations { get; set; }
    }
}
