using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Extensions.Logging;
using WelleVia.DataObjects;
using static WelleVia.Extensions;
using WelleVia.Providers.Database;
using EF6Model.Superplus;

namespace WelleVia.Providers.DataObjects
{
    /// <summary>
    /// Builds a Firebird WHERE fragment from a free-text search. The clause list, parameter list
    /// and parameter index are instance state that is never reset, so each instance is good for one
    /// ProcessSearchString call; a second call would add to the clauses of the first.
    /// </summary>
    public class PatientSearchProvider : IPatientSearchProvider
    {
        // The index of the parameter, this is used in creating their names
        private int parameterIndex;

        // List of parameters for the query
        private readonly List<FbParameter> parameters;

        // Various clauses specifying different options for the search
        private readonly List<string> whereClause;

        private const int CSearchResultsLimit = 10;

        private readonly IPatientQuery patientQuery;
        private readonly ILogger<PatientSearchProvider> log;

        public PatientSearchProvider(IPatientQuery patientQuery,
            ILogger<PatientSearchProvider> log)
        {
            this.patientQuery = patientQuery;
            this.log = log;

            whereClause = new List<string>();
            parameters = new List<FbParameter>();
        }

        /// <summary>
        /// Create a new parameter, using the parameter index for its name, and then increment the parameter index
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private FbParameter CreateNewParameter(object value)
        {
            // Names run p0, p1, p2 in the order of creation, so a clause must read parameterIndex
            // before this call to refer to the parameter it is about to add.
            var newParam = new FbParameter($"p{parameterIndex}", value);
            parameterIndex++;
            return newParam;
        }

        /// <summary>
        /// Search for given name/popular name beginning with value
        /// </summary>
        /// <param name="value"></param>
        private void SearchGivenNames(string value)
        {
            log.LogDebug("Search Given and Popular names starting with: {0}", value);
            // Both alternatives use the same @p name, so one parameter feeds the whole clause.
            // Clauses are joined with AND, so every token narrows the result.
            whereClause.Add($"AND (UPPER(given_name) STARTS WITH @p{parameterIndex} " + Environment.NewLine +
                            $"    OR UPPER(popular_name) STARTS WITH @p{parameterIndex}) ");
            parameters.Add(CreateNewParameter(value));
        }

        /// <summary>
        /// Search for family name beginning with value
        /// </summary>
        /// <param name="value"></param>
        private void SearchFamilyName(string value)
        {
            log.LogDebug("Search FamilyName starting with: {0}", value);
            whereClause.Add($"AND (UPPER(family_name) STARTS WITH @p{parameterIndex}) ");
            parameters.Add(CreateNewParameter(value));
        }

        /// <summary>
        /// Search for all 3 names beginning with value
        /// </summary>
        /// <param name="value"></param>
        private void SearchAllNames(string value)
        {
            // The value is cut to the FAMILY_NAME column length, presumably so that a parameter
            // longer than the column does not fail the query. Given and popular names are compared
            // with the same cut value.
            value = value.TruncateToStringLengthAttr(typeof(PATIENT), "FAMILY_NAME");

            log.LogDebug("Search All 3 patient names starting with: {0}", value);
            whereClause.Add($"AND (UPPER(given_name) STARTS WITH @p{parameterIndex} " + Environment.NewLine +
                            $"    OR UPPER(popular_name) STARTS WITH @p{parameterIndex} " + Environment.NewLine +
                            $"    OR UPPER(family_name) STARTS WITH @p{parameterIndex}) ");
            parameters.Add(CreateNewParameter(value));
        }

        /// <summary>
        /// Search for all 3 names beginning with value, or with extendedValue
        /// </summary>
        /// <param name="value"></param>
        /// <param name="extendedValue"></param>
        private void ExtendedSearchAllNames(string value, string extendedValue)
        {
            value = value.TruncateToStringLengthAttr(typeof(PATIENT), "FAMILY_NAME");

            log.LogDebug("Search All 3 patient names starting with: {0} or {1}", value, extendedValue);
            // Refers to @p{n} and @p{n+1} before either exists. The two CreateNewParameter calls
            // below must stay in this order, value first, or the names and values will be swapped.
            whereClause.Add($"AND (UPPER(given_name) STARTS WITH @p{parameterIndex} " + Environment.NewLine +
                            $"    OR UPPER(popular_name) STARTS WITH @p{parameterIndex} " + Environment.NewLine +
                            $"    OR UPPER(family_name) STARTS WITH @p{parameterIndex} " + Environment.NewLine +
                            $"    OR UPPER(given_name) STARTS WITH @p{parameterIndex + 1} " + Environment.NewLine +
                            $"    OR UPPER(popular_name) STARTS WITH @p{parameterIndex + 1} " + Environment.NewLine +
                            $"    OR UPPER(family_name) STARTS WITH @p{parameterIndex + 1}) ");
            parameters.Add(CreateNewParameter(value));
            // Only extendedValue is trimmed, because it carries the trailing space or comma kept
            // by the split.
            parameters.Add(CreateNewParameter(extendedValue.Trim()));
        }

        /// <summary>
        /// seach for patient with matching date of birth
        /// </summary>
        /// <param name="value"></param>
        private void SearchDob(DateTime value)
        {
            log.LogDebug("Search Date of Birth for: {0}", value);
            whereClause.Add($"AND (date_of_birth = @p{parameterIndex}) ");
            // Only the date part is passed, so a time in the parsed token cannot stop the equality
            // match.
            parameters.Add(CreateNewParameter(value.Date));
        }

        /// <summary>
        /// Search for phone numbers starting with value, and medicare number starting with value
        /// </summary>
        /// <param name="value"></param>
        private void SearchContactAndMedicareNums(string value)
        {
            log.LogDebug("Search home, work and mobile phone; and Medicare number starting with {0}", value);
            // Spaces are removed from the stored phone numbers, so "0412 345" in the database
            // matches the token "0412345". Medicare numbers are compared as stored.
            whereClause.Add($"AND (REPLACE(home_phone, ' ' , '') STARTS WITH @p{parameterIndex} " +
                            $"OR REPLACE(work_phone, ' ' , '') STARTS WITH @p{parameterIndex} " +
                            $"OR REPLACE(mobile_phone, ' ' , '') STARTS WITH @p{parameterIndex} " +
                            $"OR medicare_number STARTS WITH @p{parameterIndex}) ");
            parameters.Add(CreateNewParameter(value));
        }

        /// <summary>
        /// Process a patient search string
        /// </summary>
        /// <param name="search"></param>
        /// <param name="from"></param>
        /// <param name="take"></param>
        /// <returns></returns>
        public List<RenmeraPatient> ProcessSearchString(string search, int? from, int take = CSearchResultsLimit)
        {
            // isLastTokenFamilyName and extendedString carry state from one token to the next.
            // extendedString joins tokens so that a two-word name can be matched as one value.
            var isLastTokenFamilyName = false;
            var extendedString = "";

            log.LogDebug("Processing search string: {0}, from record: {1}", search, from);

            // split on spaces and commas using a regex with lookbehind (leave them in place after split)
            var splitSearch = Regex.Split(search, "(?<=[ ,])");

            log.LogDebug("String has been split on spaces and commas, result is: {0}", string.Join("|", splitSearch));

            foreach (var token in splitSearch)
            {
                // The split leaves empty and whitespace-only pieces, for example between ", " or
                // after a trailing separator; these are skipped.
                if (string.IsNullOrWhiteSpace(token))
                    continue;
                
                // Tokens are upper-cased to match the UPPER() columns. Phone and Medicare columns
                // are not upper-cased, but those tokens are digits.
                var trimmedToken = token.Trim().ToUpper();
                log.LogDebug("Processing trimmed token: {0}", trimmedToken);

                // After "Family," every later word that is not a date or a number is taken as part
                // of the given name. For "SMITH, MARY ANN" the clauses search for "MARY " first
                // and then for "MARY ANN", and both must match.
                if (isLastTokenFamilyName && !DateTime.TryParse(trimmedToken, out _) && !long.TryParse(trimmedToken, out _))
                {
                    // Last token was the start of a "Family," token, this is hopefully the given name
                    log.LogDebug("Last token was the start of a family,given name token");
                    SearchGivenNames(extendedString + trimmedToken);
                    extendedString += token.ToUpper();
                    continue;
                }

                if (trimmedToken.EndsWith(","))
                {
                    // this is a "Family," token
                    log.LogDebug("Token ends with comma, search patient family name, and next token if any will be given name or preferred name");
                    isLastTokenFamilyName = true;
                    trimmedToken = trimmedToken.TrimEnd(',');
                    // A comma token ends any pending extension. For "VAN DER," the family-name
                    // search is for "VAN DER". extendedString is then cleared so the given-name
                    // chain starts empty.
                    extendedString = extendedString != "" ? extendedString + trimmedToken : "";
                    SearchFamilyName(extendedString != "" ? extendedString : trimmedToken);
                    extendedString = "";
                    continue;
                }

                // Since this token is not a family,given token, reset this to false
                
                if (DateTime.TryParse(trimmedToken, out var date))
                {
                    // looks like this is a date of birth token
                    extendedString = "";
                    isLastTokenFamilyName = false;
                    SearchDob(date);
                    continue;
                }

                // Only all-digit tokens that fit in a long get here. A number with spaces inside
                // is split into separate tokens and searched piece by piece.
                if (long.TryParse(trimmedToken, out _))
                {
                    // looks like a phone number or medicare number token
                    extendedString = "";
                    isLastTokenFamilyName = false;
                    SearchContactAndMedicareNums(trimmedToken);
                    continue;
                }

                isLastTokenFamilyName = false;
                // A second plain word is joined to the previous one. "VAN DER" searches for "DER"
                // or "VAN DER" after "VAN" itself was searched.
                extendedString = extendedString != ""? extendedString + token.ToUpper(): "";
                if (extendedString != "")
                {
                    ExtendedSearchAllNames(trimmedToken, extendedString);
                    extendedString = "";
                }
                else
                {
                    SearchAllNames(trimmedToken);
                }
                // After the extended search extendedString is empty, so the next plain word starts
                // a new pair from this token only.
                extendedString = (extendedString != "")? extendedString : token.ToUpper();
            }

            // execute the query 
            var foundPatientList =
                patientQuery.GetPatientSearchResults(string.Join(Environment.NewLine, whereClause), parameters, from, take);

            // update the return list with the preferred contact details as calculated by the database
            foreach (var patient in foundPatientList)
            {
                patientQuery.SetPreferredContact(patient);
            }

            return foundPatientList;
        }
    }
}
