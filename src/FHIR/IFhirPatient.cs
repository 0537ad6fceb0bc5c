/*
 * Declares the conversion of a RenmeraPatient into an Hl7.Fhir Patient resource.
 */
using WelleVia.DataObjects;

namespace WelleVia.FHIR
{
    public interface IFhirPatient
    {
        Hl7.Fhir.Model.Patient RenmeraToFhir(RenmeraPatient Pat);
    }
}
