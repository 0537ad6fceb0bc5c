using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using WelleVia.DataObjects;
using WelleVia.Providers.Database;

namespace WelleVia.Providers.DataObjects
{
    /// <summary>
    /// Thin wrapper over IPatientQuery that adds logging and a default page size.
    /// </summary>
    public class RecallProvider : IRecallProvider
    {
        // default number of records to return with each call to GetRecallsForPatient
        private const int CRecallLimit = 20;

        private readonly IPatientQuery patientQuery;
        private readonly ILogger<RecallProvider> log;

        public RecallProvider(IPatientQuery patientQuery,
            ILogger<RecallProvider> log)
        {
            this.patientQuery = patientQuery;
            this.log = log;
        }

        /// <summary>
        /// Get all recalls for a given patient
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="from"></param>
        /// <param name="take"></param>
        /// <returns></returns>

        public List<Recall> GetRecallsForPatient(int patientId, int? from, int take)
        {
            log.LogDebug("Retrieving recalls for patient: {0}, from record {1}", patientId, from);

            return patientQuery.GetRecallsForPatient(patientId, from, take);
        }

        /// <summary>
        /// Overload that applies the default page size of 20 recalls.
        /// </summary>
        public List<Recall> GetRecallsForPatient(int patientId, int? from)
        {
            return GetRecallsForPatient(patientId, from, CRecallLimit);
        }
    }
}
