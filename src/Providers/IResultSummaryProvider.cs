/*
 * Declares paged result summaries for a doctor code or for a patient, where take defaults to 10.
 * It also declares the total result count for each.
 */
using System.Collections.Generic;
using WelleVia.DataObjects;

namespace WelleVia.Providers
{
    public interface IResultSummaryProvider
    {
        List<ResultSummary> GetCurrentResultSummariesForDoctor(string doctorCode, int? from, int take = 10);
        List<ResultSummary> GetCurrentResultSummariesForPatient(int patientId, int? from, int take = 10);

        int GetDoctorResultCount(string doctorCode);
        int GetPatientResultCount(int patientId);
    }
}
