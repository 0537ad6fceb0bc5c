/*
 * Plain settable description of a single table column's schema, with an optional size.
 */
using System;
namespace WelleVia.Providers.RawTables
{
    public class FieldSchema
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public int? Size { get; set; }
        public bool PrimaryKey { get; set; }
    }
}
