using WelleVia.DataObjects;

namespace WelleVia.Providers
{
    /// <summary>
    /// Creates a new RenmeraPatient to be filled in before it is inserted.
    /// </summary>
    public interface IRenmeraPatientFactory
    {
        RenmeraPatient CreatePatient();
    }
}
