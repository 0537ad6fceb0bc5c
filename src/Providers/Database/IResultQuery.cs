/*
 * Declares result summary queries, either for a user with a list of roles or for one patient. They
 * are paged by an optional starting position and a take count, with matching count and existence
 * checks.
 */
using System.Collections.Generic;
using System.Linq;
using WelleVia.DataObjects;

namespace WelleVia.Providers.Database
{
    public interface IResultQuery
    {

        List<ResultSummary> GetResultSummary(string userName, List<string> roles, int? from, int take);

        List<ResultSummary> GetResultSummaryForPatient(int patientId, int? from, int take);

        int GetDoctorResultCount(string userName, List<string> roles);

        int GetPatientResultCount(int patientId);

        bool PatientHasResults(int patientId);


    }
}
