/*
 * Builds a LINQ expression that compares one property of a table row with a search value given as
 * text, for use as a filter predicate over the row parameter passed in. String columns are
 * compared without regard to case by upper-casing both sides. Other columns get the text converted
 * through a Parse method that StringParseMethod picks by property type. Any failure while building
 * is logged and rethrown as ColumnSearchException, with the cause inside.
 */
using NLog;
using static WelleVia.Providers.RawTables.Search;
using System;
using System.Linq.Expressions;
using System.Linq;
using System.Reflection;

namespace WelleVia.Providers.RawTables
{
    internal class DynamicSearch
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns a boolean expression over item, or null when tableType has no property matching
        /// the column. item must be of tableType or a type with the same property, since the
        /// property is read from it by name.
        /// </summary>
        public static Expression CreateSearchExpression(Type tableType, string column, string searchValue, OperatorType comparison, ParameterExpression item)
        {
            PropertyInfo[] props = tableType.GetProperties();
            try
            {
                Expression comparisonStmt = null;
                UnaryExpression valueToCompare = null;
                MethodInfo parseMethod = null;

                // Only a property whose name equals the upper-cased column matches, so column
                // "name" finds a property NAME but not one called Name.
                PropertyInfo columnProperty = props.Where(n => n.Name == column.ToUpper()).SingleOrDefault();

                if (columnProperty != null)
                {
                    // Property exists, lets check types

                    MemberExpression columnValue = Expression.Property(item, columnProperty.Name);

                    if (columnProperty.PropertyType == typeof(string))
                    {
                        // A null searchValue throws here and reaches the caller wrapped in
                        // ColumnSearchException.
                        ConstantExpression searchText = Expression.Constant(searchValue.ToUpper());

                        log.Debug("{0} is a string, comparing with {1}", searchText, column);

                        // Upper-casing the column inside the tree too makes the match
                        // case-insensitive. Searching "smi" with Contains tests
                        // COLUMN.ToUpper().Contains("SMI"), which matches both Smith and SMITHERS.
                        MethodCallExpression toUpperColumn = Expression.Call(columnValue,
                            typeof(string).GetMethod("ToUpper", Type.EmptyTypes));

                        log.Debug("Operator Type is {0}", comparison);

                        switch (comparison)
                        {
                            case OperatorType.Contains:
                                comparisonStmt = Expression.Call(toUpperColumn, typeof(string).GetMethod("Contains", new[] { typeof(string) }), searchText);
                                break;
                            case OperatorType.StartsWith:
                                comparisonStmt = Expression.Call(toUpperColumn, typeof(string).GetMethod("StartsWith", new[] { typeof(string) }), searchText);
                                break;
                            case OperatorType.Equal:
                                comparisonStmt = Expression.Equal(toUpperColumn, searchText);
                                break;
                            case OperatorType.NotEqual:
                                comparisonStmt = Expression.NotEqual(toUpperColumn, searchText);
                                break;
                            // Operators with no text meaning, such as GreaterThan, fall back to
                            // StartsWith.
                            default:
                                comparisonStmt = Expression.Call(toUpperColumn, typeof(string).GetMethod("StartsWith", new[] { typeof(string) }), searchText);
                                break;
                        }

                    }
                    else
                    {
                        // Column type is not a string, attempt to parse the search value

                        log.Debug(
                            "Column type: {2} is not a string, searching {0} with {1}", 
                            columnProperty.Name, 
                            searchValue, 
                            columnProperty.PropertyType
                            );

                        // Throws for any type other than Int16, Int32, Double, DateTime and their
                        // nullable forms; the catch below wraps that exception again.
                        parseMethod = StringParseMethod(columnProperty.PropertyType, searchValue);

                        // The search text stays a string constant and the conversion node applies
                        // the Parse method. So text such as "12x" for an Int32 column fails when
                        // the expression is run, not while it is built.
                        valueToCompare = Expression.Convert(Expression.Constant(searchValue), columnProperty.PropertyType, parseMethod);

                        log.Debug("Operator Type is {0}", comparison);

                        switch (comparison)
                        {
                            // GE GT LE LT EQ NOTEQ

                            case OperatorType.GreaterThan:
                                comparisonStmt = Expression.GreaterThan(columnValue, valueToCompare);
                                break;
                            case OperatorType.GreaterEqual:
                                comparisonStmt = Expression.GreaterThanOrEqual(columnValue, valueToCompare);
                                break;
                            case OperatorType.LessEqual:
                                comparisonStmt = Expression.LessThanOrEqual(columnValue, valueToCompare);
                                break;
                            case OperatorType.LessThan:
                                comparisonStmt = Expression.LessThan(columnValue, valueToCompare);
                                break;
                            case OperatorType.Equal:
                                comparisonStmt = Expression.Equal(columnValue, valueToCompare);
                                break;
                            case OperatorType.NotEqual:
                                comparisonStmt = Expression.NotEqual(columnValue, valueToCompare);
                                break;
                            // Contains, StartsWith and any other operator fall back to Equal for
                            // non-string columns, so Contains with "5" on an int column matches
                            // only 5.
                            default:
                                comparisonStmt = Expression.Equal(columnValue, valueToCompare);
                                break;

                        }
                    }

                }
                return comparisonStmt;
            }
            catch (Exception e)
            {
                // Every failure above, including an unsupported column type, reaches callers as
                // this one exception type, with the original as InnerException.
                log.Error(e);
                throw new ColumnSearchException("An exception occurred processing search terms, please see the innerException for more information", e);
            }
        }

        /// This function returns the appropriate value parsing method for the data type supplied
        private static MethodInfo StringParseMethod(Type type, string searchValue)
        {
            // Each check covers both the plain type and its nullable form and picks the static
            // Parse(string) of the underlying type, so an int? column still uses int.Parse.
            MethodInfo parseMethod = null;

            if (type == typeof(Int32) || type == typeof(Int32?))
            { // CastInt
                log.Debug("{0} is an int32", searchValue);

                parseMethod = typeof(int).GetMethod("Parse", new Type[] { typeof(String) });
            }

            if (type == typeof(Int16) || type == typeof(Int16?))
            { // CastInt
                log.Debug("{0} is an int16", searchValue);

                parseMethod = typeof(Int16).GetMethod("Parse", new Type[] { typeof(String) });
            }

            if (type == typeof(Double) || type == typeof(Double?))
            { //CastDouble
                log.Debug("{0} is an double", searchValue);

                parseMethod = typeof(Double).GetMethod("Parse", new Type[] { typeof(String) });
            }

            if (type == typeof(DateTime?) || type == typeof(DateTime))
            { // CastDateTime
                log.Debug("{0} is a datetime", searchValue);

                parseMethod = typeof(DateTime).GetMethod("Parse", new Type [] { typeof(String) });
            }

            // Reached only when none of the four checks matched, for example for a decimal or bool
            // property.
            if( parseMethod == null )
            {
                throw new ColumnSearchException(string.Format("Property type {0} is not supported, valid types are String, Int16, Int32, Double, and DateTime", type));
            }

            return parseMethod;
        }
    }
}
