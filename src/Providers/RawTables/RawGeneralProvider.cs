/*
 * Gives generic, reflection-driven read access to any table exposed as a property on one of two
 * EF6 contexts, chosen by UseDB. A table is found by a case-insensitive match on the context's
 * property names. Rows are filtered by turning a SearchTerm into an expression tree and applying
 * an identity Select, then Where, then ToList through DynamicDB. GetFromTableByID turns a key
 * lookup into an Equal SearchTerm on the first [Key] property. Table listing and schema output
 * reflect over context and entity properties. ParseInputString accepts request text as raw JSON or
 * as Base64-encoded JSON.
 */
using EF6Model.Clinplus;
using EF6Model.Superplus;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using WelleVia.Providers.RawTables;

namespace WelleVia.Providers.RawTables
{
    public class RawGeneralProvider : IRawGeneralProvider
    {
        private readonly SuperplusDB superplus;
        private readonly ClinplusDB clinplus;
        private readonly ILogger<RawGeneralProvider> log;

        public RawGeneralProvider(SuperplusDB superplus, ClinplusDB clinplus, ILogger<RawGeneralProvider> log)
        {
            this.superplus = superplus;
            this.clinplus = clinplus;
            this.log = log;
            // These settings change the injected context instances themselves, so any other user
            // of the same instances sees them too. With them off, rows come back as plain entity
            // objects with no navigation loading.
            this.superplus.Configuration.LazyLoadingEnabled = false;
            this.superplus.Configuration.ProxyCreationEnabled = false;
            this.clinplus.Configuration.LazyLoadingEnabled = false;
            this.clinplus.Configuration.ProxyCreationEnabled = false;
        }

        public object GetFromTableByID(UseDB database, string tableName, string key)
        {
            DbContext context = GetDbContext(database);
            IQueryable query = GetTable(tableName, context);

            log.LogDebug($"Lookup primary key, take the first one if there are multiples");
            // Only the first property with [Key] is used, so for a composite key the search covers
            // one column only. Keys defined without the attribute are not found.
            PropertyInfo primaryKey = query.ElementType
                .GetProperties()
                .Where(p => p.CustomAttributes.Any(attr => attr.AttributeType == typeof(System.ComponentModel.DataAnnotations.KeyAttribute)))
                .FirstOrDefault();

            if (primaryKey == null)
            {
                throw new RawTableException($"No primary key set for table {tableName}, please use a query to select data");
            }
            log.LogDebug($"Primary key is {primaryKey.Name}, will now search on that");

            // The key stays text here; turning it into the column's type is left to the search
            // expression builder.
            SearchTerm term = new SearchTerm()
            {
                PredicateType = Search.TermType.Parameter,
                Parameter = primaryKey.Name,
                Value = key,
                Operator = Search.OperatorType.Equal
            };

            try
            {
                return GetFromTableBySearch(database, tableName, term);
            }
            catch (Exception e)
            {
                // Failures during the search, including running the query, are rewrapped, so
                // callers get a RawTableException with the cause in InnerException.
                throw new RawTableException($"Failed generating query, see InnerException for details", e);
            }
        }

        public object GetFromTableBySearch(UseDB database, string tableName, SearchTerm term)
        {
            DbContext context = GetDbContext(database);
            IQueryable query = GetTable(tableName, context);

            log.LogDebug($"Generate Lambda expression for search using SearchTerms");
            ParameterExpression curParameter = Expression.Parameter(query.ElementType, "row");
            // Identity lambda row => row. Calling Select<T,T> with it turns the untyped IQueryable
            // into a typed query that the generic Where can extend.
            LambdaExpression selectLambda = Expression.Lambda(curParameter, curParameter);

            IQueryable select = (IQueryable)DynamicDB.Call(DynamicDB.Select.MakeGenericMethod(curParameter.Type, curParameter.Type), query, selectLambda);
            select = AddTermsToQuery(select, term);

            log.LogTrace($"Query is: {select}");
            // ToList runs the SQL and returns a List of the entity type, boxed as object.
            return DynamicDB.Call(DynamicDB.ToList.MakeGenericMethod(curParameter.Type), select);
        }

        public string[] GetDatabaseTables(UseDB database)
        {
            log.LogDebug($"Generating list of table names");
            DbContext context = GetDbContext(database);
            // Drops properties whose module is EntityFramework.dll, which removes DbContext's own
            // members. What remains are the properties declared on the derived context, normally
            // its DbSets.
            return context.GetType()
                .GetProperties()
                .Where(x => x.Module.Name != "EntityFramework.dll")
                .Select(x => x.Name)
                .ToArray();
        }

        public List<FieldSchema> GetTableSchema(UseDB database, string tableName)
        {
            log.LogDebug($"Generating schema for table: {tableName}");
            DbContext context = GetDbContext(database);
            IQueryable query = GetTable(tableName, context);

            // Keeps only properties with a non-virtual getter, so virtual navigation properties
            // are left out of the schema.
            IEnumerable<PropertyInfo> properties = query.ElementType
                .GetProperties()
                .Where(x => x.GetGetMethod().IsVirtual == false);

            List<FieldSchema> schema = new List<FieldSchema>();
            foreach (PropertyInfo prop in properties)
            {
                log.LogDebug($"Creating schema for column: {prop.Name}");
                FieldSchema fieldProps = new FieldSchema
                {
                    Name = prop.Name,
                    Type = prop.PropertyType
                };

                // Checks for [Key] on the property itself only (inherit is false). A count above
                // zero marks the column as part of the key.
                int isKey = prop.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.KeyAttribute), false).Count();
                if (isKey > 0)
                {
                    log.LogDebug($"Column is part of primary key");
                    fieldProps.PrimaryKey = true;
                }

                // Size is filled only when [StringLength] is present; otherwise it stays at its
                // default.
                System.ComponentModel.DataAnnotations.StringLengthAttribute size = (System.ComponentModel.DataAnnotations.StringLengthAttribute)prop
                    .GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.StringLengthAttribute), false)
                    .FirstOrDefault();
                if (size != null)
                {
                    log.LogDebug($"Column has size limit of: {size.MaximumLength}");
                    fieldProps.Size = size.MaximumLength;
                }
                schema.Add(fieldProps);
            }
            return schema;
        }

        private IQueryable GetTable(string tableName, DbContext context)
        {
            log.LogDebug($"Find table from name: {tableName}");
            PropertyInfo[] props = context.GetType().GetProperties();
            // The name match ignores case, so "patients" and "Patients" both resolve to the same
            // property. The first match wins.
            PropertyInfo contextProperty = props.Where(x => x.Name.ToLower() == tableName.ToLower()).FirstOrDefault();
            if (contextProperty == null)
            {
                throw new RawTableException($"Table name {tableName} does not exist in database");
            }

            // The cast relies on the property being queryable, as DbSet properties are.
            IQueryable query = (IQueryable)contextProperty.GetValue(context, null);
            log.LogDebug($"Table is: {query.ElementType}");
            return query;
        }

        public SearchTerm ParseInputString(string query)
        {
            SearchTerm term = null;

            try
            {
                // The Base64 fallback runs only when the text is not readable JSON
                // (JsonReaderException). Other deserialization errors pass straight up to the
                // caller.
                term = JsonConvert.DeserializeObject<SearchTerm>(query);
            }
            catch (JsonReaderException)
            {
                // Might be encoded in Base64, will try decode
                log.LogDebug($"Try to convert from base64");
                try
                {
                    // A decode or second parse failure is logged and rethrown as a
                    // RawTableException.
                    byte[] data = Convert.FromBase64String(query);
                    string decodedString = Encoding.UTF8.GetString(data);
                    term = JsonConvert.DeserializeObject<SearchTerm>(decodedString);
                    log.LogDebug($"Data was base64 encoded");
                }
                catch (Exception e)
                {
                    log.LogError(e, $"Failed to parse input string");
                    throw new RawTableException($"Failed to parse search query, see InnerException for details", e);
                }
            }
            return term;
        }

        private DbContext GetDbContext(UseDB database)
        {
            switch (database)
            {
                case UseDB.Superplus:
                    log.LogDebug($"Using Superplus database");
                    return superplus;
                case UseDB.Clinplus:
                    log.LogDebug($"Using Clinplus database");
                    return clinplus;
            }
            // Any UseDB value outside the two handled cases returns null.
            return null;
        }

        private IQueryable AddTermsToQuery(IQueryable query, SearchTerm term)
        {
            Type type = query.ElementType;
            ParameterExpression param = Expression.Parameter(type, "item");
            log.LogDebug($"Query Element Type is: {type}, ParameterExpression created, generating expression");

            // Builds the whole boolean tree from the SearchTerm against param before it is applied
            // as a filter.
            Expression whereExpression = Search.CreateSearchLambda(term, type, param);
            log.LogDebug($"Expression is: {whereExpression}, converting to lambda");

            LambdaExpression lambda = Expression.Lambda(whereExpression, param);
            log.LogDebug($"Applying lambda expression {lambda} to query");

            // Where is closed over the runtime element type by reflection, because T is only known
            // from the table name.
            query = (IQueryable)DynamicDB.Call(DynamicDB.Where.MakeGenericMethod(query.ElementType), query, lambda);

            return query;
        }
    }

    /// <summary>
    /// Exception type this provider uses to report table lookup, key, query and parse failures.
    /// </summary>
    public class RawTableException : Exception
    {
        public RawTableException() { }

        public RawTableException(string message): base(message) {}

        public RawTableException(string message, Exception innerException) : base(message, innerException) {}
    }
}
