/*
 * Links a doctor code to a clinic code with a provider number and location text.
 */
using Newtonsoft.Json;

namespace WelleVia.DataObjects
{
    public class TreatingDoctorLocation
    {
        public string LocationDescription { get; set; }

        public string DoctorCode { get; set; }
        public string ClinicCode { get; set; }
        public string ProviderNumber { get; set; }
    }
}
