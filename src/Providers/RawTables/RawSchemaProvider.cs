/*
 * Renders the table list and the column schema from IRawGeneralProvider as standalone HTML pages,
 * using WebForms Table controls. Each public method builds one Table row per table name or column.
 * It then passes the table with a heading to WrapBody, which writes the page and renders the table
 * into one string. No markup is sent to a response here; callers get the finished HTML text.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using WelleVia.Providers.RawTables;

namespace WelleVia.Providers.RawTables
{
    public class RawSchemaProvider : IRawSchemaProvider
    {
        private readonly IRawGeneralProvider rawGeneralProvider;
        private readonly ILogger<RawSchemaProvider> log;

        public RawSchemaProvider(IRawGeneralProvider rawGeneralProvider, ILogger<RawSchemaProvider> log)
        {
            this.rawGeneralProvider = rawGeneralProvider;
            this.log = log;
        }

        public string GetTableNamesHtml(UseDB database)
        {
            // The trailing newline ends up inside the h1 element, where HTML treats it as
            // whitespace.
            string heading = $"Columns in database: {database.ToString().ToUpper()}{Environment.NewLine}";
            string[] tables = rawGeneralProvider.GetDatabaseTables(database);

            var table = new Table();

            log.LogDebug($"Generating list of table names, in a HTML table");
            foreach ( string tab in tables )
            {
                TableRow row = new TableRow();
                // One single-cell row per name, in the order GetDatabaseTables returns them.
                TableCell cell = new TableCell { Text = tab };
                row.Cells.Add(cell);

                table.Rows.Add(row);
            }
            return WrapBody(table, heading);
        }

        /*
         * Generate a HTML table, that can be swapped into a template
         */
        public string GetTableSchemaHtml(UseDB database, string tableName)
        {
            string heading = $"Schema for table: {tableName.ToUpper()}{Environment.NewLine}";
            var schema = rawGeneralProvider.GetTableSchema(database, tableName);

            var table = new Table();

            log.LogDebug($"Creating header of table");
            // The header cells come from FieldSchema's property names. Data rows below use the
            // same GetProperties call, so each cell lines up under its header.
            PropertyInfo[] headers = typeof(FieldSchema).GetProperties();

            // TableHeader makes this row render inside thead, which the page style makes bold.
            TableRow headerRow = new TableRow { TableSection = TableRowSection.TableHeader };
            foreach (PropertyInfo prop in headers)
            {
                TableCell headerCell = new TableCell { Text = prop.Name };
                headerRow.Cells.Add(headerCell);
            }
            table.Rows.Add(headerRow);

            foreach (FieldSchema column in schema)
            {
                TableRow row = new TableRow();
                log.LogDebug($"Adding row for field: {column.Name}");
                PropertyInfo[] properties = column.GetType().GetProperties();

                foreach (PropertyInfo prop in properties)
                {
                    // Reads the current property's value from this FieldSchema by name.
                    var data = column.GetType().GetProperty(prop.Name).GetValue(column);
                    TableCell cell = new TableCell();
                    // The Type column shows type names instead of full names. For example,
                    // Nullable<Int32> shows as "Nullable Int32" and String shows as "String".
                    if (prop.Name == "Type")
                    {
                        var nullable = Nullable.GetUnderlyingType((Type)data);
                        if (nullable != null)
                        {
                            log.LogDebug($"{prop.Name} is nullable, including that in name");
                            cell.Text = $"Nullable {((Type)data).GenericTypeArguments[0].Name}";
                        }
                        else
                        {
                            log.LogDebug($"{prop.Name} is not nullable");
                            cell.Text = $"{((Type)data).Name}";
                        }
                    }
                    else if (data != null)
                    {
                        log.LogDebug($"{prop.Name} is a standard field, converting to string");
                        cell.Text = data.ToString();
                    }
                    row.Cells.Add(cell);
                }
                table.Rows.Add(row);
            }
            return WrapBody(table, heading);
        }

        /*
         * Build table in HTML
         */
        private string WrapBody(Table table, string heading)
        {
            log.LogDebug($"Creating HTML page to hold table of data");
            // The begin and end tags must pair in reverse order. Style, head, h1, body and html
            // are each closed by the matching RenderEndTag that follows.
            using (StringWriter sw = new StringWriter())
            {
                using (HtmlTextWriter hw = new HtmlTextWriter(sw))
                {
                    hw.RenderBeginTag(HtmlTextWriterTag.Html);
                    hw.RenderBeginTag(HtmlTextWriterTag.Head);
                    hw.RenderBeginTag(HtmlTextWriterTag.Style);
                    hw.WriteLine("h1   { font-family: sans-serif; }");
                    hw.WriteLine("table    { font-family: sans-serif; padding: 0; border-spacing: 0 }");
                    hw.WriteLine("td, th    { padding-right: 2em; }");
                    hw.WriteLine("thead { font-weight: bold; }");
                    // Shades every even row in its section to make long schemas easier to read.
                    hw.WriteLine("tr:nth-child(even) { background: lightgray; }");
                    hw.RenderEndTag();
                    hw.RenderEndTag();
                    hw.RenderBeginTag(HtmlTextWriterTag.Body);
                    hw.RenderBeginTag(HtmlTextWriterTag.H1);
                    hw.Write(heading);
                    hw.RenderEndTag();
                    table.RenderControl(hw);
                    hw.RenderEndTag();
                    hw.RenderEndTag();
                }
                // Returns the buffered page as one string after all tags are closed.
                return sw.ToString();
            }
        }
    }
}
