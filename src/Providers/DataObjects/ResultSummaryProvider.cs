/*
 * Lists and counts results for a doctor or a patient: summaries are read from the result query,
 * and then further details are filled in. For a doctor, the code is upper-cased and turned into a
 * set of roles plus an addressed-to flag, and both are passed to the result query. After loading,
 * UpdateDocumentDate fetches dates for image documents and UpdatePatients attaches patient
 * records, with one lookup per result.
 */
using System.Collections.Generic;
using EF6Model.Superplus;
using NLog;
using WelleVia.DataObjects;
using WelleVia.Providers.Database;

namespace WelleVia.Providers.DataObjects
{
    public class ResultSummaryProvider : IResultSummaryProvider
    {
        private readonly IDoctorQuery doctorQuery;
        private readonly IResultQuery resultQuery;
        private readonly IResultDocumentQuery resultDocumentQuery;
        private readonly IPatientQuery patientQuery;

        /// <summary>
        /// A single NLog logger shared by all instances of this class.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        // default number of results to return with each call to GetCurrentResultSummaries
        private const int CResultSummaryLimit = 10;

        public ResultSummaryProvider(IDoctorQuery doctorQuery,
            IResultQuery resultQuery, 
            IResultDocumentQuery resultDocumentQuery, 
            IPatientQuery patientQuery)
        {
            this.doctorQuery = doctorQuery;
            this.resultQuery = resultQuery;
            this.resultDocumentQuery = resultDocumentQuery;
            this.patientQuery = patientQuery;
        }

        public List<ResultSummary> GetCurrentResultSummariesForDoctor(string doctorCode, int? from,
            int take = CResultSummaryLimit)
        {
            log.Debug("Create list of roles for doctor: {0}", doctorCode);

            // A null doctorCode throws on ToUpper. The roles and the addressedToDoctor out value
            // are both passed on to the result query.
            var roles = doctorQuery.GetDoctorRoles(doctorCode.ToUpper(), out var addressedToDoctor);

            log.Debug("Roles are {0}, loading result summary", roles);
            var results = resultQuery.GetResultSummary(addressedToDoctor, roles, from, take);

            // Both updates change the listed objects in place and issue one query per matching
            // result. For example, a page of 10 ImageDoc results that all have patients costs 20
            // extra lookups.
            UpdateDocumentDate(results);
            UpdatePatients(results);

            return results;
        }

        public List<ResultSummary> GetCurrentResultSummariesForPatient(int patientId, int? from,
            int take = CResultSummaryLimit)
        {
            log.Debug("Loading result summary for patient: {0}", patientId);

            var results = resultQuery.GetResultSummaryForPatient(patientId, from, take);

            UpdateDocumentDate(results);
            UpdatePatients(results);

            return results;
        }

        /// <summary>
        /// Returns number of results for doctor Code
        /// </summary>
        /// <param name="doctorCode"></param>
        /// <returns></returns>
        public int GetDoctorResultCount(string doctorCode)
        {
            // An unknown code returns 0 without looking up roles or querying results.
            if (!doctorQuery.IsValidDoctorID(doctorCode))
            {
                log.Debug("Invalid Doctor code {0}", doctorCode);

                return 0;
            }
            
            log.Debug("Create list of roles for doctor: {0}", doctorCode);

            var roles = doctorQuery.GetDoctorRoles(doctorCode.ToUpper(), out var addressedToDoctor);

            log.Debug("Roles are {0}, loading result count", roles);
            return resultQuery.GetDoctorResultCount(addressedToDoctor, roles);
        }


        public int GetPatientResultCount(int patientId)
        {
            log.Debug("Getting result count for patient: {0}", patientId);

            return resultQuery.GetPatientResultCount(patientId);
        }

        /// <summary>
        /// Update documentdate for images direct from database
        /// </summary>
        /// <param name="results"></param>
        private void UpdateDocumentDate(List<ResultSummary> results)
        {
            foreach (var result in results)
            {
                if (result.DocumentType == BlobFile.BlobFileType.ImageDoc)
                {
                    // ImageDoc summaries must carry an ImageDocID, because Value throws if it is
                    // missing.
                    result.DocumentDate = resultDocumentQuery.GetImageDocDate(result.ImageDocID.Value);
                }
            }
        }

        private void UpdatePatients(List<ResultSummary> results)
        {
            foreach (var result in results)
            {
                // Results without a PatientID are left unchanged.
                if (result.PatientID.HasValue)
                {
                    result.Patient = patientQuery.GetPatientFromID(result.PatientID.Value);
                }
            }
        }
    }
}
