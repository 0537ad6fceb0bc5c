using FirebirdSql.Data.FirebirdClient;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EF6Model.Superplus;
using System.Data.Entity;

namespace WelleVia.Providers.Database
{
    /// <summary>
    /// Runs Raw sql on the database.
    /// </summary>
    public class RawSqlRunner<DbType> : IRawSqlRunner<DbType> where DbType : DbContext
    {
        readonly DbType database;

        /// <summary>
        /// Constructs a Raw Sql Runner.
        /// </summary>
        public RawSqlRunner(DbType database)
        {
            this.database = database;
        }

        /// <summary>
        /// Executes a raw sql query and returns all resulting rows.
        /// </summary>
        public List<T> RunRawQueryToList<T>(string sql, params object[] parameters)
        {
            // The results are materialised here, and T is mapped by matching column names to
            // property names.
            return database.Database.SqlQuery<T>(sql, parameters).ToList();
        }

        /// <summary>
        /// Runs a raw sql query for a single item.
        /// </summary>
        public T RunRawQueryToValue<T>(string sql, params object[] parameters)
        {
            // Returns default(T) when the query yields no rows, and takes the first row when it
            // yields several.
            return database.Database.SqlQuery<T>(sql, parameters).FirstOrDefault();
        }
    }

}
