/*
 * Extension helpers for setting properties by name from strings, paging LINQ queries, formatting
 * Firebird parameters for debug logs, truncating strings to a property's StringLength limit, and
 * reading an identity's subject claim. Truncation gets its limit from a private reflection lookup
 * and logs every cut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using System.Security.Principal;
using NLog;

namespace WelleVia
{
    public static class Extensions
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A property that isn't found by name is ignored. DateTime? and int? properties are
        /// parsed, and a plain Int32 is parsed with int.Parse. Any other non-generic property gets
        /// the raw string, and other generic types are left unchanged.
        /// </summary>
        public static void SetPropertyWithString(this object obj, string propertyName, string value)
        {
            System.Reflection.PropertyInfo prop = obj.GetType().GetProperty(propertyName);
            if (prop == null) return;

            if (prop.PropertyType.IsGenericType)
            {
                Type t = prop.PropertyType;
                if (t == typeof(DateTime?))
                {
                    prop.SetValue(obj, DateTime.Parse(value));
                    return;
                }
                else if (t == typeof(int?))
                {
                    prop.SetValue(obj, int.Parse(value));
                    return;
                }
            }
            else
            {
                if (prop.PropertyType.Name == "Int32")
                {
                    prop.SetValue(obj, int.Parse(value));
                    return;
                }
                else
                {
                    prop.SetValue(obj, value);
                    return;
                }
            }
        }

        /// <summary>
        /// Skip runs before Take, so from 20 with limit 10 returns the 21st to 30th rows. A null
        /// from starts at the first row.
        /// </summary>
        public static IQueryable<T> LimitRecords<T>(
            this IQueryable<T> query, 
            int limit, 
            int? from)
        {

            if (from != null)
            {
                query = query.Skip(from.Value);
            }

            return query.Take(limit);
        }


        public static string ToDebugString(this List<FbParameter> parameters)
        {
            return String.Join(", ", parameters.Select(x => "@" + x.ParameterName + "=" + x.Value.ToString()).ToArray());
        }

        /// <summary>
        /// Single requires exactly one property with that name, and the attribute search includes
        /// inherited attributes. A null result means there is no StringLength limit.
        /// </summary>
        private static int? GetMaxLengthFromStringLengthAttribute(Type obj, string propertyName)
        {
            return (obj.GetProperties() // does a class have properties
                .Where(p => p.Name == propertyName) // filter to only the property we're examining
                .Single() // the name should exist once and only once
                .GetCustomAttributes(typeof(StringLengthAttribute), true) // Look through the attributes associated with that property, and get any string length ones
                .SingleOrDefault() as StringLengthAttribute)?.MaximumLength; // There should only be one StringLength attribute.  If there is, return it, if not, return null
        }

        public static string TruncateToStringLengthAttr(this string inputStr, Type dataObj, string propertyName)
        {
            int? maxLength = GetMaxLengthFromStringLengthAttribute(dataObj, propertyName);
            // With a limit of 5, "abcdefgh" becomes "abcde" and the change is logged at debug
            // level. Strings within the limit, or with no limit, come back unchanged.
            if (maxLength != null && inputStr.Length > (int)maxLength)
            {
                string truncatedStr = inputStr.Substring(0, (int)maxLength);
                log.Debug("Truncation of string occurred for {0}.{1} value was: '{2}', now: '{3}'", dataObj.Name, propertyName, inputStr, truncatedStr);
                return truncatedStr;
            }
            else
            {
                return inputStr;
            }
        }

        /// <summary>
        /// Returns an empty string for a null or non-claims identity. Otherwise exactly one "sub"
        /// claim must exist, because Single throws when there is none or more than one.
        /// </summary>
        public static string RenmeraUserName (this IIdentity identity)
        {
            ClaimsIdentity cIdentity = identity as ClaimsIdentity;
            return cIdentity is null ? ""
                : cIdentity.Claims.Where(c => c.Type == "sub")
                .Single().Value;
        }

    }
}
