// Stand-in for SQL Server for this project's local runs and tests: the shared SQLite database,
// and per client session the interpreter that runs T-SQL batches, sp_executesql and stored
// procedures, writing results, row counts and errors as TDS tokens.
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

sealed class Database
{
    public readonly SqliteConnection Conn = new("Data Source=:memory:");
    public readonly Dictionary<string, Table> Tables = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, ProcedureStatementBodyBase> Procs = new(StringComparer.OrdinalIgnoreCase);

    public Database()
    {
        Conn.Open();
        // As SQL Server does, an unknown name in double quotes is an error, not a string.
        SQLitePCL.raw.sqlite3_db_config(Conn.Handle, 1013 /* SQLITE_DBCONFIG_DQS_DML */, 0, out _);
        Conv.Register(Conn, n => Tables.ContainsKey(Name(n)) || Procs.ContainsKey(Name(n)));
    }

    public static string Name(string n) => n.Split('.')[^1].Trim('[', ']');

    public static TSqlScript Parse(string sql)
    {
        var script = new TSql160Parser(true).Parse(new StringReader(sql), out var errors);
        if (errors.Count > 0) throw new SqlError(102, $"{errors[0].Message} (line {errors[0].Line})", 15);
        return (TSqlScript)script;
    }
}

sealed class Var(TType type, object value) { public readonly TType Type = type; public object Value = value; }

sealed class Frame(bool inProc)
{
    public readonly bool InProc = inProc;
    public readonly Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
    public int Return;
}

enum Flow { Next, Return, Break, Continue }

/// <summary>One client connection's state. Statements of all sessions run one at a time under a
/// lock on the database; a session in a transaction keeps the lock until it commits or rolls back.</summary>
sealed class Session(Database db, Tokens w)
{
    int tranCount, rowCount, errorNumber;
    long tranId;
    bool locked, noCount;
    string dateFormat = "mdy";
    SqlError caught;
    static readonly TType IntType = new("INT");

    public void Handle(byte type, byte status, byte[] data)
    {
        if (!locked && !Monitor.TryEnter(db, 30000))
        {
            w.Error(new SqlError(1222, "Lock request time out period exceeded."));
            w.Done(Tokens.DONE, Tokens.ERROR, 0, 0);
            return;
        }
        locked = true;
        try
        {
            if ((status & 0x08) != 0) { if (tranCount > 0) Rollback(); noCount = false; dateFormat = "mdy"; }
            Conv.DateFormat = dateFormat;
            if (type == 1) Batch(data);
            else if (type == 3) Rpcs(data);
            else if (type == 0x0E) Transaction(data);
            else throw new SqlError(40000, $"TDS message type {type} is not supported by the stand-in.");
        }
        catch (Exception e) when (e is not IOException)
        {
            w.Error(e as SqlError ?? new SqlError(50000, "SQL Server stand-in failure: " + e.Message));
            w.Done(Tokens.DONE, Tokens.ERROR, 0, 0);
        }
        finally
        {
            if (tranCount == 0) { locked = false; Monitor.Exit(db); }
        }
    }

    public void Close()
    {
        if (!locked) return;
        try { if (tranCount > 0) Rollback(); } catch (Exception) { }
        locked = false;
        Monitor.Exit(db);
    }

    /// <summary>Runs a script of GO-separated batches (the schema); returns what failed.</summary>
    public List<string> Load(string script)
    {
        var failed = new List<string>();
        int line = 0;
        foreach (var batch in Regex.Split(script, @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            try
            {
                foreach (var b in Database.Parse(batch).Batches)
                    foreach (var s in b.Statements)
                        try { Exec(s, new Frame(false)); }
                        catch (SqlError e) { failed.Add($"line {line + s.StartLine}: {e.Message}"); }
            }
            catch (SqlError e) { failed.Add($"batch at line {line + 1}: {e.Message}"); }
            line += batch.Count(c => c == '\n');
            w.Discard();
        }
        return failed;
    }

    void Batch(byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        try
        {
            var f = new Frame(false);
            foreach (var b in Database.Parse(Encoding.Unicode.GetString(data, r.Pos, data.Length - r.Pos)).Batches)
                if (List(b.Statements, f) == Flow.Return) break;
            w.Done(Tokens.DONE, 0, 0, 0);
        }
        catch (SqlError e) { w.Error(e); w.Done(Tokens.DONE, Tokens.ERROR, 0, 0); }
    }

    void Transaction(byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        try
        {
            switch (r.U16())
            {
                case 5: Begin(); break;
                case 7: Commit(); break;
                case 8: Rollback(); break;
                default: throw new SqlError(40000, "This transaction request is not supported by the stand-in.");
            }
            w.Done(Tokens.DONE, 0, 0, 0);
        }
        catch (SqlError e) { w.Error(e); w.Done(Tokens.DONE, Tokens.ERROR, 0, 0); }
    }

    void Rpcs(byte[] data)
    {
        List<(string name, List<RpcParam> ps)> calls;
        try { calls = Rpc.Parse(data).ToList(); }
        catch (Exception e) when (e is SqlError or ArgumentException)
        {
            w.Error(e as SqlError ?? new SqlError(8016, "Malformed RPC request: " + e.Message));
            w.Done(Tokens.DONEPROC, Tokens.ERROR, 0, 0);
            return;
        }
        for (int i = 0; i < calls.Count; i++)
        {
            var (name, ps) = calls[i];
            int more = i < calls.Count - 1 ? Tokens.MORE : 0;
            try
            {
                var (f, names) = Database.Name(name).Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) ? ExecSql(ps) : ExecProc(name, ps);
                w.ReturnStatus(f.Return);
                for (int j = 0; j < ps.Count; j++)
                    if (ps[j].Output && names[j] != null && f.Vars.TryGetValue(names[j], out var v))
                        w.ReturnValue(j, ps[j].Name, v.Type, v.Value);
                w.Done(Tokens.DONEPROC, more, 0, 0);
            }
            catch (SqlError e) { w.Error(e); w.Done(Tokens.DONEPROC, Tokens.ERROR | more, 0, 0); }
        }
    }

    (Frame, string[]) ExecSql(List<RpcParam> ps)
    {
        if (ps.Count == 0 || ps[0].Value is not string sql) throw new SqlError(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
        int k = ps.Count > 1 && ps[1].Value is string && (ps[1].Name == "" || ps[1].Name.Equals("@params", StringComparison.OrdinalIgnoreCase)) ? 2 : 1;
        var decls = k == 2 ? ((ProcedureStatementBodyBase)Database.Parse($"CREATE PROCEDURE p {ps[1].Value} AS RETURN").Batches[0].Statements[0]).Parameters : [];
        var f = new Frame(true);
        var names = Bind(decls, ps.Skip(k).ToList(), f, "sp_executesql",
            p => new SqlError(8178, $"The parameterized query '({ps[1].Value}){sql}' expects the parameter '{p}', which was not supplied."));
        var saved = noCount;
        try
        {
            foreach (var b in Database.Parse(sql).Batches)
                if (List(b.Statements, f) == Flow.Return) break;
        }
        finally { noCount = saved; }
        return (f, new string[k].Concat(names).ToArray());
    }

    (Frame, string[]) ExecProc(string name, List<RpcParam> args)
    {
        var key = Database.Name(name);
        if (!db.Procs.TryGetValue(key, out var p)) throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        var f = new Frame(true);
        var names = Bind(p.Parameters, args, f, key,
            n => new SqlError(201, $"Procedure or function '{key}' expects parameter '{n}', which was not supplied."));
        var saved = noCount;
        try { List(p.StatementList?.Statements ?? [], f); }
        finally { noCount = saved; }
        return (f, names);
    }

    /// <summary>Binds call arguments (by position or by name, case-insensitive) to declared
    /// parameters; missing ones take their default or raise the error SQL Server raises.</summary>
    string[] Bind(IList<ProcedureParameter> decls, List<RpcParam> args, Frame f, string proc, Func<string, SqlError> missing)
    {
        var names = new string[args.Count];
        for (int i = 0; i < args.Count; i++)
        {
            var a = args[i];
            var d = string.IsNullOrEmpty(a.Name)
                ? i < decls.Count ? decls[i] : throw new SqlError(8144, $"Procedure or function {proc} has too many arguments specified.")
                : decls.FirstOrDefault(x => x.VariableName.Value.Equals(a.Name, StringComparison.OrdinalIgnoreCase))
                  ?? throw new SqlError(8145, $"{a.Name} is not a parameter for procedure {proc}.");
            names[i] = d.VariableName.Value;
            var t = TType.Of(d.DataType);
            if (!a.Default) f.Vars[names[i]] = new Var(t, Conv.To(a.Value, t));
        }
        foreach (var d in decls)
        {
            var n = d.VariableName.Value;
            if (f.Vars.ContainsKey(n)) continue;
            if (d.Value == null) throw missing(n);
            var t = TType.Of(d.DataType);
            f.Vars[n] = new Var(t, Conv.To(Eval(d.Value, f), t));
        }
        return names;
    }

    Flow List(IEnumerable<TSqlStatement> list, Frame f)
    {
        foreach (var s in list)
        {
            var fl = Exec(s, f);
            if (fl != Flow.Next) return fl;
        }
        return Flow.Next;
    }

    Flow Exec(TSqlStatement s, Frame f)
    {
        try
        {
            var fl = Run(s, f);
            errorNumber = 0;
            return fl;
        }
        catch (SqliteException e) { throw Map(e); }
        catch (Exception e) when (e is not SqlError)
        {
            throw new SqlError(e is NotSupportedException ? 40000 : e is FormatException or InvalidCastException or OverflowException ? 8114 : 50000, e.Message);
        }
    }

    static SqlError Map(SqliteException e)
    {
        var m = Regex.Match(e.Message, @"^SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline) is { Success: true } x ? x.Groups[1].Value : e.Message;
        if (Regex.Match(m, @"^no such table: (?:\w+\.)?(.*)") is { Success: true } t) return new SqlError(208, $"Invalid object name '{t.Groups[1].Value}'.");
        if (Regex.Match(m, @"^no such column: (?:.*\.)?(.*)") is { Success: true } c) return new SqlError(207, $"Invalid column name '{c.Groups[1].Value}'.");
        if (Regex.Match(m, @"^UNIQUE constraint failed: (\w+)") is { Success: true } u)
            return new SqlError(2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key in object 'dbo.{u.Groups[1].Value}'.", 14);
        if (Regex.Match(m, @"^NOT NULL constraint failed: (\w+)\.(\w+)") is { Success: true } n)
            return new SqlError(515, $"Cannot insert the value NULL into column '{n.Groups[2].Value}', table 'dbo.{n.Groups[1].Value}'; column does not allow nulls.");
        return new SqlError(m.StartsWith("Conversion failed") ? 245 : m.StartsWith("Subquery returned") ? 512 : 50000, m);
    }

    Flow Run(TSqlStatement s, Frame f)
    {
        switch (s)
        {
            case SelectStatement x: Select(x, f); break;
            case InsertStatement x: Dml(f, t => t.Insert(x), 0xC3); break;
            case UpdateStatement x: Dml(f, t => t.Update(x), 0xC5); break;
            case DeleteStatement x: Dml(f, t => t.Delete(x), 0xC4); break;
            case BeginEndBlockStatement x: return List(x.StatementList.Statements, f);
            case DeclareVariableStatement x:
                foreach (var d in x.Declarations)
                {
                    var t = TType.Of(d.DataType);
                    f.Vars[d.VariableName.Value] = new Var(t, d.Value == null ? null : Conv.To(Eval(d.Value, f), t));
                }
                break;
            case SetVariableStatement x when x.Expression != null && x.AssignmentKind == AssignmentKind.Equals:
                Assign(f, x.Variable.Name, Eval(x.Expression, f));
                break;
            case PredicateSetStatement x:
                if (x.Options.HasFlag(SetOptions.NoCount)) noCount = x.IsOn;
                break;
            case SetCommandStatement x:
                foreach (var g in x.Commands.OfType<GeneralSetCommand>().Where(g => g.CommandType == GeneralSetCommandType.DateFormat))
                    dateFormat = Conv.DateFormat = (g.Parameter is Literal l ? l.Value : Eval(g.Parameter, f)?.ToString() ?? "mdy").ToLowerInvariant();
                break;
            case SetOnOffStatement or SetTextSizeStatement or SetTransactionIsolationLevelStatement or SetRowCountStatement or PrintStatement or UseStatement:
                break;
            case IfStatement x:
                return Truth(x.Predicate, f) ? Exec(x.ThenStatement, f) : x.ElseStatement != null ? Exec(x.ElseStatement, f) : Flow.Next;
            case WhileStatement x:
                while (Truth(x.Predicate, f))
                {
                    var fl = Exec(x.Statement, f);
                    if (fl == Flow.Break) break;
                    if (fl == Flow.Return) return fl;
                }
                break;
            case BreakStatement: return Flow.Break;
            case ContinueStatement: return Flow.Continue;
            case ReturnStatement x:
                f.Return = x.Expression == null ? 0 : (int)(long)(Conv.To(Eval(x.Expression, f), IntType) ?? 0L);
                return Flow.Return;
            case BeginTransactionStatement: Begin(); break;
            case CommitTransactionStatement: Commit(); break;
            case RollbackTransactionStatement x when x.Name == null: Rollback(); break;
            case TryCatchStatement x:
                try { return List(x.TryStatements.Statements, f); }
                catch (SqlError e)
                {
                    caught = e;
                    errorNumber = e.Number;
                    return List(x.CatchStatements.Statements, f);
                }
            case RaiseErrorStatement x: RaiseError(x, f); break;
            case ThrowStatement x:
                if (x.ErrorNumber == null) throw caught ?? new SqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
                throw new SqlError((int)(long)Conv.To(Eval(x.ErrorNumber, f), IntType), Eval(x.Message, f)?.ToString(), 16, (int)(long)Conv.To(Eval(x.State, f), IntType));
            case ExecuteStatement x: ExecStatement(x, f); break;
            case ProcedureStatementBody x: db.Procs[x.ProcedureReference.Name.BaseIdentifier.Value] = x; break;
            case CreateTableStatement x:
                var table = new Table();
                foreach (var sql in T(f).CreateTable(x, table)) Sql(sql);
                db.Tables[x.SchemaObjectName.BaseIdentifier.Value] = table;
                break;
            case CreateIndexStatement x: Sql(T(f).CreateIndex(x)); break;
            case CreateViewStatement x:
                var tr = T(f);
                var name = x.SchemaObjectName.BaseIdentifier.Value;
                Sql($"CREATE VIEW {Translator.Q(name)} AS {tr.Select(x.SelectStatement)}");
                var view = db.Tables[name] = new Table();
                foreach (var c in tr.Columns.Where(c => !string.IsNullOrEmpty(c?.Name))) view.Cols.TryAdd(c.Name, c.Type);
                break;
            case DropObjectsStatement x:
                foreach (var o in x.Objects)
                {
                    var n = o.BaseIdentifier.Value;
                    if (x is DropProcedureStatement)
                    {
                        if (!db.Procs.Remove(n) && !x.IsIfExists) throw new SqlError(3701, $"Cannot drop the procedure '{n}', because it does not exist or you do not have permission.");
                        continue;
                    }
                    var kind = x is DropViewStatement ? "VIEW" : x is DropTableStatement ? "TABLE" : throw Translator.No(x);
                    Sql($"DROP {kind} {(x.IsIfExists ? "IF EXISTS " : "")}{Translator.Q(n)}");
                    db.Tables.Remove(n);
                }
                break;
            default: throw Translator.No(s);
        }
        return Flow.Next;
    }

    void RaiseError(RaiseErrorStatement x, Frame f)
    {
        var first = Eval(x.FirstParameter, f);
        var args = new Queue<object>(x.OptionalParameters.Select(p => Eval(p, f)));
        var msg = first is string fmt ? Regex.Replace(fmt, @"%[-+ 0#]*\d*(?:\.\d+)?[sdiuxX]", _ => Convert.ToString(args.Count > 0 ? args.Dequeue() : "(null)") ?? "(null)")
            : $"Error {first}";
        var err = new SqlError(first is string ? 50000 : Convert.ToInt32(first), msg, Convert.ToInt32(Eval(x.SecondParameter, f)), Convert.ToInt32(Eval(x.ThirdParameter, f)));
        if (err.Severity > 10) throw err;
        w.Error(err);
    }

    void ExecStatement(ExecuteStatement x, Frame f)
    {
        var spec = x.ExecuteSpecification;
        if (spec.ExecutableEntity is not ExecutableProcedureReference p || p.ProcedureReference.ProcedureReference == null) throw Translator.No(x);
        var args = p.Parameters.Select(a => new RpcParam(a.Variable?.Name, a.IsOutput, a.ParameterValue is DefaultLiteral,
            a.ParameterValue is DefaultLiteral ? null : Eval(a.ParameterValue, f))).ToList();
        var (pf, names) = ExecProc(p.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value, args);
        for (int i = 0; i < args.Count; i++)
            if (args[i].Output && p.Parameters[i].ParameterValue is VariableReference v) Assign(f, v.Name, pf.Vars[names[i]].Value);
        if (spec.Variable != null) Assign(f, spec.Variable.Name, (long)pf.Return);
        w.ReturnStatus(pf.Return);
        w.Done(Tokens.DONEPROC, Tokens.MORE, 0xE0, 0);
    }

    void Begin()
    {
        if (tranCount++ > 0) return;
        Sql("BEGIN");
        w.EnvChange(8, BitConverter.GetBytes(++tranId), []);
    }

    void Commit()
    {
        if (tranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--tranCount > 0) return;
        Sql("COMMIT");
        w.EnvChange(9, [], BitConverter.GetBytes(tranId));
    }

    void Rollback()
    {
        if (tranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        tranCount = 0;
        Sql("ROLLBACK");
        w.EnvChange(10, [], BitConverter.GetBytes(tranId));
    }

    // ---- running translated SQL ----

    Translator T(Frame f) => new(db.Tables, n => f.Vars.TryGetValue(n, out var v) ? v.Type : null);

    void Sql(string sql)
    {
        using var c = db.Conn.CreateCommand();
        c.CommandText = sql;
        c.ExecuteNonQuery();
    }

    SqliteCommand Cmd(string sql, Translator t, Frame f)
    {
        var c = db.Conn.CreateCommand();
        c.CommandText = sql;
        foreach (var v in t.Vars) c.Parameters.AddWithValue(Translator.Param(v), Value(v, f) ?? DBNull.Value);
        return c;
    }

    object Value(string name, Frame f) => name.ToUpperInvariant() switch
    {
        "@@ROWCOUNT" => rowCount, "@@TRANCOUNT" => tranCount, "@@ERROR" => errorNumber,
        "@@ERROR_MESSAGE" => caught?.Message, "@@ERROR_NUMBER" => caught?.Number, "@@ERROR_SEVERITY" => caught?.Severity, "@@ERROR_STATE" => caught?.State,
        _ => f.Vars.TryGetValue(name, out var v) ? v.Value : throw new SqlError(137, $"Must declare the scalar variable \"{name}\"."),
    };

    void Assign(Frame f, string name, object value)
    {
        if (!f.Vars.TryGetValue(name, out var v)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
        v.Value = Conv.To(value, v.Type);
    }

    object Eval(ScalarExpression e, Frame f)
    {
        var t = T(f);
        using var c = Cmd("SELECT " + t.Expr(e), t, f);
        var v = c.ExecuteScalar();
        return v is DBNull ? null : v;
    }

    bool Truth(BooleanExpression b, Frame f)
    {
        var t = T(f);
        using var c = Cmd($"SELECT CASE WHEN {t.Bool(b)} THEN 1 ELSE 0 END", t, f);
        return (long)c.ExecuteScalar() == 1;
    }

    void Done(Frame f, int cmd, long count) =>
        w.Done(f.InProc ? Tokens.DONEINPROC : Tokens.DONE, Tokens.MORE | (noCount ? 0 : Tokens.COUNT), cmd, count);

    void Dml(Frame f, Func<Translator, string> translate, int cmd)
    {
        var t = T(f);
        using var c = Cmd(translate(t), t, f);
        rowCount = c.ExecuteNonQuery();
        Done(f, cmd, rowCount);
    }

    void Select(SelectStatement x, Frame f)
    {
        var t = T(f);
        using var c = Cmd(t.Select(x), t, f);
        using var r = c.ExecuteReader();
        var cols = t.Columns;
        int n = r.FieldCount;
        if (cols.Any(col => col?.Var != null))
        {
            for (rowCount = 0; r.Read(); rowCount++)
                for (int i = 0; i < n; i++)
                    if (cols[i]?.Var is string v) Assign(f, v, r.GetValue(i));
            return;
        }
        var rows = new List<object[]>();
        var decl = new string[n];
        while (r.Read())
        {
            var row = new object[n];
            r.GetValues(row);
            if (rows.Count == 0) Decls(r, decl);
            rows.Add(row);
        }
        if (rows.Count == 0) Decls(r, decl);
        // Result columns: the translator's names and static types, expanding one '*' over the
        // columns SQLite returned for it; then SQLite's declared column type; then the values.
        var map = new Col[n];
        int stars = cols.Count(col => col == null), k = 0;
        if (stars <= 1 && cols.Count - stars <= n)
            foreach (var col in cols)
                if (col == null) k += n - (cols.Count - 1);
                else map[k++] = col;
        var meta = Enumerable.Range(0, n).Select(i => (map[i]?.Name ?? r.GetName(i), map[i]?.Type ?? Declared(decl[i]) ?? Infer(rows, i))).ToList();
        w.Result(meta, rows);
        rowCount = rows.Count;
        Done(f, 0xC1, rows.Count);
    }

    static void Decls(SqliteDataReader r, string[] decl)
    {
        for (int i = 0; i < decl.Length; i++)
            try { decl[i] = r.GetDataTypeName(i); } catch (InvalidOperationException) { }
    }

    static TType Declared(string decl) => decl is null or "INTEGER" or "REAL" or "TEXT" or "BLOB" ? null : TType.Parse(decl);

    static TType Infer(List<object[]> rows, int i)
    {
        var vs = rows.Select(r => r[i]).Where(v => !Conv.IsNull(v)).ToList();
        if (vs.Any(v => v is byte[])) return new TType("VARBINARY");
        if (vs.Any(v => v is string)) return new TType(vs.All(Conv.LooksLikeDate) ? "DATETIME" : "NVARCHAR");
        if (vs.Any(v => v is double)) return new TType("FLOAT");
        return new TType(vs.All(v => v is long l && l is >= int.MinValue and <= int.MaxValue) ? "INT" : "BIGINT");
    }
}
