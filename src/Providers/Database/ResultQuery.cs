/*
 * Pages through and counts lab results in CRS_REF_RESULT with raw Firebird SQL, either for a
 * doctor's worklist or for a single patient. The templates are filled in two passes of
 * string.Format. The first pass inserts the page size, offset, WHERE clause and ORDER BY, and the
 * second fills the {0} that remains inside the WHERE clause with either the role parameter names
 * or the patient id. Doctor queries bind the @user and @roleN parameters built by
 * GenerateRoleParams, and IRawSqlRunner runs every query except the existence check, which uses
 * the EF context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EF6Model.Clinplus;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Extensions.Logging;
using WelleVia.DataObjects;

namespace WelleVia.Providers.Database
{
    public class ResultQuery : IResultQuery
    {
        /// <summary>
        /// FIRST and SKIP do Firebird paging. DocumentID, DocumentDate and Patient are selected as
        /// NULL and DocumentType as 0, so those ResultSummary columns come back empty.
        /// </summary>
        private const string CResultQuery =
            @"SELECT FIRST {0} SKIP {1} DISTINCT 
                    null as DocumentID,
                    0 as DocumentType,
                    rr.RESULT_ID as ResultID,
                    rr.RESULT_STATUS as Status,
                    rr.RESULT_PRIORITY as Priority,
                    rr.INTERIM_FLAG as InterimFlag,
                    rr.PATIENT_ID as PatientID,
                    rr.ASSIGNED_TO_USER as AssignedUser,
                    rr.DESCRIPTION as Description,
                    rr.EDOC_ID as EdocID,
                    rr.IMAGE_DOC_ID as ImageDocID,
                    ed.RST_COLLECTED_DATE as CollectedDate,
                    ed.RST_REPORTED_DATE as ReportedDate,
                    ed.RST_REQUESTED_DATE as RequestedDate,
                    ed.RST_RECEIVED_BY_LAB_DATE as RecievedByLabDate,
                    null as DocumentDate,
                    null as Patient

                     FROM CRS_REF_RESULT rr 
                    left outer join CRS_EDOCUMENT ed on ed.EDOC_ID = rr.EDOC_ID
                    WHERE 
                      {2} 
                    ORDER BY {3}";

        private const string CResultCountQuery =
            @"SELECT DISTINCT count(rr.RESULT_ID) from CRS_REF_RESULT rr WHERE {0}";

        /// <summary>
        /// Matches results with status 1 or 2 that are assigned to the user, assigned to neither a
        /// user nor a role, or assigned to one of the caller's roles with no user. Roles are
        /// compared in upper case, matching the values GenerateRoleParams binds.
        /// </summary>
        private const string CResultDrWhere =
            @"(ASSIGNED_TO_USER = @user
                      OR 
                      ((ASSIGNED_TO_USER = '' OR ASSIGNED_TO_USER IS NULL) 
                      AND 
                      (ASSIGNED_TO_ROLE = '' OR ASSIGNED_TO_ROLE IS NULL)) 
                      OR 
                      (Upper(ASSIGNED_TO_ROLE) IN ({0})
                      AND 
                      (ASSIGNED_TO_USER = '' OR  ASSIGNED_TO_USER IS NULL)))  AND  RESULT_STATUS in (1, 2)";

        private const string CResultPatWhere = "rr.PATIENT_ID = {0}";

        /// <summary>
        /// RESULT_ID is the last tie-breaker after priority and date.
        /// </summary>
        private const string CDoctorOrder =
            "RESULT_PRIORITY DESC NULLS LAST, rr.SAVED_DATETIME DESC NULLS LAST, RESULT_ID DESC NULLS FIRST";

        private const string CPatientOrder =
            "RESULT_PRIORITY DESC NULLS LAST, rr.DOCUMENT_DATETIME DESC NULLS LAST, RESULT_ID DESC NULLS FIRST";

        private readonly ILogger<ResultQuery> log;
        private readonly ClinplusDB clinplus;
        private readonly IRawSqlRunner<ClinplusDB> rawSql;

        public ResultQuery(ILogger<ResultQuery> log, ClinplusDB clinplus, IRawSqlRunner<ClinplusDB> rawSql)
        {
            this.log = log;
            this.clinplus = clinplus;
            this.rawSql = rawSql;
        }

        public int GetDoctorResultCount(string userName, List<string> roles)
        {
            var parameters = GenerateRoleParams(userName, roles, out string inValues);

            // For example, with roles doc and nurse, the first pass leaves IN ({0}) in the text
            // and the second pass turns it into IN (@role0, @role1).
            var query = string.Format(string.Format(CResultCountQuery, CResultDrWhere), inValues);

            log.LogDebug("Running Query: {0}" + Environment.NewLine + "With parameters: {1}", query,
                parameters.ToDebugString());

            return rawSql.RunRawQueryToValue<int>(query, parameters.ToArray());
        }

        public int GetPatientResultCount(int patientId)
        {
            var query = string.Format(string.Format(CResultCountQuery, CResultPatWhere), patientId);

            log.LogDebug("Running Query: {0}", query);

            return rawSql.RunRawQueryToValue<int>(query);
        }

        public List<ResultSummary> GetResultSummary(string userName, List<string> roles, int? from, int take)
        {
            var parameters = GenerateRoleParams(userName, roles, out string inValues);

            // A null from means starting at the first row. For example, take 20 with from 40 gives
            // FIRST 20 SKIP 40, which is the third page of 20.
            var query = string.Format(string.Format(CResultQuery, take, from ?? 0, CResultDrWhere, CDoctorOrder),
                inValues);

            log.LogDebug("Running Query: {0}" + Environment.NewLine + "With parameters: {1}", query,
                parameters.ToDebugString());

            return rawSql.RunRawQueryToList<ResultSummary>(query, parameters.ToArray());
        }

        public List<ResultSummary> GetResultSummaryForPatient(int patientId, int? from, int take)
        {
            // The patient id is formatted straight into the SQL text, so this query binds no
            // parameters.
            var query = string.Format(string.Format(CResultQuery, take, from ?? 0, CResultPatWhere, CPatientOrder),
                patientId);

            log.LogDebug("Running Query: {0}", query);

            return rawSql.RunRawQueryToList<ResultSummary>(query);
        }

        private List<FbParameter> GenerateRoleParams(string userName, List<string> roles, out string inValues)
        {
            log.LogDebug("Generating parameters for query");

            var fbParameters = new List<FbParameter>
            {
                new FbParameter("@user", userName)
            };

            log.LogDebug("Adding Role parameters");

            var count = 0;

            var roleParams = new List<FbParameter>();

            // Parameter names follow the position in the list (@role0, @role1 and so on), and
            // values are upper-cased to match Upper(ASSIGNED_TO_ROLE).
            foreach (var role in roles)
            {
                log.LogDebug("Adding Parameter @role{0}, Value: {1}", count, role.ToUpper());
                roleParams.Add(new FbParameter("@role" + count, role.ToUpper()));
                count++;
            }

            fbParameters.AddRange(roleParams);

            // With no roles the IN list holds NULL, which matches no role, so the SQL stays valid.
            inValues = roleParams.Count == 0 ? "NULL" : string.Join(", ", roleParams.Select(p => p.ParameterName));

            log.LogDebug("Generated parameter list for IN portion of Query: {0}", inValues);

            return fbParameters;
        }

        /// <summary>
        /// Uses the EF context instead of raw SQL and applies no status filter, like the other
        /// patient queries.
        /// </summary>
        public bool PatientHasResults(int patientId)
        {
            return clinplus.CRS_REF_RESULT.Any(r => r.PATIENT_ID == patientId);
        }
    }
}
