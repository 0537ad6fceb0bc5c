/*
 * Assembles a patient's history summary: the base record from the patient query, then the next
 * appointment plus encounters, results and recalls from the other providers and queries, with the
 * value 5 passed for each of the last three.
 */
using Microsoft.Extensions.Logging;
using WelleVia.DataObjects;
using WelleVia.Providers.Database;

namespace WelleVia.Providers.DataObjects
{
    public class PatientHistoryProvider : IPatientHistoryProvider
    {
        private readonly IPatientQuery patientQuery;
        private readonly IAppointmentProvider appointmentProvider;
        private readonly IResultSummaryProvider resultSummaryProvider;
        private readonly IPatientEncounterProvider patientEncounterProvider;
        private readonly ILogger<PatientHistoryProvider> log;

        public PatientHistoryProvider(IPatientQuery patientQuery, IAppointmentProvider appointmentProvider, IResultSummaryProvider resultSummaryProvider, IPatientEncounterProvider patientEncounterProvider, ILogger<PatientHistoryProvider> log)
        {
            this.patientQuery = patientQuery;
            this.appointmentProvider = appointmentProvider;
            this.resultSummaryProvider = resultSummaryProvider;
            this.patientEncounterProvider = patientEncounterProvider;
            this.log = log;
        }

        public PatientHistory GetHistoryForPatient(int patientId, string doctorCode)
        {
            log.LogDebug("Getting history summary for patient: {0}, requested by Dr: {1}", patientId, doctorCode);
            PatientHistory history = patientQuery.GetPatientHistoryFromID(patientId);
            // When no patient record exists, null is returned and none of the dependent lookups
            // run.
            if (history != null)
            {
                log.LogDebug("populating next appointment and most recent 5: encounters, results and recalls");
                history.NextAppointment = appointmentProvider.GetNextAppointmentForPatient(patientId);
                // Only the encounter lookup receives the doctor code, so it alone is scoped to the
                // doctor's groups; with PatientEncounterProvider an invalid code gives an empty
                // list rather than failing the whole history.
                history.Encounters = patientEncounterProvider.GetPatientEncounters(patientId, doctorCode, null, 5);
                history.Results = resultSummaryProvider.GetCurrentResultSummariesForPatient(patientId, null, 5);
                history.Recalls = patientQuery.GetRecallsForPatient(patientId, null, 5);
            }
            return history;
        }
    }
}
