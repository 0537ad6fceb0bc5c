using System.Data.Entity;
using System.Collections.Generic;

namespace WelleVia.Providers.Database
{
    /// <summary>
    /// Runs raw SQL against whichever DbContext type is given, bypassing the entity model, so
    /// column names in the SQL must match the properties of T.
    /// </summary>
    public interface IRawSqlRunner<DbType> where DbType: DbContext
    {
        /// <summary>
        /// Provides a generic query to retrieve an object from the database.
        /// </summary>
        /// <param name="sql">An SQL query string.</param>
        /// <param name="parameters">The query parameters.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <returns>The list of results.</returns>
        List<T> RunRawQueryToList<T>(string sql, params object[] parameters);

        /// <summary>
        /// Provides a generic query to retrieve an object from the database.
        /// </summary>
        /// <param name="sql">An SQL query string.</param>
        /// <param name="parameters">The query parameters.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <returns>The resulting value.</returns>
        T RunRawQueryToValue<T>(string sql, params object[] parameters);
    }
}
