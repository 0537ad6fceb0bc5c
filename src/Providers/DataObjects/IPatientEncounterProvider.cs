/*
 * Declares paged encounter lists for a patient and doctor code, with and without a take argument.
 */
using System.Collections.Generic;
using WelleVia.DataObjects;

namespace WelleVia.Providers.DataObjects
{
    public interface IPatientEncounterProvider
    {
        List<PatientEncounter> GetPatientEncounters(int patientId, string doctorCode, int? from, int take);
        List<PatientEncounter> GetPatientEncounters(int patientId, string doctorCode, int? from);
    }
}
