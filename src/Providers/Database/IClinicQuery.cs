using System.Collections.Generic;
using WelleVia.DataObjects;

namespace WelleVia.Providers.Database
{
    /// <summary>
    /// Passing null or "***" returns all active clinics rather than one.
    /// </summary>
    public interface IClinicQuery
    {
        /// <summary>
        /// Gets the active clinic associated with the provided clinic code.
        /// </summary>
        /// <returns>The active clinics.</returns>
        /// <param name="clinicCode">Three char Clinic code, or 3 * for wildcard</param>
        List<ClinicDetails> GetActiveClinics(string clinicCode = null);
    }
}
