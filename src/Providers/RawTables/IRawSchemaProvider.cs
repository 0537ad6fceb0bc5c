/*
 * Declares HTML renderings of a UseDB database's table names and of one table's schema.
 */
namespace WelleVia.Providers.RawTables
{
    public interface IRawSchemaProvider
    {
        string GetTableNamesHtml(UseDB database);
        string GetTableSchemaHtml(UseDB database, string tableName);
    }
}
