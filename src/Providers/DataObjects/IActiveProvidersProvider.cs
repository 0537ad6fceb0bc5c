/*
 * Declares whether an active-provider count is due after lastStatsDate, and that count for given
 * doctor codes and a date.
 */
using System;
using System.Collections.Generic;

namespace WelleVia.Providers.DataObjects
{
    public interface IActiveProvidersProvider
    {
        bool IsActiveProviderCountRequired(DateTime lastStatsDate);
        int GetActiveProviderCount(List<string> doctorCodes, DateTime statsDate);
    }
}
