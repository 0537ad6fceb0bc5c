/*
 * Declares generic access to raw tables in either UseDB database: listing tables and their
 * schemas, and fetching records as untyped objects by key or by a SearchTerm. ParseInputString
 * builds that SearchTerm from a query string.
 */
using System.Collections.Generic;

namespace WelleVia.Providers.RawTables
{
    public interface IRawGeneralProvider
    {
        List<FieldSchema> GetTableSchema(UseDB database, string tableName);
        string[] GetDatabaseTables(UseDB database);

        object GetFromTableByID(UseDB database, string tableName, string key);
        object GetFromTableBySearch(UseDB database, string tableName, SearchTerm term);
        SearchTerm ParseInputString(string query);
    }
}
