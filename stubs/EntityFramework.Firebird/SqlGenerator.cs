// Part of the EntityFramework.Firebird stand-in: turns EF6 command trees into Firebird 3 SQL.
// Each relational node extends the SELECT of its input while the clauses allow it and otherwise
// nests that SELECT as a derived table. Names are double-quoted, paging is FIRST/SKIP, parameters
// are named @name, and constants of SaveChanges commands become parameters.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using System.Text;
using FirebirdSql.Data.FirebirdClient;

namespace EntityFramework.Firebird
{
    internal class SqlGenerator
    {
        /// <summary>
        /// One SELECT under construction; Columns map a member path of the result to its SQL in
        /// the scope of From.
        /// </summary>
        private class Select
        {
            public string From;
            public bool IsJoin;
            public List<string> Where = new List<string>();
            public List<string> GroupBy;
            public List<string> OrderBy;
            public string First;
            public string Skip;
            public bool Distinct;
            public bool Projected;
            public List<KeyValuePair<string, string>> Columns = new List<KeyValuePair<string, string>>();

            public bool IsPlain => Where.Count == 0 && GroupBy == null && OrderBy == null && First == null && Skip == null && !Distinct && !Projected;
        }

        private readonly FbParameterCollection parameters;
        private readonly Dictionary<string, List<KeyValuePair<string, string>>> variables = new Dictionary<string, List<KeyValuePair<string, string>>>();
        private bool constantsAsParameters;
        private int aliasCount;

        private SqlGenerator(FbParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        public static string Generate(DbCommandTree tree, FbParameterCollection parameters)
        {
            var generator = new SqlGenerator(parameters);
            foreach (var parameter in tree.Parameters)
            {
                parameters.Add(new FbParameter(parameter.Key, DbType(parameter.Value)));
            }
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return generator.ToSql(generator.Relation(query.Query), false);
                case DbInsertCommandTree insert:
                    return generator.Insert(insert);
                case DbUpdateCommandTree update:
                    return generator.Update(update);
                // Delete and function command trees throw here, whereas the real provider
                // generates SQL for them, so a SaveChanges that deletes entities fails against
                // this stub.
                default:
                    throw new NotSupportedException($"The Firebird provider does not support {tree.GetType().Name}");
            }
        }

        #region Modification commands

        private string Insert(DbInsertCommandTree tree)
        {
            BindTarget(tree.Target);
            var sql = new StringBuilder("INSERT INTO ").Append(Table(tree.Target)).Append(" (");
            sql.Append(string.Join(", ", tree.SetClauses.Cast<DbSetClause>().Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name))));
            sql.Append(") VALUES (");
            sql.Append(string.Join(", ", tree.SetClauses.Cast<DbSetClause>().Select(c => Scalar(c.Value))));
            return sql.Append(")").Append(Returning(tree.Returning)).ToString();
        }

        private string Update(DbUpdateCommandTree tree)
        {
            BindTarget(tree.Target);
            var sets = tree.SetClauses.Cast<DbSetClause>()
                .Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name) + " = " + Scalar(c.Value)).ToList();
            if (sets.Count == 0)
            {
                // Firebird needs one assignment; the key is set to itself.
                string key = Quote(((EntityType)tree.Target.VariableType.EdmType).KeyMembers[0].Name);
                sets.Add(key + " = " + key);
            }
            return $"UPDATE {Table(tree.Target)} SET {string.Join(", ", sets)} WHERE {Scalar(tree.Predicate)}{Returning(tree.Returning)}";
        }

        private void BindTarget(DbExpressionBinding target)
        {
            constantsAsParameters = true;
            var type = (EntityType)target.VariableType.EdmType;
            variables[target.VariableName] = type.Properties.Select(p => Column(p.Name, Quote(p.Name))).ToList();
        }

        private string Returning(DbExpression returning)
        {
            if (returning == null)
            {
                return "";
            }
            return " RETURNING " + string.Join(", ", Flatten(returning, "").Select(c => c.Value));
        }

        private static string Table(DbExpressionBinding target)
        {
            var set = ((DbScanExpression)target.Expression).Target;
            return Quote(set.Table ?? set.Name);
        }

        #endregion

        #region Relational expressions

        private Select Relation(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression scan:
                {
                    string alias = NewAlias();
                    var type = (EntityType)scan.Target.ElementType;
                    return new Select
                    {
                        From = Quote(scan.Target.Table ?? scan.Target.Name) + " " + Quote(alias),
                        Columns = type.Properties.Select(p => Column(p.Name, Quote(alias) + "." + Quote(p.Name))).ToList()
                    };
                }
                case DbFilterExpression filter:
                {
                    var input = Input(filter.Input, s => s.GroupBy != null || s.Distinct || s.First != null || s.Skip != null);
                    input.Where.Add(Scalar(filter.Predicate));
                    return input;
                }
                case DbProjectExpression project:
                {
                    var input = Input(project.Input, s => s.Distinct);
                    input.Columns = Flatten(project.Projection, "");
                    input.Projected = true;
                    return input;
                }
                case DbSortExpression sort:
                {
                    var input = Input(sort.Input, s => s.First != null || s.Skip != null || s.Distinct);
                    input.OrderBy = sort.SortOrder.Select(OrderKey).ToList();
                    return input;
                }
                case DbSkipExpression skip:
                {
                    var input = Input(skip.Input, s => s.First != null || s.Skip != null || s.Distinct);
                    input.OrderBy = skip.SortOrder.Select(OrderKey).ToList();
                    input.Skip = Scalar(skip.Count);
                    return input;
                }
                case DbLimitExpression limit:
                {
                    var input = Relation(limit.Argument);
                    if (input.First != null)
                    {
                        input = Wrap(input);
                    }
                    input.First = Scalar(limit.Limit);
                    return input;
                }
                case DbDistinctExpression distinct:
                {
                    var input = Relation(distinct.Argument);
                    if (input.First != null || input.Skip != null || input.OrderBy != null)
                    {
                        input = Wrap(input);
                    }
                    input.Distinct = true;
                    return input;
                }
                case DbGroupByExpression groupBy:
                    return GroupBy(groupBy);
                // A full outer join, and a cross join, which is a different expression type, reach
                // the default case and throw here; the real provider translates both.
                case DbJoinExpression join when join.ExpressionKind != DbExpressionKind.FullOuterJoin:
                    return Join(join.Left, join.Right, join.ExpressionKind, join.JoinCondition);
                case DbNewInstanceExpression collection:
                {
                    // A literal collection of rows, such as the single row EF selects Any and
                    // Count from.
                    var rows = collection.Arguments.Select(row =>
                        "SELECT " + string.Join(", ", Flatten(row, "").Select((c, i) => c.Value + " AS " + Quote("C" + (i + 1)))) + " FROM RDB$DATABASE").ToList();
                    var paths = Flatten(((CollectionType)collection.ResultType.EdmType).TypeUsage, "").Select(c => c.Key).ToList();
                    return Derived(rows.Count > 0 ? string.Join(" UNION ALL ", rows) : "SELECT " + string.Join(", ", paths.Select((p, i) => "NULL AS " + Quote("C" + (i + 1)))) + " FROM RDB$DATABASE WHERE 1 = 0", paths);
                }
                default:
                    throw new NotSupportedException($"The Firebird provider does not support the {e.ExpressionKind} expression here");
            }
        }

        /// <summary>
        /// The SELECT of a binding's input, nested first when mustWrap says its clauses would
        /// change meaning; the binding variable then refers to its columns.
        /// </summary>
        private Select Input(DbExpressionBinding binding, Func<Select, bool> mustWrap)
        {
            var input = Relation(binding.Expression);
            if (mustWrap(input))
            {
                input = Wrap(input);
            }
            variables[binding.VariableName] = input.Columns;
            return input;
        }

        private Select GroupBy(DbGroupByExpression groupBy)
        {
            var input = Relation(groupBy.Input.Expression);
            if (!input.IsPlain && !(input.Where.Count > 0 && input.GroupBy == null && input.OrderBy == null && input.First == null && input.Skip == null && !input.Distinct && !input.Projected))
            {
                input = Wrap(input);
            }
            variables[groupBy.Input.VariableName] = input.Columns;
            variables[groupBy.Input.GroupVariableName] = input.Columns;

            var names = ((RowType)((CollectionType)groupBy.ResultType.EdmType).TypeUsage.EdmType).Properties;
            var columns = new List<KeyValuePair<string, string>>();
            var keys = groupBy.Keys.Select(Scalar).ToList();
            for (int i = 0; i < keys.Count; i++)
            {
                columns.Add(Column(names[i].Name, keys[i]));
            }
            for (int i = 0; i < groupBy.Aggregates.Count; i++)
            {
                var aggregate = (DbFunctionAggregate)groupBy.Aggregates[i];
                string arguments = string.Join(", ", aggregate.Arguments.Select(Scalar));
                string sql = $"{AggregateName(aggregate.Function.Name)}({(aggregate.Distinct ? "DISTINCT " : "")}{arguments})";
                columns.Add(Column(names[keys.Count + i].Name, $"CAST({sql} AS {TypeName(aggregate.ResultType)})"));
            }
            input.GroupBy = keys;
            input.Columns = columns;
            input.Projected = true;
            return input;
        }

        private static string AggregateName(string name)
        {
            switch (name)
            {
                case "Count":
                case "BigCount": return "COUNT";
                case "Sum": return "SUM";
                case "Min": return "MIN";
                case "Max": return "MAX";
                // Avg and any other aggregate throw here, whereas the real provider translates Avg
                // to AVG.
                default: throw new NotSupportedException($"The Firebird provider does not support the aggregate {name}");
            }
        }

        private Select Join(DbExpressionBinding leftBinding, DbExpressionBinding rightBinding, DbExpressionKind kind, DbExpression condition)
        {
            var left = Joinable(leftBinding, false);
            var right = Joinable(rightBinding, true);
            string join = kind == DbExpressionKind.InnerJoin ? " INNER JOIN " : " LEFT OUTER JOIN ";
            left.From += join + right.From + " ON " + Scalar(condition);
            left.Columns.AddRange(right.Columns);
            return left;
        }

        /// <summary>
        /// A source that can stand in a join: nested unless it is a plain table (or, on the left,
        /// a plain join); its columns gain the binding variable's name as their first step.
        /// </summary>
        private Select Joinable(DbExpressionBinding binding, bool right)
        {
            var input = Relation(binding.Expression);
            if (!input.IsPlain || (right && input.IsJoin))
            {
                input = Wrap(input);
            }
            variables[binding.VariableName] = input.Columns;
            return new Select
            {
                From = input.From,
                IsJoin = true,
                Columns = input.Columns.Select(c => Column(binding.VariableName + (c.Key.Length > 0 ? "." + c.Key : ""), c.Value)).ToList()
            };
        }

        private string OrderKey(DbSortClause clause)
        {
            return Scalar(clause.Expression) + (clause.Ascending ? "" : " DESC");
        }

        private Select Wrap(Select select)
        {
            return Derived(ToSql(select, false), select.Columns.Select(c => c.Key).ToList());
        }

        private Select Derived(string sql, List<string> paths)
        {
            string alias = NewAlias();
            return new Select
            {
                From = "(" + sql + ") " + Quote(alias),
                Columns = paths.Select((p, i) => Column(p, Quote(alias) + "." + Quote("C" + (i + 1)))).ToList()
            };
        }

        private string ToSql(Select select, bool existsOnly)
        {
            var sql = new StringBuilder("SELECT ");
            if (select.First != null)
            {
                sql.Append("FIRST (").Append(select.First).Append(") ");
            }
            if (select.Skip != null)
            {
                sql.Append("SKIP (").Append(select.Skip).Append(") ");
            }
            if (select.Distinct)
            {
                sql.Append("DISTINCT ");
            }
            if (existsOnly && !select.Distinct && select.GroupBy == null)
            {
                sql.Append("1");
            }
            else
            {
                sql.Append(string.Join(", ", select.Columns.Select((c, i) => c.Value + " AS " + Quote("C" + (i + 1)))));
            }
            sql.Append(" FROM ").Append(select.From);
            if (select.Where.Count > 0)
            {
                sql.Append(" WHERE ").Append(string.Join(" AND ", select.Where.Select(w => "(" + w + ")")));
            }
            if (select.GroupBy != null && select.GroupBy.Count > 0)
            {
                sql.Append(" GROUP BY ").Append(string.Join(", ", select.GroupBy));
            }
            if (select.OrderBy != null && select.OrderBy.Count > 0)
            {
                sql.Append(" ORDER BY ").Append(string.Join(", ", select.OrderBy));
            }
            return sql.ToString();
        }

        /// <summary>
        /// The columns of a row-valued expression, one for each scalar member, nested members
        /// named by their path.
        /// </summary>
        private List<KeyValuePair<string, string>> Flatten(DbExpression e, string path)
        {
            var columns = new List<KeyValuePair<string, string>>();
            if (!(e.ResultType.EdmType is StructuralType type))
            {
                string sql = Scalar(e);
                if (e is DbParameterReferenceExpression || e is DbConstantExpression)
                {
                    // A bare parameter or literal in a select list needs a type Firebird can see.
                    sql = $"CAST({sql} AS {TypeName(e.ResultType)})";
                }
                columns.Add(Column(path, sql));
                return columns;
            }
            switch (e)
            {
                case DbNewInstanceExpression instance:
                    for (int i = 0; i < instance.Arguments.Count; i++)
                    {
                        columns.AddRange(Flatten(instance.Arguments[i], Combine(path, type.Members[i].Name)));
                    }
                    return columns;
                case DbNullExpression _:
                    return Flatten(e.ResultType, path).Select(c => Column(c.Key, "NULL")).ToList();
                default:
                    string source = Path(e, out var variable);
                    foreach (var column in variables[variable])
                    {
                        if (source.Length == 0 || column.Key == source || column.Key.StartsWith(source + "."))
                        {
                            columns.Add(Column(Combine(path, column.Key.Substring(source.Length).TrimStart('.')), column.Value));
                        }
                    }
                    return columns;
            }
        }

        /// <summary>
        /// The member paths of a row or collection-of-rows type, in order.
        /// </summary>
        private static List<KeyValuePair<string, string>> Flatten(TypeUsage type, string path)
        {
            var columns = new List<KeyValuePair<string, string>>();
            if (type.EdmType is CollectionType collection)
            {
                return Flatten(collection.TypeUsage, path);
            }
            if (type.EdmType is StructuralType structural)
            {
                foreach (EdmMember member in structural.Members)
                {
                    columns.AddRange(Flatten(member.TypeUsage, Combine(path, member.Name)));
                }
            }
            else
            {
                columns.Add(Column(path, null));
            }
            return columns;
        }

        #endregion

        #region Scalar expressions

        private string Scalar(DbExpression e)
        {
            switch (e)
            {
                case DbConstantExpression constant:
                    return constantsAsParameters ? AddParameter(constant) : Literal(constant.Value);
                case DbNullExpression _:
                    return e.ResultType.EdmType is PrimitiveType ? $"CAST(NULL AS {TypeName(e.ResultType)})" : "NULL";
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbPropertyExpression _:
                case DbVariableReferenceExpression _:
                {
                    string path = Path(e, out var variable);
                    var column = variables[variable].FirstOrDefault(c => c.Key == path);
                    return column.Value ?? throw new NotSupportedException($"The Firebird provider cannot find {variable}.{path}");
                }
                case DbComparisonExpression comparison:
                    return $"({Scalar(comparison.Left)} {Operator(e.ExpressionKind)} {Scalar(comparison.Right)})";
                case DbAndExpression and:
                    return $"({Scalar(and.Left)} AND {Scalar(and.Right)})";
                case DbOrExpression or:
                    return $"({Scalar(or.Left)} OR {Scalar(or.Right)})";
                case DbNotExpression not when not.Argument is DbIsEmptyExpression notEmpty:
                    return $"EXISTS ({ToSql(Relation(notEmpty.Argument), true)})";
                case DbNotExpression not:
                    return $"(NOT {Scalar(not.Argument)})";
                case DbIsNullExpression isNull:
                    return $"({Scalar(isNull.Argument)} IS NULL)";
                case DbLikeExpression like:
                    return $"({Scalar(like.Argument)} LIKE {Scalar(like.Pattern)}" + (like.Escape is DbNullExpression ? ")" : $" ESCAPE {Scalar(like.Escape)})");
                case DbCaseExpression caseExpression:
                {
                    var sql = new StringBuilder("CASE");
                    for (int i = 0; i < caseExpression.When.Count; i++)
                    {
                        sql.Append(" WHEN ").Append(Scalar(caseExpression.When[i])).Append(" THEN ").Append(Scalar(caseExpression.Then[i]));
                    }
                    return sql.Append(" ELSE ").Append(Scalar(caseExpression.Else)).Append(" END").ToString();
                }
                case DbCastExpression cast:
                    return $"CAST({Scalar(cast.Argument)} AS {TypeName(cast.ResultType)})";
                case DbInExpression inExpression:
                    return $"({Scalar(inExpression.Item)} IN ({string.Join(", ", inExpression.List.Select(Scalar))}))";
                case DbIsEmptyExpression isEmpty:
                    return $"(NOT EXISTS ({ToSql(Relation(isEmpty.Argument), true)}))";
                case DbFunctionExpression function:
                    return Function(function);
                default:
                    throw new NotSupportedException($"The Firebird provider does not support the {e.ExpressionKind} expression");
            }
        }

        private static string Operator(DbExpressionKind kind)
        {
            switch (kind)
            {
                case DbExpressionKind.Equals: return "=";
                case DbExpressionKind.NotEquals: return "<>";
                case DbExpressionKind.GreaterThan: return ">";
                case DbExpressionKind.GreaterThanOrEquals: return ">=";
                case DbExpressionKind.LessThan: return "<";
                case DbExpressionKind.LessThanOrEquals: return "<=";
                default: throw new NotSupportedException($"The Firebird provider does not support the operator {kind}");
            }
        }

        private string Function(DbFunctionExpression function)
        {
            var a = function.Arguments.Select(Scalar).ToList();
            string name = function.Function.NamespaceName == "Edm" ? function.Function.Name : function.Function.FullName;
            switch (name)
            {
                case "ToUpper": return $"UPPER({a[0]})";
                case "Trim": return $"TRIM({a[0]})";
                case "CurrentDateTime": return "LOCALTIMESTAMP";
                // Only these three canonical functions are translated. Others, such as ToLower,
                // Length or Substring, throw here, whereas the real provider translates them.
                default: throw new NotSupportedException($"The Firebird provider does not support the function {name}");
            }
        }

        private string AddParameter(DbConstantExpression constant)
        {
            string name = "p" + parameters.Count;
            parameters.Add(new FbParameter(name, DbType(constant.ResultType)) { Value = constant.Value });
            return "@" + name;
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case string s: return "'" + s.Replace("'", "''") + "'";
                case bool b: return b ? "TRUE" : "FALSE";
                case DateTime d: return "TIMESTAMP '" + d.ToString("yyyy-MM-dd HH:mm:ss.ffff", CultureInfo.InvariantCulture) + "'";
                case int i: return i.ToString(CultureInfo.InvariantCulture);
                // Constants of any other type, such as decimal, long or double, throw here,
                // whereas the real provider writes them as literals.
                default: throw new NotSupportedException($"The Firebird provider cannot write a literal of {value.GetType().Name}");
            }
        }

        #endregion

        #region Names and types

        private static string Path(DbExpression e, out string variable)
        {
            switch (e)
            {
                case DbVariableReferenceExpression reference:
                    variable = reference.VariableName;
                    return "";
                case DbPropertyExpression property:
                    return Combine(Path(property.Instance, out variable), property.Property.Name);
                default:
                    throw new NotSupportedException($"The Firebird provider cannot address the {e.ExpressionKind} expression as a column");
            }
        }

        private static string Combine(string path, string name) => path.Length == 0 ? name : path + "." + name;

        private static KeyValuePair<string, string> Column(string path, string sql) => new KeyValuePair<string, string>(path, sql);

        private string NewAlias() => "T" + ++aliasCount;

        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        private static string TypeName(TypeUsage type)
        {
            var kind = ((PrimitiveType)type.EdmType).PrimitiveTypeKind;
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean: return "BOOLEAN";
                case PrimitiveTypeKind.Int16: return "SMALLINT";
                case PrimitiveTypeKind.Int32: return "INTEGER";
                case PrimitiveTypeKind.Int64: return "BIGINT";
                case PrimitiveTypeKind.Double: return "DOUBLE PRECISION";
                case PrimitiveTypeKind.DateTime: return "TIMESTAMP";
                case PrimitiveTypeKind.String:
                    int length = type.Facets.TryGetValue("MaxLength", false, out Facet m) && !m.IsUnbounded && m.Value is int mv ? mv : 8191;
                    bool fixedLength = type.Facets.TryGetValue("FixedLength", false, out Facet f) && f.Value is bool fv && fv;
                    return length > 8191 ? "BLOB SUB_TYPE TEXT" : $"{(fixedLength ? "CHAR" : "VARCHAR")}({Math.Max(length, 1)})";
                // Decimal, Single and the other unlisted kinds throw here, so a cast or a typed
                // NULL of those types fails, whereas the real provider names their Firebird types.
                default: throw new NotSupportedException($"The Firebird provider does not map {kind}");
            }
        }

        private static FbDbType DbType(TypeUsage type)
        {
            switch (((PrimitiveType)type.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return FbDbType.Boolean;
                case PrimitiveTypeKind.Int16: return FbDbType.SmallInt;
                case PrimitiveTypeKind.Int32: return FbDbType.Integer;
                case PrimitiveTypeKind.Int64: return FbDbType.BigInt;
                case PrimitiveTypeKind.Double: return FbDbType.Double;
                case PrimitiveTypeKind.DateTime: return FbDbType.TimeStamp;
                default: return FbDbType.VarChar;
            }
        }

        #endregion
    }
}
