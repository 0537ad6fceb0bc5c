/*
 * Gathers a patient's demographics, next appointment, encounters, results and recalls into one
 * object for output, along with the recall record it lists.
 */
using System.Collections.Generic;
using System;

namespace WelleVia.DataObjects
{
    public class PatientHistory
    {
        public int PatientID { get; set; }
        public string FamilyName { get; set; }
        public string GivenName { get; set; }
        public string Gender { get; set; }
        public DateTime? BirthDate { get; set; }
        public int? Age { get; set; }
        public string HomeAddressLine1 { get; set; }
        public string HomeAddressLine2 { get; set; }
        public string HomeSuburb { get; set; }
        public string HomePostcode { get; set; }
        public string HomePhone { get; set; }
        public string MobilePhone { get; set; }
        public Appointment NextAppointment { get; set; }
        /// <summary>
        /// Unlike PatientEncounter.Segments, these lists are not initialised here and stay null
        /// until assigned.
        /// </summary>
        public List<PatientEncounter> Encounters { get; set; }
        public List<ResultSummary> Results { get; set; }
        public List<Recall> Recalls { get; set; }

    }

    public class Recall
    {
        public int Id { get; set; }
        public int PatientId { get; set; }
        public string ClinicCode { get; set; }
        public string DoctorCode { get; set; }
        /// <summary>
        /// These dates are non-nullable, so an unset recall reports DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime CreationDate { get; set; }
        public DateTime MaturityDate { get; set; }
        /// <summary>
        /// RecallTypeId and the RecallType text are carried side by side; nothing here keeps them
        /// in step.
        /// </summary>
        public int RecallTypeId { get; set; }
        public string RecallType { get; set; }
        public string Notes { get; set; }
    }
}
