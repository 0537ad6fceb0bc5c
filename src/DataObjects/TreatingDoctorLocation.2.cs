namespace WelleVia.DataObjects
{
    /// <summary>
    /// Pairs a doctor code with a clinic code and the provider number used at that clinic.
    /// </summary>
    public class TreatingDoctorLocation
    {
        public string DoctorCode { get; set; }
        public string ClinicCode { get; set; }
        public string ProviderNumber { get; set; }
    }
}
