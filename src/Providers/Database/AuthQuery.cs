/*
 * Reads login and permission data for staff, plus the licence database ID and the gateway API key.
 * User lookups compare upper-cased user names. GetPasswordHash and DoesUserHaveFunction also
 * require active staff and retry once after clearing the Firebird connection pools when the
 * failure comes from the Firebird provider. GetUserFunctions has no active filter and no retry.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Linq;
using EF6Model.Superplus;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Extensions.Logging;

namespace WelleVia.Providers.Database
{
    public class AuthQuery : IAuthQuery
    {
        private readonly ILogger<AuthQuery> log;
        private readonly SuperplusDB superplus;
        public AuthQuery(ILogger<AuthQuery> log, SuperplusDB superplus)
        {
            this.log = log;
            this.superplus = superplus;
        }

        /// <summary>
        /// Returns null when no active user matches. SingleOrDefault throws if more than one active
        /// row matches.
        /// </summary>
        public string GetPasswordHash(string userName)
        {
            userName = userName.TruncateToStringLengthAttr(typeof(STAFF), nameof(STAFF.USER_NAME));

            try
            {
                return superplus.STAFF.Where(u => u.USER_NAME == userName.ToUpper() && u.IS_ACTIVE == "Y")
                    .Select(p => p.PASSWORD_HASH).SingleOrDefault();
            }
            catch (EntityCommandExecutionException ex) when (ex.InnerException is FbException)
            {
                // Clearing all pools drops the pooled connections, so the retry opens a fresh one.
                // If the retry fails too, the exception reaches the caller.
                log.LogWarning("Database connection failure, clearing pools and re-trying once");
                FbConnection.ClearAllPools();
                return superplus.STAFF.Where(u => u.USER_NAME == userName.ToUpper() && u.IS_ACTIVE == "Y")
                    .Select(p => p.PASSWORD_HASH).SingleOrDefault();
            }
        }

        /// <summary>
        /// The when filter catches only failures whose inner exception is an FbException. Any other
        /// exception propagates without a retry.
        /// </summary>
        public bool DoesUserHaveFunction(string userName, int functionID)
        {
            userName = userName.TruncateToStringLengthAttr(typeof(STAFF), nameof(STAFF.USER_NAME));

            try
            {
                return DoesUserHaveFunctionDBCheck(userName, functionID);
            }
            catch (EntityCommandExecutionException ex) when (ex.InnerException is FbException)
            {
                log.LogWarning("Database connection failure, clearing pools and re-trying once");
                FbConnection.ClearAllPools();
                return DoesUserHaveFunctionDBCheck(userName, functionID);
            }
        }

        /// <summary>
        /// Goes from staff to roles to functions and returns true if any role of the active user
        /// grants functionID. An unknown or inactive user gives false.
        /// </summary>
        private bool DoesUserHaveFunctionDBCheck(string userName, int functionID)
        {
            return superplus.STAFF.Where(u => u.USER_NAME == userName.ToUpper() && u.IS_ACTIVE == "Y")
                .SelectMany(s => s.ROLES)
                .SelectMany(r => r.FUNCTIONS)
                .Where(f => f.FUNCTION_ID == functionID)
                .Any();
        }

        /// <summary>
        /// Returns the works DatabaseID
        /// </summary>
        /// <returns></returns>
        public int GetDatabaseId()
        {
            // Expects one licence row: an empty table gives 0 and several rows throw.
            return superplus.LIC_DATABASE
                .Select(l => l.DATABASEID)
                .SingleOrDefault();
        }

        public string GetApiKey()
        {
            // Gives null when PRACTICE has no rows and throws when it has more than one.
            return superplus.PRACTICE
                .Select(p => p.GATEWAY_API_KEY)
                .SingleOrDefault();
        }

        /// <summary>
        /// Returns list of function number of user names
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public List<int> GetUserFunctions(string userName)
        {
            // Active status is not checked here. The list holds one entry for each role that
            // grants a function, so it can contain duplicates, and an unknown user gives an empty
            // list.
            userName = userName.TruncateToStringLengthAttr(typeof(STAFF), nameof(STAFF.USER_NAME)).ToUpper();

            return superplus.STAFF.Where(s => s.USER_NAME == userName).SelectMany(s => s.ROLES)
                .SelectMany(r => r.FUNCTIONS)
                .Select(f => f.FUNCTION_ID)
                .ToList();
        }
    }
}
