/*
 * Declares paged recall lists for a patient, with and without a take argument.
 */
using System.Collections.Generic;
using WelleVia.DataObjects;

namespace WelleVia.Providers.DataObjects
{
    public interface IRecallProvider
    {
        List<Recall> GetRecallsForPatient(int patientId, int? from, int take);
        List<Recall> GetRecallsForPatient(int patientId, int? from);
    }
}
