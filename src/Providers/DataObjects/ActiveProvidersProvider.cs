/*
 * Counts the distinct doctors with any activity on a stats date. It merges the codes from three
 * activity queries (appointments, invoices and clinical encounters) into one set.
 * IsActiveProviderCountRequired separately decides whether a new count is due, based on when stats
 * were last taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelleVia.Providers.Database;

namespace WelleVia.Providers.DataObjects
{
    public class ActiveProvidersProvider : IActiveProvidersProvider
    {
        private readonly IActiveProvidersQuery activeProviderQuery;

        public ActiveProvidersProvider(IActiveProvidersQuery activeProviderQuery)
        {
            this.activeProviderQuery = activeProviderQuery;
        }

        public bool IsActiveProviderCountRequired(DateTime lastStatsDate)
        {
            // DateTime.Today is midnight, so this is true only when lastStatsDate falls before
            // yesterday at 00:00. A value from two days ago gives true, while any time yesterday
            // or today gives false.
            return (DateTime.Compare(lastStatsDate,DateTime.Today.AddDays(-1)) < 0);
        }

        public int GetActiveProviderCount(List<string> doctorCodes, DateTime statsDate)
        {
            // Each code is trimmed before the union, so a padded and an unpadded form of one code
            // count once. The default comparer stays case-sensitive.
            var resultSet = new HashSet<string>();
            resultSet.UnionWith(activeProviderQuery.GetUniqueDoctorCodesHavingAppointments(doctorCodes, statsDate).Select(x => x.Trim()));
            resultSet.UnionWith(activeProviderQuery.GetUniqueDoctorCodesHavingInvoices(doctorCodes, statsDate).Select(x => x.Trim()));
            resultSet.UnionWith(activeProviderQuery.GetUniqueDoctorCodesHavingClinicalEncounters(doctorCodes, statsDate).Select(x => x.Trim()));
            return resultSet.Count;
        }
    }
}
