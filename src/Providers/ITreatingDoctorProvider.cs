/*
 * Declares a lookup that returns a list of treating doctor details for an Id.
 */
using System.Collections.Generic;
using WelleVia.DataObjects;

namespace WelleVia.Providers
{
    public interface ITreatingDoctorProvider
    {
        List<TreatingDoctor> GetTreatingDoctorDetails(string Id);
    }
}
