/*
 * Defines the JSON-shaped SearchTerm tree and turns it into one boolean LINQ expression over a
 * single row parameter. And and Or nodes hold child Terms and are folded recursively through
 * CreateSearchLambda. Parameter leaves name a column, a text value and an operator, and
 * DynamicSearch turns each one into an expression. The enums are read from JSON by name.
 * SampleSearchParams builds a small example tree in code.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace WelleVia.Providers.RawTables
{
    /*
     * Search term to build query with, this is the main class that is used to define how a search should be laid out
     *
     * Example of this in JSON is below, it parses into the class correctly
     *
     * {
     *   "PredicateType": "And",
     *   "Terms": [
     *   {
     *       "PredicateType": "Or",
     *       "Terms": [
     *       {
     *           "PredicateType": "Parameter",
     *           "Parameter": "PTH_PatientId",
     *           "Value": "1002349",
     *           "Operator": "GreaterThan"
     *       },
     *       {
     *           "PredicateType": "Parameter",
     *           "Parameter": "PTH_FileNo",
     *           "Value": "0",
     *           "Operator": "NotEqual"
     *       }
     *       ]
     *   },
     *   {
     *       "PredicateType": "Parameter",
     *       "Parameter": "PTH_LocnId",
     *       "Value": "16",
     *       "Operator": "Equal"
     *   },
     *   {
     *       "PredicateType": "Parameter",
     *       "Parameter": "PTH_Deleted",
     *       "Value": "0",
     *       "Operator": "Equal"
     *   } ]
     * }
     */
    public class SearchTerm
    {
        /// <summary>
        /// Read as a name in JSON, such as "And". If the field is left out, it defaults to And, the
        /// enum's first member.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Search.TermType PredicateType { get; set; }

        /// <summary>
        /// Read only for And and Or nodes. Each child can itself be a branch or a leaf.
        /// </summary>
        public List<SearchTerm> Terms { get; set; }

        /// <summary>
        /// Parameter, Value and Operator are used only when PredicateType is Parameter.
        /// </summary>
        public string Parameter { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// An omitted operator defaults to Equal, the first enum member.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Search.OperatorType Operator { get; set; }

        public SearchTerm() { }
    }

    public static class Search
    {
        /// <summary>
        /// Static NLog logger, separate from the ILogger instances the providers receive.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        public enum TermType
        {
            And,
            Or,
            Parameter
        }

        public enum OperatorType
        {
            Equal,
            NotEqual,
            GreaterThan,
            GreaterEqual,
            LessThan,
            LessEqual,
            StartsWith,
            Contains
        }

        /*
         * Main search term entry point, will process the Search term for whatever options its configured for, recursively
         */
        public static Expression CreateSearchLambda(SearchTerm term, Type tableType, ParameterExpression item)
        {
            // Dispatches on node kind. The And and Or handlers call back here for each child, so
            // the tree is walked depth-first.
            switch (term.PredicateType)
            {
                case TermType.And:
                    return ProcessAnd(term, tableType, item);
                case TermType.Or:
                    return ProcessOr(term, tableType, item);
                case TermType.Parameter:
                    return BuildExpression(term, tableType, item);
            }
            // Reached only for a numeric value outside the enum, which yields null.
            return null;
        }

        /*
         * Return an expression for the given ParameterType in Term, including the provided value, operator set and parameter name
         */
        private static Expression BuildExpression(SearchTerm term, Type tableType, ParameterExpression item)
        {
            // Guards against direct calls with the wrong node kind. Calls coming through
            // CreateSearchLambda always match.
            if (term.PredicateType != TermType.Parameter)
            {
                throw new SearchException($"Term has type {term.PredicateType}, must be Parameter");
            }
            log.Debug($"Creating expression for comparing {term.Parameter} and {term.Value}, comparison type is: {term.Operator}");
            return DynamicSearch.CreateSearchExpression(tableType, term.Parameter, term.Value, term.Operator, item);
        }

        private static Expression ProcessOr(SearchTerm term, Type tableType, ParameterExpression item)
        {
            if (term.PredicateType != TermType.Or)
            {
                throw new SearchException($"Term has type {term.PredicateType}, must be Or");
            }
            log.Debug($"Processing OR statement");
            // Starts from false, so an Or with no children matches no rows. Children are folded
            // from the left: with terms a and b the result is b | (a | false).
            Expression orResult = Expression.Constant(false);
            foreach (var subTerm in term.Terms)
            {
                // Expression.Or on booleans is a non-short-circuit OR, so every child expression
                // is part of the final predicate.
                orResult = Expression.Or(CreateSearchLambda(subTerm, tableType, item), orResult);
            }
            return orResult;
        }

        private static Expression ProcessAnd(SearchTerm term, Type tableType, ParameterExpression item)
        {
            if (term.PredicateType != TermType.And)
            {
                throw new SearchException($"Term has type {term.PredicateType}, must be And");
            }
            log.Debug($"Processing AND statement");
            // Starts from true, so an And with no children matches every row. For terms a, b and c
            // the result is c & (b & (a & true)).
            Expression startResult = Expression.Constant(true);
            foreach (var subTerm in term.Terms)
            {
                startResult = Expression.And(CreateSearchLambda(subTerm, tableType, item), startResult);
            }
            return startResult;
        }

        /// <summary>
        /// The sample's leaves set no Operator, so each uses Equal. Its tree is one parameter test
        /// ANDed with an OR of two parameter tests.
        /// </summary>
        public static SearchTerm SampleSearchParams()
        {
            SearchTerm search = new SearchTerm()
            {
                PredicateType = TermType.And,
                Terms = new List<SearchTerm>()
            };
            search.Terms.Add(new SearchTerm()
            {
                PredicateType = TermType.Parameter,
                Parameter = "TestAND1",
                Value = "Test Value AND1",
            });

            SearchTerm orTerm = new SearchTerm()
            {
                PredicateType = TermType.Or,
                Terms = new List<SearchTerm>(),
            };
            orTerm.Terms.Add(new SearchTerm()
            {
                PredicateType = TermType.Parameter,
                Parameter = "TestOR1",
                Value = "Test Value OR1"
            });
            orTerm.Terms.Add(new SearchTerm()
            {
                PredicateType = TermType.Parameter,
                Parameter = "TestOR2",
                Value = "Test Value OR2"
            });
            search.Terms.Add(orTerm);

            return search;
        }
    }

    /// <summary>
    /// Thrown when a branch handler gets a node of the wrong kind. GetFromTableByID wraps errors
    /// like this in a RawTableException.
    /// </summary>
    class SearchException : Exception
    {
        public SearchException() { }

        public SearchException(string message) : base(message) { }

        public SearchException(string message, Exception innerException) : base(message, innerException) { }
    }
}
