/*
 * Declares conversion of a FHIR Patient into a RenmeraPatient, handing back an OperationOutcome
 * through an out parameter.
 */
using Hl7.Fhir.Model;
using WelleVia.DataObjects;

namespace WelleVia.Providers
{
    public interface IRenmeraPatientConverter
    {
        RenmeraPatient ConvertFromFhir(Patient InputPat, out OperationOutcome Outcome);
    }
}
