using System;

namespace WelleVia
{
    /// <summary>
    /// Attribute class that indentifies the DB property name for a passed in backing field
    /// </summary>
    class DbField : Attribute
    {
        public string FieldName { get; set; }

        /// <summary>
        /// The name given here is the database column name for the property or field the attribute
        /// marks.
        /// </summary>
        public DbField(string name)
        {
            FieldName = name;
        }
    }
}
