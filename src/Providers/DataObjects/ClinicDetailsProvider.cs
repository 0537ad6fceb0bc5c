/*
 * Looks up active clinics through the injected clinic query, upper-casing any non-empty clinic
 * code first so the lookup is always given one letter case.
 */
using System;
using System.Collections.Generic;
using WelleVia.DataObjects;
using WelleVia.Providers.Database;

namespace WelleVia.Providers.DataObjects
{
    public class ClinicDetailsProvider : IClinicDetailsProvider
    {
        private readonly IClinicQuery clinicQuery;

        public ClinicDetailsProvider(IClinicQuery clinicQuery)
        {
            this.clinicQuery = clinicQuery ?? throw new ArgumentNullException(nameof(clinicQuery));
        }

        public List<ClinicDetails> GetActiveClinics(string clinicCode = null)
        {
            // A null or empty code is passed on unchanged, so the query receives it exactly as
            // given.
            if (String.IsNullOrEmpty(clinicCode))
            {
                return clinicQuery.GetActiveClinics(clinicCode);
            }
            else
            {
                return clinicQuery.GetActiveClinics(clinicCode.ToUpper());
            }
        }
    }
}
