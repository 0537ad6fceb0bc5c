/*
 * Bundles a doctor's identity with appointment and result lists and their counts; the counts are
 * set separately and are not derived from the lists here.
 */
using System.Collections.Generic;



namespace WelleVia.DataObjects
{
    public class DoctorDashboard
    {
        public string DoctorCode { get; set; }
        public string DoctorName { get; set; }
        public string PracticeName { get; set; }
        public int AppointmentCount { get; set; }
        public int ResultCount { get; set; }
        public List<Appointment> Appointments { get; set; }
        public List<ResultSummary> Results { get; set; }
    }
}
