/*
 * Declares a lookup of active clinics, optionally narrowed to one clinic code.
 */
using System.Collections.Generic;
using WelleVia.DataObjects;

namespace WelleVia.Providers.DataObjects
{
    public interface IClinicDetailsProvider
    {
        List<ClinicDetails> GetActiveClinics(string clinicCode = null);
    }
}
