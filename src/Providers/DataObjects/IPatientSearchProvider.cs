/*
 * Declares a paged patient search from a search string, taking ten by default.
 */
using System.Collections.Generic;
using WelleVia.DataObjects;

namespace WelleVia.Providers.DataObjects
{
    public interface IPatientSearchProvider
    {
        List<RenmeraPatient> ProcessSearchString(string search, int? from, int take = 10);
    }
}
