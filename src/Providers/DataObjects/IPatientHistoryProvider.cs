/*
 * Declares building a PatientHistory for a patient and a doctor code.
 */
using WelleVia.DataObjects;

namespace WelleVia.Providers.DataObjects
{
    public interface IPatientHistoryProvider
    {
        PatientHistory GetHistoryForPatient(int patientId, string doctorCode);
    }
}
