// Stand-in for SQL Server for this project's local runs and tests: turns parsed T-SQL (ScriptDom
// tree) into SQLite SQL. Variables become SQLite parameters; '+', CAST/CONVERT and the date
// functions become calls to the functions registered in Types.cs.
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

/// <summary>A result column as the translator sees it: name, static type, or the variable a
/// SELECT @v = ... assigns. A null Col stands for a '*'.</summary>
sealed record Col(string Name, TType Type, string Var = null);

sealed class Table
{
    public readonly Dictionary<string, TType> Cols = new(StringComparer.OrdinalIgnoreCase);
    public string Identity;
}

sealed class Translator(Dictionary<string, Table> tables, Func<string, TType> varType)
{
    /// <summary>Variables referenced by the translated SQL, to bind as parameters.</summary>
    public readonly HashSet<string> Vars = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Result columns of the last translated top-level query.</summary>
    public List<Col> Columns;
    readonly List<Dictionary<string, Dictionary<string, TType>>> scopes = [];
    readonly Dictionary<string, Dictionary<string, TType>> ctes = new(StringComparer.OrdinalIgnoreCase);
    static readonly Dictionary<string, TType> NoCols = new();

    /// <summary>
    /// Constructs the translator does not handle throw this NotSupportedException when the
    /// statement is translated, whereas SQL Server would accept and run them.
    /// </summary>
    public static NotSupportedException No(TSqlFragment f) => new($"{f.GetType().Name} is not supported by the SQL Server stand-in");
    public static string Q(string id) => "\"" + id.Replace("\"", "\"\"") + "\"";
    public static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
    public static string Param(string name) => (name.StartsWith("@@") ? "@g_" : "@v_") + Regex.Replace(name.TrimStart('@').ToLowerInvariant(), @"\W", "_");
    static string Last(MultiPartIdentifier m) => m.Identifiers[^1].Value;
    static string Join<T>(IEnumerable<T> xs, Func<T, string> f) => string.Join(", ", xs.Select(f));

    string Var(string name) { Vars.Add(name); return Param(name); }

    // ---- statements ----

    public string Select(SelectStatement s)
    {
        // SELECT ... INTO is rejected here, whereas SQL Server creates the target table from the
        // query.
        if (s.Into != null) throw No(s);
        var sql = With(s.WithCtesAndXmlNamespaces) + Query(s.QueryExpression);
        Columns = lastCols;
        return sql;
    }

    public string Insert(InsertStatement s)
    {
        var spec = s.InsertSpecification;
        if (spec.OutputClause != null || spec.Target is not NamedTableReference target) throw No(s);
        var name = target.SchemaObject.BaseIdentifier.Value;
        tables.TryGetValue(name, out var t);
        var cols = spec.Columns.Count > 0 ? Join(spec.Columns, c => Q(Last(c.MultiPartIdentifier)))
            : t?.Identity != null ? Join(t.Cols.Keys.Where(k => k != t.Identity), Q) : null;
        var src = spec.InsertSource switch
        {
            ValuesInsertSource v when v.IsDefaultValues => " DEFAULT VALUES",
            ValuesInsertSource v => " VALUES " + Join(v.RowValues, r => "(" + Join(r.ColumnValues, Expr) + ")"),
            SelectInsertSource q => " " + Query(q.Select),
            _ => throw No(spec.InsertSource),
        };
        return With(s.WithCtesAndXmlNamespaces) + $"INSERT INTO {Q(name)}{(cols != null ? " (" + cols + ")" : "")}{src}";
    }

    public string Update(UpdateStatement s)
    {
        var spec = s.UpdateSpecification;
        var (target, from, where) = DmlTarget(spec);
        var sets = Join(spec.SetClauses, c => c is AssignmentSetClause a && a.Column != null && a.Variable == null && a.AssignmentKind == AssignmentKind.Equals
            ? Q(Last(a.Column.MultiPartIdentifier)) + " = " + Expr(a.NewValue) : throw No(c));
        scopes.RemoveAt(scopes.Count - 1);
        return With(s.WithCtesAndXmlNamespaces) + $"UPDATE {target} SET {sets}{from}{where}";
    }

    public string Delete(DeleteStatement s)
    {
        var (target, from, where) = DmlTarget(s.DeleteSpecification);
        scopes.RemoveAt(scopes.Count - 1);
        // DELETE with a FROM clause is rejected here, whereas SQL Server accepts DELETE t FROM t
        // JOIN x ON ... and deletes the matching rows of t.
        if (from != "") throw No(s.DeleteSpecification.FromClause);
        return With(s.WithCtesAndXmlNamespaces) + $"DELETE FROM {target}{where}";
    }

    /// <summary>The target of UPDATE/DELETE, and for UPDATE t SET ... FROM t JOIN x ON c the
    /// SQLite form UPDATE t AS a SET ... FROM x WHERE c (inner joins only). Leaves a scope open.</summary>
    (string target, string from, string where) DmlTarget(UpdateDeleteSpecificationBase spec)
    {
        if (spec.TopRowFilter != null || spec.OutputClause != null || spec.Target is not NamedTableReference t) throw No(spec);
        var scope = new Dictionary<string, Dictionary<string, TType>>(StringComparer.OrdinalIgnoreCase);
        scopes.Add(scope);
        var name = t.SchemaObject.BaseIdentifier.Value;
        string target = Q(name), from = "";
        var conds = new List<string>();
        if (spec.FromClause != null)
        {
            var refs = new List<TableReference>();
            void Flatten(TableReference r)
            {
                if (r is QualifiedJoin j && j.QualifiedJoinType == QualifiedJoinType.Inner) { Flatten(j.FirstTableReference); Flatten(j.SecondTableReference); }
                else if (r is JoinParenthesisTableReference p) Flatten(p.Join);
                else refs.Add(r);
            }
            foreach (var r in spec.FromClause.TableReferences) Flatten(r);
            var self = refs.OfType<NamedTableReference>().FirstOrDefault(r =>
                string.Equals(r.Alias?.Value ?? r.SchemaObject.BaseIdentifier.Value, name, StringComparison.OrdinalIgnoreCase)) ?? throw No(spec.FromClause);
            name = self.SchemaObject.BaseIdentifier.Value;
            target = TableRef(self);
            var others = refs.Where(r => r != self).Select(TableRef).ToList();
            void Conds(TableReference r)
            {
                if (r is QualifiedJoin j && j.QualifiedJoinType == QualifiedJoinType.Inner) { Conds(j.FirstTableReference); Conds(j.SecondTableReference); conds.Add(Bool(j.SearchCondition)); }
                else if (r is JoinParenthesisTableReference p) Conds(p.Join);
            }
            foreach (var r in spec.FromClause.TableReferences) Conds(r);
            if (others.Count > 0) from = " FROM " + string.Join(", ", others);
        }
        else scope[name] = tables.TryGetValue(name, out var tb) ? tb.Cols : NoCols;
        if (spec.WhereClause != null) conds.Add(Bool(spec.WhereClause.SearchCondition));
        return (target, from, conds.Count > 0 ? " WHERE " + string.Join(" AND ", conds) : "");
    }

    /// <summary>CREATE TABLE: SQLite DDL with T-SQL types kept as declared types, text columns
    /// in the TSQL collation, IDENTITY as INTEGER PRIMARY KEY AUTOINCREMENT, plus triggers that
    /// convert what is stored into non-text columns as SQL Server would ('05-Jan-2024' into a
    /// datetime, 'True' into a bit).</summary>
    public List<string> CreateTable(CreateTableStatement s, Table t)
    {
        var name = s.SchemaObjectName.BaseIdentifier.Value;
        var defs = new List<string>();
        var sql = new List<string>();
        scopes.Add(new() { [name] = t.Cols });
        foreach (var c in s.Definition.ColumnDefinitions)
        {
            if (c.ComputedColumnExpression != null || c.DataType == null) throw No(c);
            var col = c.ColumnIdentifier.Value;
            var ty = t.Cols[col] = TType.Of(c.DataType);
            if (c.IdentityOptions != null)
            {
                t.Identity = col;
                defs.Add(Q(col) + " INTEGER PRIMARY KEY AUTOINCREMENT");
                // Only the seed is honoured. The column always counts up by one through
                // AUTOINCREMENT, whereas SQL Server also applies the declared IDENTITY increment.
                var seed = c.IdentityOptions.IdentitySeed is IntegerLiteral l ? long.Parse(l.Value) : 1;
                if (seed != 1) sql.Add($"INSERT INTO sqlite_sequence (name, seq) VALUES ({Lit(name)}, {seed - 1})");
                continue;
            }
            var d = Q(col) + " " + ty.Decl + (ty.Kind == Kind.Text ? " COLLATE TSQL" : "");
            foreach (var k in c.Constraints)
                d += k switch
                {
                    NullableConstraintDefinition n => n.Nullable ? "" : " NOT NULL",
                    UniqueConstraintDefinition u => u.IsPrimaryKey && !s.Definition.ColumnDefinitions.Any(x => x.IdentityOptions != null) ? " PRIMARY KEY" : " UNIQUE",
                    _ => "",
                };
            var def = c.DefaultConstraint?.Expression ?? s.Definition.TableConstraints.OfType<DefaultConstraintDefinition>()
                .FirstOrDefault(x => string.Equals(x.Column?.Value, col, StringComparison.OrdinalIgnoreCase))?.Expression;
            if (def != null) d += " DEFAULT (" + Expr(def) + ")";
            defs.Add(d);
        }
        foreach (var u in s.Definition.TableConstraints.OfType<UniqueConstraintDefinition>())
        {
            var cols = u.Columns.Select(x => Last(x.Column.MultiPartIdentifier)).ToList();
            if (t.Identity != null && cols.Count == 1 && string.Equals(cols[0], t.Identity, StringComparison.OrdinalIgnoreCase)) continue;
            defs.Add((u.IsPrimaryKey && t.Identity == null ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", cols.Select(Q)) + ")");
        }
        scopes.Clear();
        sql.Insert(0, $"CREATE {(name.StartsWith('#') ? "TEMP " : "")}TABLE {Q(name)} ({string.Join(", ", defs)})");
        sql.AddRange(Triggers(name, t));
        return sql;
    }

    public static IEnumerable<string> Triggers(string name, Table t)
    {
        var sets = Join(t.Cols.Where(c => c.Key != t.Identity && c.Value.Kind is not (Kind.Text or Kind.Bin)),
            c => $"{Q(c.Key)} = tsql_cast({Q(c.Key)}, {Lit(c.Value.Decl)}, NULL, NULL)");
        foreach (var ev in new[] { "INSERT", "UPDATE" })
        {
            yield return $"DROP TRIGGER IF EXISTS {Q(name + "_conv_" + ev)}";
            if (sets != "")
                yield return $"CREATE TRIGGER {Q(name + "_conv_" + ev)} AFTER {ev} ON {Q(name)} BEGIN UPDATE {Q(name)} SET {sets} WHERE rowid = NEW.rowid; END";
        }
    }

    public string CreateIndex(CreateIndexStatement s)
    {
        var table = s.OnName.BaseIdentifier.Value;
        // Index names get the table name as a prefix. SQLite index names share one namespace per
        // schema, while SQL Server scopes each index name to its table.
        return $"CREATE {(s.Unique ? "UNIQUE " : "")}INDEX {Q(table + "_" + s.Name.Value)} ON {Q(table)} ({Join(s.Columns, c => Q(Last(c.Column.MultiPartIdentifier)) + (c.SortOrder == SortOrder.Descending ? " DESC" : ""))})";
    }

    // ---- queries ----

    List<Col> lastCols = [];

    string With(WithCtesAndXmlNamespaces w)
    {
        if (w == null) return "";
        return "WITH RECURSIVE " + Join(w.CommonTableExpressions, c =>
        {
            var name = c.ExpressionName.Value;
            var sql = Query(c.QueryExpression);
            var names = c.Columns.Count > 0 ? c.Columns.Select(x => x.Value).ToList() : lastCols.Select(x => x?.Name).ToList();
            ctes[name] = Scope(names.Select((n, i) => new Col(n, i < lastCols.Count ? lastCols[i]?.Type : null)));
            return Q(name) + (c.Columns.Count > 0 ? "(" + Join(c.Columns, x => Q(x.Value)) + ")" : "") + " AS (" + sql + ")";
        }) + " ";
    }

    static Dictionary<string, TType> Scope(IEnumerable<Col> cols)
    {
        var d = new Dictionary<string, TType>(StringComparer.OrdinalIgnoreCase);
        foreach (var c in cols) if (!string.IsNullOrEmpty(c?.Name)) d.TryAdd(c.Name, c.Type);
        return d;
    }

    string Query(QueryExpression q)
    {
        string sql;
        TopRowFilter top = null;
        switch (q)
        {
            case QuerySpecification qs: sql = Spec(qs); top = qs.TopRowFilter; break;
            case QueryParenthesisExpression p: sql = Query(p.QueryExpression); break;
            case BinaryQueryExpression b:
                sql = Operand(b.FirstQueryExpression);
                var cols = lastCols;
                sql += b.BinaryQueryExpressionType switch
                {
                    BinaryQueryExpressionType.Union => b.All ? " UNION ALL " : " UNION ",
                    BinaryQueryExpressionType.Except => " EXCEPT ",
                    _ => " INTERSECT ",
                } + Operand(b.SecondQueryExpression);
                lastCols = cols;
                break;
            default: throw No(q);
        }
        var cols2 = lastCols;
        if (q.OrderByClause != null)
            sql += " ORDER BY " + Join(q.OrderByClause.OrderByElements, o => Expr(o.Expression) + (o.SortOrder == SortOrder.Descending ? " DESC" : ""));
        if (top != null)
        {
            if (top.Percent) throw No(top);
            // WITH TIES is not checked, so TOP n WITH TIES returns exactly n rows here. SQL Server
            // also returns the rows that tie with the last one.
            sql += " LIMIT " + Expr(top.Expression);
        }
        else if (q.OffsetClause != null)
            sql += " LIMIT " + (q.OffsetClause.FetchExpression != null ? Expr(q.OffsetClause.FetchExpression) : "-1") + " OFFSET " + Expr(q.OffsetClause.OffsetExpression);
        lastCols = cols2;
        return sql;
    }

    string Operand(QueryExpression q) => q is QuerySpecification { OrderByClause: null, TopRowFilter: null, OffsetClause: null }
        ? Query(q) : "SELECT * FROM (" + Query(q) + ")";

    string Spec(QuerySpecification qs)
    {
        scopes.Add(new(StringComparer.OrdinalIgnoreCase));
        try
        {
            var from = qs.FromClause == null ? "" : " FROM " + Join(qs.FromClause.TableReferences, TableRef);
            var cols = new List<Col>();
            var items = new List<string>();
            foreach (var e in qs.SelectElements)
            {
                switch (e)
                {
                    case SelectScalarExpression se:
                        var name = se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression c ? Last(c.MultiPartIdentifier) : "");
                        items.Add(Expr(se.Expression) + (name != "" ? " AS " + Q(name) : ""));
                        cols.Add(new Col(name, TypeOf(se.Expression)));
                        break;
                    case SelectStarExpression st:
                        items.Add(st.Qualifier == null ? "*" : Q(Last(st.Qualifier)) + ".*");
                        cols.Add(null);
                        break;
                    case SelectSetVariable sv:
                        if (sv.AssignmentKind != AssignmentKind.Equals) throw No(sv);
                        items.Add(Expr(sv.Expression));
                        cols.Add(new Col(sv.Variable.Name, null, sv.Variable.Name));
                        break;
                    default: throw No(e);
                }
            }
            var sql = "SELECT " + (qs.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + string.Join(", ", items) + from;
            if (qs.WhereClause != null) sql += " WHERE " + Bool(qs.WhereClause.SearchCondition);
            if (qs.GroupByClause != null)
                sql += " GROUP BY " + Join(qs.GroupByClause.GroupingSpecifications, g => g is ExpressionGroupingSpecification x ? Expr(x.Expression) : throw No(g));
            if (qs.HavingClause != null) sql += " HAVING " + Bool(qs.HavingClause.SearchCondition);
            lastCols = cols;
            return sql;
        }
        finally { scopes.RemoveAt(scopes.Count - 1); }
    }

    string TableRef(TableReference t)
    {
        var scope = scopes[^1];
        switch (t)
        {
            case NamedTableReference n:
                var name = n.SchemaObject.BaseIdentifier.Value;
                scope[n.Alias?.Value ?? name] = ctes.TryGetValue(name, out var cte) ? cte : tables.TryGetValue(name, out var tb) ? tb.Cols : NoCols;
                return Q(name) + (n.Alias != null ? " AS " + Q(n.Alias.Value) : "");
            case QualifiedJoin j:
                var left = TableRef(j.FirstTableReference);
                var right = TableRef(j.SecondTableReference);
                if (j.SecondTableReference is JoinTableReference) right = "(" + right + ")"; // T-SQL's A JOIN B JOIN C ON c1 ON c2
                var kind = j.QualifiedJoinType switch
                {
                    QualifiedJoinType.Inner => " INNER JOIN ", QualifiedJoinType.LeftOuter => " LEFT JOIN ",
                    QualifiedJoinType.RightOuter => " RIGHT JOIN ", _ => " FULL JOIN ",
                };
                return left + kind + right + " ON " + Bool(j.SearchCondition);
            case UnqualifiedJoin u when u.UnqualifiedJoinType == UnqualifiedJoinType.CrossJoin:
                return TableRef(u.FirstTableReference) + " CROSS JOIN " + TableRef(u.SecondTableReference);
            case JoinParenthesisTableReference p:
                return "(" + TableRef(p.Join) + ")";
            case QueryDerivedTable d when d.Columns.Count == 0:
                var sql = Query(d.QueryExpression);
                scope[d.Alias.Value] = Scope(lastCols);
                return "(" + sql + ") AS " + Q(d.Alias.Value);
            default: throw No(t);
        }
    }

    // ---- expressions ----

    public string Expr(ScalarExpression e)
    {
        switch (e)
        {
            case ColumnReferenceExpression c:
                if (c.ColumnType == ColumnType.Wildcard) return "*";
                var ids = c.MultiPartIdentifier.Identifiers;
                return ids.Count > 1 ? Q(ids[^2].Value) + "." + Q(ids[^1].Value) : Q(ids[0].Value);
            case IntegerLiteral or NumericLiteral or RealLiteral or MoneyLiteral: return ((Literal)e).Value;
            case StringLiteral s: return Lit(s.Value);
            case NullLiteral: return "NULL";
            case BinaryLiteral b: return "X'" + b.Value[2..] + (b.Value.Length % 2 == 1 ? "0" : "") + "'";
            case VariableReference v: return Var(v.Name);
            case GlobalVariableExpression g:
                // @@SPID is a fixed 51 and @@VERSION a fixed text here, whereas SQL Server gives
                // the current session id and its real version string.
                return g.Name.ToUpperInvariant() switch
                {
                    "@@IDENTITY" => "last_insert_rowid()", "@@SPID" => "51", "@@VERSION" => Lit("Microsoft SQL Server stand-in on SQLite"),
                    "@@ROWCOUNT" or "@@TRANCOUNT" or "@@ERROR" => Var(g.Name), _ => throw No(e),
                };
            case ParenthesisExpression p: return "(" + Expr(p.Expression) + ")";
            case UnaryExpression u:
                return u.UnaryExpressionType switch
                {
                    UnaryExpressionType.Negative => "(-" + Expr(u.Expression) + ")",
                    UnaryExpressionType.Positive => Expr(u.Expression),
                    _ => TypeOf(u.Expression)?.Kind == Kind.Bit ? "(1 - " + Expr(u.Expression) + ")" : "(~" + Expr(u.Expression) + ")",
                };
            case BinaryExpression b: return Arith(b);
            case FunctionCall f: return Func(f);
            // TypeOf types LEFT and RIGHT as VARCHAR whatever the input, whereas SQL Server
            // returns nvarchar for nvarchar input.
            case LeftFunctionCall l: return $"substr({Expr(l.Parameters[0])}, 1, {Expr(l.Parameters[1])})";
            case RightFunctionCall r: return $"substr({Expr(r.Parameters[0])}, -({Expr(r.Parameters[1])}))";
            case CastCall c: return Cast(c.Parameter, c.DataType, null);
            case ConvertCall c: return Cast(c.Parameter, c.DataType, c.Style);
            case TryCastCall c: return Cast(c.Parameter, c.DataType, null);
            case TryConvertCall c: return Cast(c.Parameter, c.DataType, c.Style);
            case SearchedCaseExpression s:
                return "CASE" + string.Concat(s.WhenClauses.Select(w => $" WHEN {Bool(w.WhenExpression)} THEN {Expr(w.ThenExpression)}"))
                    + (s.ElseExpression != null ? " ELSE " + Expr(s.ElseExpression) : "") + " END";
            case SimpleCaseExpression s:
                return "CASE" + string.Concat(s.WhenClauses.Select(w => $" WHEN {Compare(s.InputExpression, "=", w.WhenExpression)} THEN {Expr(w.ThenExpression)}"))
                    + (s.ElseExpression != null ? " ELSE " + Expr(s.ElseExpression) : "") + " END";
            case CoalesceExpression c: return "coalesce(" + Join(c.Expressions, Expr) + ")";
            case NullIfExpression n: return $"nullif({Expr(n.FirstExpression)}, {Expr(n.SecondExpression)})";
            case IIfCall i: return $"CASE WHEN {Bool(i.Predicate)} THEN {Expr(i.ThenExpression)} ELSE {Expr(i.ElseExpression)} END";
            case ScalarSubquery s: // SQL Server's error 512 where it yields more than one row
                var saved = lastCols;
                var q = Query(s.QueryExpression);
                lastCols = saved;
                return $"tsql_scalar((SELECT count(*) FROM ({q})), ({q}))";
            case ParameterlessCall p:
                // Every parameterless call other than CURRENT_TIMESTAMP yields the fixed text
                // 'dbo' here. SQL Server returns the actual user or login name for CURRENT_USER,
                // SESSION_USER, SYSTEM_USER and USER.
                return p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? "tsql_now()" : "'dbo'";
            default: throw No(e);
        }
    }

    string Cast(ScalarExpression e, DataTypeReference dt, ScalarExpression style)
    {
        var src = TypeOf(e);
        return $"tsql_cast({Expr(e)}, {Lit(TType.Of(dt).Decl)}, {(style != null ? Expr(style) : "NULL")}, {(src != null ? Lit(src.Decl) : "NULL")})";
    }

    string Arith(BinaryExpression b)
    {
        string l = Expr(b.FirstExpression), r = Expr(b.SecondExpression);
        if (b.BinaryExpressionType == BinaryExpressionType.Add)
        {
            TType tl = TypeOf(b.FirstExpression), tr = TypeOf(b.SecondExpression);
            if (tl?.IsNumeric == true && tr?.IsNumeric == true) return $"({l} + {r})";
            if (tl?.Kind == Kind.Text && tr?.Kind == Kind.Text) return $"({l} || {r})";
            return $"tsql_add({l}, {r})";
        }
        return b.BinaryExpressionType switch
        {
            BinaryExpressionType.Subtract => $"({l} - {r})",
            BinaryExpressionType.Multiply => $"({l} * {r})",
            BinaryExpressionType.Divide => $"({l} / {r})",
            BinaryExpressionType.Modulo => $"({l} % {r})",
            BinaryExpressionType.BitwiseAnd => $"({l} & {r})",
            BinaryExpressionType.BitwiseOr => $"({l} | {r})",
            _ => $"(({l} | {r}) - ({l} & {r}))",
        };
    }

    static string Part(ScalarExpression p) => Lit(p switch
    {
        ColumnReferenceExpression c => Last(c.MultiPartIdentifier),
        Literal l => l.Value,
        _ => throw No(p),
    });

    string Func(FunctionCall f)
    {
        if (f.CallTarget != null) throw No(f);
        var n = f.FunctionName.Value.ToUpperInvariant();
        var a = f.Parameters;
        string A(int i) => Expr(a[i]);
        string All() => Join(a, Expr);
        string over = f.OverClause == null ? "" : " OVER (" +
            (f.OverClause.Partitions.Count > 0 ? "PARTITION BY " + Join(f.OverClause.Partitions, Expr) + " " : "") +
            (f.OverClause.OrderByClause != null ? "ORDER BY " + Join(f.OverClause.OrderByClause.OrderByElements,
                o => Expr(o.Expression) + (o.SortOrder == SortOrder.Descending ? " DESC" : "")) : "") + ")";
        // Several functions here behave unlike SQL Server. SYSDATETIMEOFFSET maps to the same call
        // as GETDATE and is typed as datetime, not datetimeoffset. DATALENGTH uses SQLite's
        // length, which counts characters for text, whereas SQL Server counts bytes, two per
        // character for nvarchar. FORMAT drops a third culture argument. IDENT_CURRENT ignores its
        // table name and gives the connection's last inserted rowid, whereas SQL Server gives the
        // last identity value of the named table from any session.
        return n switch
        {
            "GETDATE" or "SYSDATETIME" or "SYSDATETIMEOFFSET" => "tsql_now()",
            "GETUTCDATE" or "SYSUTCDATETIME" => "tsql_utcnow()",
            "ISNULL" => $"ifnull({A(0)}, {A(1)})",
            "LEN" => $"length(rtrim({A(0)}))",
            "DATALENGTH" => $"length({A(0)})",
            "SUBSTRING" => $"substr({All()})",
            "CHARINDEX" => $"tsql_charindex({A(0)}, {A(1)}, {(a.Count > 2 ? A(2) : "NULL")})",
            "DATEADD" => $"tsql_dateadd({Part(a[0])}, {A(1)}, {A(2)})",
            "DATEDIFF" => $"tsql_datediff({Part(a[0])}, {A(1)}, {A(2)})",
            "DATEPART" => $"tsql_datepart({Part(a[0])}, {A(1)})",
            "DATENAME" => $"tsql_datename({Part(a[0])}, {A(1)})",
            "YEAR" or "MONTH" or "DAY" => $"tsql_datepart('{n}', {A(0)})",
            "EOMONTH" => $"tsql_eomonth({A(0)})",
            "DATEFROMPARTS" => $"tsql_datefromparts({All()})",
            "FORMAT" => $"tsql_format({A(0)}, {A(1)})",
            "SCOPE_IDENTITY" or "IDENT_CURRENT" => "last_insert_rowid()",
            "NEWID" => "tsql_newid()",
            "OBJECT_ID" => $"tsql_object_id({A(0)})",
            "ISNUMERIC" => $"tsql_isnumeric({A(0)})",
            "CONCAT" => "(" + string.Join(" || ", a.Select(x => $"coalesce({Expr(x)}, '')")) + ")",
            "ERROR_MESSAGE" or "ERROR_NUMBER" or "ERROR_SEVERITY" or "ERROR_STATE" => Var("@@" + n),
            "COUNT" or "COUNT_BIG" or "SUM" or "AVG" or "MIN" or "MAX" =>
                $"{(n == "COUNT_BIG" ? "count" : n.ToLowerInvariant())}({(f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "")}{All()}){over}",
            "ROW_NUMBER" or "RANK" or "DENSE_RANK" => $"{n.ToLowerInvariant()}(){over}",
            "LTRIM" or "RTRIM" or "TRIM" or "UPPER" or "LOWER" or "REPLACE" or "ABS" or "ROUND" or "COALESCE" or "NULLIF" => $"{n.ToLowerInvariant()}({All()})",
            _ => throw new NotSupportedException($"function {n} is not supported by the SQL Server stand-in"),
        };
    }

    // ---- conditions ----

    static string Coll(string sql) => $"({sql}) COLLATE TSQL";

    /// <summary>Converts one side of a comparison to the other side's type where SQL Server would
    /// convert implicitly and SQLite would not: strings to dates, bits and numbers.</summary>
    string Coerce(ScalarExpression e, TType other)
    {
        var own = TypeOf(e);
        var sql = Expr(e);
        if (other == null || own?.Kind == other.Kind) return sql;
        bool conv = other.Kind is Kind.Date or Kind.Time ? own == null || own.Kind == Kind.Text
            : other.IsNumeric && own?.Kind == Kind.Text && e is not ColumnReferenceExpression;
        return conv ? $"tsql_cast({sql}, {Lit(other.Decl)}, NULL, NULL)" : sql;
    }

    string Compare(ScalarExpression a, string op, ScalarExpression b) =>
        $"{Coll(Coerce(a, TypeOf(b)))} {op} {Coerce(b, TypeOf(a))}";

    public string Bool(BooleanExpression b)
    {
        switch (b)
        {
            case BooleanComparisonExpression c:
                return Compare(c.FirstExpression, c.ComparisonType switch
                {
                    BooleanComparisonType.Equals => "=", BooleanComparisonType.GreaterThan => ">", BooleanComparisonType.LessThan => "<",
                    BooleanComparisonType.GreaterThanOrEqualTo or BooleanComparisonType.NotLessThan => ">=",
                    BooleanComparisonType.LessThanOrEqualTo or BooleanComparisonType.NotGreaterThan => "<=",
                    BooleanComparisonType.NotEqualToBrackets or BooleanComparisonType.NotEqualToExclamation => "<>",
                    _ => throw No(c),
                }, c.SecondExpression);
            case BooleanBinaryExpression x:
                return $"({Bool(x.FirstExpression)} {(x.BinaryExpressionType == BooleanBinaryExpressionType.And ? "AND" : "OR")} {Bool(x.SecondExpression)})";
            case BooleanNotExpression n: return "NOT (" + Bool(n.Expression) + ")";
            case BooleanParenthesisExpression p: return "(" + Bool(p.Expression) + ")";
            case BooleanIsNullExpression n: return $"({Expr(n.Expression)}) IS {(n.IsNot ? "NOT " : "")}NULL";
            case InPredicate i:
                var t = TypeOf(i.Expression);
                return $"{Coll(Expr(i.Expression))} {(i.NotDefined ? "NOT " : "")}IN ("
                    + (i.Subquery != null ? Query(i.Subquery.QueryExpression) : Join(i.Values, v => Coerce(v, t))) + ")";
            case LikePredicate l:
                return $"({Expr(l.FirstExpression)}) {(l.NotDefined ? "NOT " : "")}LIKE {Expr(l.SecondExpression)}"
                    + (l.EscapeExpression != null ? " ESCAPE " + Expr(l.EscapeExpression) : "");
            case BooleanTernaryExpression r:
                var tt = TypeOf(r.FirstExpression);
                return $"{Coll(Expr(r.FirstExpression))} {(r.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? "NOT " : "")}BETWEEN "
                    + $"{Coerce(r.SecondExpression, tt)} AND {Coerce(r.ThirdExpression, tt)}";
            case ExistsPredicate e:
                var saved = lastCols;
                var q = "EXISTS (" + Query(e.Subquery.QueryExpression) + ")";
                lastCols = saved;
                return q;
            default: throw No(b);
        }
    }

    // ---- static types ----

    TType ColType(ColumnReferenceExpression c)
    {
        var ids = c.MultiPartIdentifier?.Identifiers;
        if (ids == null) return null;
        for (int i = scopes.Count - 1; i >= 0; i--)
        {
            if (ids.Count > 1)
            {
                if (scopes[i].TryGetValue(ids[^2].Value, out var cols) && cols.TryGetValue(ids[^1].Value, out var t)) return t;
            }
            else
                foreach (var cols in scopes[i].Values)
                    if (cols.TryGetValue(ids[0].Value, out var t)) return t;
        }
        return null;
    }

    static readonly TType Int = new("INT"), BigInt = new("BIGINT"), DateTime = new("DATETIME"), NVarChar = new("NVARCHAR");

    public TType TypeOf(ScalarExpression e) => e switch
    {
        ColumnReferenceExpression c => ColType(c),
        IntegerLiteral i => long.Parse(i.Value) is > int.MaxValue or < int.MinValue ? BigInt : Int,
        NumericLiteral n => new TType("NUMERIC", 38, n.Value.Contains('.') ? n.Value.Length - n.Value.IndexOf('.') - 1 : 0),
        RealLiteral => new TType("FLOAT"),
        MoneyLiteral => new TType("MONEY"),
        StringLiteral s => new TType(s.IsNational ? "NVARCHAR" : "VARCHAR"),
        BinaryLiteral => new TType("VARBINARY"),
        VariableReference v => varType(v.Name),
        GlobalVariableExpression g => g.Name.ToUpperInvariant() switch { "@@IDENTITY" => new TType("NUMERIC", 38, 0), "@@VERSION" => NVarChar, _ => Int },
        ParenthesisExpression p => TypeOf(p.Expression),
        UnaryExpression u => TypeOf(u.Expression),
        BinaryExpression b => ArithType(TypeOf(b.FirstExpression), TypeOf(b.SecondExpression)),
        CastCall c => TType.Of(c.DataType),
        ConvertCall c => TType.Of(c.DataType),
        TryCastCall c => TType.Of(c.DataType),
        TryConvertCall c => TType.Of(c.DataType),
        FunctionCall f => FuncType(f),
        LeftFunctionCall or RightFunctionCall => new TType("VARCHAR"),
        SearchedCaseExpression s => s.WhenClauses.Select(w => TypeOf(w.ThenExpression)).Append(s.ElseExpression == null ? null : TypeOf(s.ElseExpression)).FirstOrDefault(t => t != null),
        SimpleCaseExpression s => s.WhenClauses.Select(w => TypeOf(w.ThenExpression)).Append(s.ElseExpression == null ? null : TypeOf(s.ElseExpression)).FirstOrDefault(t => t != null),
        CoalesceExpression c => c.Expressions.Select(TypeOf).FirstOrDefault(t => t != null),
        NullIfExpression n => TypeOf(n.FirstExpression),
        IIfCall i => TypeOf(i.ThenExpression) ?? TypeOf(i.ElseExpression),
        ScalarSubquery s => SubqueryType(s),
        ParameterlessCall p => p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? DateTime : NVarChar,
        _ => null,
    };

    TType SubqueryType(ScalarSubquery s)
    {
        var saved = lastCols;
        Query(s.QueryExpression);
        var t = lastCols.Count > 0 ? lastCols[0]?.Type : null;
        lastCols = saved;
        return t;
    }

    static TType ArithType(TType a, TType b)
    {
        if (a == null || b == null) return null;
        if (a.Kind == Kind.Text || b.Kind == Kind.Text)
            return a.Kind == Kind.Text && b.Kind == Kind.Text ? (a.Name.StartsWith('N') ? a : b) : a.IsNumeric ? a : b;
        if (a.Kind == Kind.Date || b.Kind == Kind.Date) return a.Kind == Kind.Date ? a : b;
        int Rank(TType t) => t.Kind switch { Kind.Float => 4, Kind.Dec => 3, _ => t.Name == "BIGINT" ? 2 : 1 };
        return Rank(a) >= Rank(b) ? a : b;
    }

    TType FuncType(FunctionCall f)
    {
        var a = f.Parameters;
        return f.FunctionName.Value.ToUpperInvariant() switch
        {
            "GETDATE" or "SYSDATETIME" or "GETUTCDATE" or "SYSUTCDATETIME" or "SYSDATETIMEOFFSET" or "DATEADD" => DateTime,
            "DATEFROMPARTS" or "EOMONTH" => new TType("DATE"),
            "COUNT" or "LEN" or "DATALENGTH" or "DATEDIFF" or "DATEPART" or "YEAR" or "MONTH" or "DAY" or "CHARINDEX" or "ISNUMERIC"
                or "OBJECT_ID" or "ERROR_NUMBER" or "ERROR_SEVERITY" or "ERROR_STATE" => Int,
            "COUNT_BIG" or "ROW_NUMBER" or "RANK" or "DENSE_RANK" => BigInt,
            "SCOPE_IDENTITY" or "IDENT_CURRENT" => new TType("NUMERIC", 38, 0),
            "ISNULL" or "COALESCE" or "NULLIF" or "MIN" or "MAX" or "SUM" or "AVG" or "ABS" or "ROUND" => a.Count > 0 ? TypeOf(a[0]) : null,
            "NEWID" => new TType("UNIQUEIDENTIFIER"),
            "LTRIM" or "RTRIM" or "TRIM" or "UPPER" or "LOWER" or "REPLACE" or "SUBSTRING" =>
                a.Count > 0 && TypeOf(a[0]) is { Kind: Kind.Text } t ? t : new TType("VARCHAR"),
            "FORMAT" or "DATENAME" or "CONCAT" or "ERROR_MESSAGE" => NVarChar,
            _ => null,
        };
    }
}
