/*
 * Resolves a user name to a doctor code and returns that doctor's details. If no code is found
 * (null or empty), it returns an empty list without querying details.
 */
using NLog;
using System.Collections.Generic;
using WelleVia.DataObjects;
using WelleVia.Providers.Database;
using Microsoft.Extensions.Logging;

namespace WelleVia.Providers.DataObjects
{
    public class TreatingDoctorProvider : ITreatingDoctorProvider
    {
        private readonly IDoctorQuery doctorQuery;
        private readonly ILogger<TreatingDoctorProvider> log;

        public TreatingDoctorProvider(IDoctorQuery doctorQuery, ILogger<TreatingDoctorProvider> log)
        {
            this.doctorQuery = doctorQuery;
            this.log = log;
        }

        public List<TreatingDoctor> GetTreatingDoctorDetails(string Id)
        {
            log.LogDebug("Getting Doctor code for user {0}", Id);
            string doctorCode = doctorQuery.GetDoctorCodeFromUsername(Id);
            List<TreatingDoctor> treatingDoctors = new List<TreatingDoctor>();
            if (!string.IsNullOrEmpty(doctorCode))
            {
                log.LogDebug("Doctor code is: {0}, retrieving details", doctorCode);
                // The query's list replaces the empty one, so callers always receive a list
                // object.
                treatingDoctors = doctorQuery.GetDoctorDetails(doctorCode);
            }
            return treatingDoctors;
        }
    }
}
