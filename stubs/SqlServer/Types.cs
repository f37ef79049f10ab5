// Stand-in for SQL Server for this project's local runs and tests: T-SQL types, the conversions
// between them, and the helper functions and collation registered on the SQLite connection.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

enum Kind { Int, Bit, Dec, Float, Date, Time, Text, Bin, Guid }

/// <summary>A T-SQL type reduced to what the stand-in needs. SQLite stores Int/Bit as INTEGER,
/// Dec/Float as REAL, Date/Time/Guid/Text as TEXT (dates as 'yyyy-MM-dd HH:mm:ss.fff') and Bin as BLOB.</summary>
sealed class TType
{
    public readonly string Name; public readonly int Prec, Scale;
    public TType(string name, int prec = 0, int scale = 0)
    {
        Name = name.ToUpperInvariant();
        (Prec, Scale) = Name switch { "MONEY" => (19, 4), "SMALLMONEY" => (10, 4), _ => (prec, scale) };
    }

    public Kind Kind => Name switch
    {
        "TINYINT" or "SMALLINT" or "INT" or "BIGINT" or "INTEGER" => Kind.Int,
        "BIT" => Kind.Bit,
        "DECIMAL" or "NUMERIC" or "MONEY" or "SMALLMONEY" => Kind.Dec,
        "FLOAT" or "REAL" => Kind.Float,
        "DATE" or "DATETIME" or "DATETIME2" or "SMALLDATETIME" or "DATETIMEOFFSET" => Kind.Date,
        "TIME" => Kind.Time,
        "BINARY" or "VARBINARY" or "IMAGE" or "TIMESTAMP" or "ROWVERSION" or "BLOB" => Kind.Bin,
        "UNIQUEIDENTIFIER" => Kind.Guid,
        _ => Kind.Text,
    };
    public bool IsNumeric => Kind is Kind.Int or Kind.Bit or Kind.Dec or Kind.Float;

    /// <summary>Declared column type as written into SQLite: parentheses would be cut off by
    /// GetDataTypeName, so precision and scale are kept as DECIMAL_10_2.</summary>
    public string Decl => Kind == Kind.Dec ? $"{Name}_{Prec}_{Scale}" : Name;

    public static TType Of(DataTypeReference d)
    {
        var ps = (d as ParameterizedDataTypeReference)?.Parameters;
        int P(int i, int def) => ps != null && ps.Count > i && ps[i] is IntegerLiteral l ? int.Parse(l.Value) : def;
        return new TType(d.Name.BaseIdentifier.Value, P(0, 18), P(1, 0));
    }

    /// <summary>From a SQLite declared type (ours, or SQLite's own INTEGER/REAL/TEXT/BLOB).</summary>
    public static TType Parse(string decl)
    {
        if (string.IsNullOrEmpty(decl)) return null;
        var p = decl.Split('_');
        return new TType(p[0] == "REAL" && p.Length == 1 ? "FLOAT" : p[0] == "INTEGER" ? "INT" : p[0],
            p.Length > 2 ? int.Parse(p[1]) : 18, p.Length > 2 ? int.Parse(p[2]) : 0);
    }

    public override string ToString() => Kind == Kind.Dec ? $"{Name}({Prec},{Scale})" : Name;
}

/// <summary>An error reported to the client as a TDS ERROR token.</summary>
sealed class SqlError(int number, string message, int severity = 16, int state = 1) : Exception(message)
{
    public int Number = number, Severity = severity, State = state;
}

static class Conv
{
    public const string DateFmt = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly Regex Canonical = new(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$");
    static readonly Regex NumericDate = new(@"^(\d{1,4})[/.-](\d{1,2})[/.-](\d{1,4})(?:[ T](.*))?$");
    static readonly Dictionary<int, string> Styles = new()
    {
        [1] = "MM/dd/yy", [101] = "MM/dd/yyyy", [2] = "yy.MM.dd", [102] = "yyyy.MM.dd", [3] = "dd/MM/yy",
        [103] = "dd/MM/yyyy", [4] = "dd.MM.yy", [104] = "dd.MM.yyyy", [5] = "dd-MM-yy", [105] = "dd-MM-yyyy",
        [6] = "dd MMM yy", [106] = "dd MMM yyyy", [7] = "MMM dd, yy", [107] = "MMM dd, yyyy", [8] = "HH:mm:ss",
        [108] = "HH:mm:ss", [10] = "MM-dd-yy", [110] = "MM-dd-yyyy", [11] = "yy/MM/dd", [111] = "yyyy/MM/dd",
        [12] = "yyMMdd", [112] = "yyyyMMdd", [20] = "yyyy-MM-dd HH:mm:ss", [120] = "yyyy-MM-dd HH:mm:ss",
        [21] = DateFmt, [121] = DateFmt, [23] = "yyyy-MM-dd", [126] = "yyyy-MM-ddTHH:mm:ss.fff",
        [13] = "dd MMM yyyy HH:mm:ss:fff", [113] = "dd MMM yyyy HH:mm:ss:fff", [14] = "HH:mm:ss:fff", [114] = "HH:mm:ss:fff",
    };
    static readonly string[] IsoFormats = ["yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm",
        "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.FFF"];
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Order of day and month in numeric date strings ("mdy" as us_english, or as SET DATEFORMAT).</summary>
    [ThreadStatic] public static string DateFormat;

    public static bool IsNull(object v) => v == null || v is DBNull;
    public static string FormatDate(DateTime d) => d.ToString(DateFmt, Inv);
    public static bool LooksLikeDate(object v) => v is string s && Canonical.IsMatch(s);

    public static DateTime ParseDate(string s, int style = -1)
    {
        s = s.Trim();
        if (s.Length == 0) return new DateTime(1900, 1, 1);
        if (DateTime.TryParseExact(s, IsoFormats, Inv, DateTimeStyles.None, out var d)) return d;
        var m = NumericDate.Match(s);
        if (m.Success)
        {
            string order = style switch { 1 or 101 or 10 or 110 => "mdy", 3 or 103 or 4 or 104 or 5 or 105 => "dmy",
                2 or 102 or 11 or 111 => "ymd", _ => DateFormat ?? "mdy" };
            int a = int.Parse(m.Groups[1].Value), b = int.Parse(m.Groups[2].Value), c = int.Parse(m.Groups[3].Value);
            if (m.Groups[1].Length == 4) order = "ymd";
            var (y, mo, dd) = order switch { "dmy" => (c, b, a), "ymd" => (a, b, c), "ydm" => (a, c, b), "myd" => (b, a, c), "dym" => (b, c, a), _ => (c, a, b) };
            if (y < 100) y += y < 50 ? 2000 : 1900;
            var time = TimeSpan.Zero;
            if (m.Groups[4].Success && !(DateTime.TryParse("2000-01-01 " + m.Groups[4].Value, Inv, DateTimeStyles.None, out var t) && (time = t.TimeOfDay) >= TimeSpan.Zero))
                throw DateError();
            try { return new DateTime(y, mo, dd) + time; } catch (ArgumentOutOfRangeException) { throw DateError(); }
        }
        if (DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
        throw DateError();
    }

    static SqlError DateError() => new(241, "Conversion failed when converting date and/or time from character string.");

    public static DateTime ToDate(object v) => v switch
    {
        long l => new DateTime(1900, 1, 1).AddDays(l),
        double f => new DateTime(1900, 1, 1).AddDays(f),
        string s => ParseDate(s),
        _ => throw new SqlError(529, "Explicit conversion to datetime is not allowed."),
    };

    public static string FormatDateStyle(DateTime d, int style, bool dateOnly)
    {
        if (Styles.TryGetValue(style, out var f)) return d.ToString(f, Inv);
        if (dateOnly && style <= 0) return d.ToString("yyyy-MM-dd", Inv);
        // Styles missing from the table, such as 9/109 or 22, also land on this style 0 text,
        // where SQL Server gives each its own layout.
        int h = d.Hour % 12 == 0 ? 12 : d.Hour % 12;   // style 0/100: "Jan  5 2024  3:04PM"
        return $"{d.ToString("MMM", Inv)} {d.Day,2} {d.Year} {h,2}:{d:mm}{(d.Hour < 12 ? "AM" : "PM")}";
    }

    static SqlError ConvError(object v, TType t) => v is string
        ? new SqlError(245, $"Conversion failed when converting the varchar value '{v}' to data type {t.Name.ToLowerInvariant()}.")
        : new SqlError(8114, $"Error converting data type to {t.Name.ToLowerInvariant()}.");

    static double ParseNumber(string s, TType t) =>
        double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d) ? d : throw ConvError(s, t);

    /// <summary>Converts a value in SQLite storage form to the storage form of type t, as CAST/CONVERT
    /// would; src is the static type of the value where known.</summary>
    public static object To(object v, TType t, int style = -1, TType src = null)
    {
        if (IsNull(v)) return null;
        switch (t.Kind)
        {
            // Every integer type is held as a long and no range is checked, so 300 cast to
            // TINYINT, or a value past INT's range, is kept, where SQL Server raises an arithmetic
            // overflow error.
            case Kind.Int:
                if (v is string si)
                {
                    si = si.Trim();
                    if (si.Length == 0) return 0L;
                    return long.TryParse(si, NumberStyles.AllowLeadingSign, Inv, out var l) ? l : throw ConvError(si, t);
                }
                return v is double di ? (long)Math.Truncate(di) : v is byte[] ? throw ConvError(v, t) : v;
            case Kind.Bit:
                if (v is string sb)
                {
                    sb = sb.Trim();
                    if (sb.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
                    if (sb.Equals("false", StringComparison.OrdinalIgnoreCase) || sb.Length == 0) return 0L;
                    return ParseNumber(sb, t) != 0 ? 1L : 0L;
                }
                return Convert.ToDouble(v) != 0 ? 1L : 0L;
            // The result is a rounded double and Prec is never checked, so 1000 cast to
            // DECIMAL(3,0) gives 1000 here, while SQL Server raises an arithmetic overflow error.
            case Kind.Dec:
                double dv = v is string sd ? ParseNumber(sd, t) : v is byte[] ? throw ConvError(v, t) : Convert.ToDouble(v);
                return Math.Round(dv, Math.Min(t.Scale, 15), MidpointRounding.AwayFromZero);
            case Kind.Float:
                return v is string sf ? ParseNumber(sf, t) : v is byte[] ? throw ConvError(v, t) : Convert.ToDouble(v);
            // Every date type is kept to the millisecond in DateFmt, unlike SQL Server: DATETIME
            // is not rounded to 1/300 second, SMALLDATETIME is not rounded to the minute,
            // DATETIME2 loses digits past milliseconds and DATETIMEOFFSET loses its offset.
            case Kind.Date:
                var d = v is string s0 ? ParseDate(s0, style) : ToDate(v);
                return FormatDate(t.Name == "DATE" ? d.Date : d);
            case Kind.Time:
                return (v is string st ? ParseDate(st, style) : ToDate(v)).ToString("HH:mm:ss.fff", Inv);
            case Kind.Guid:
                return Guid.TryParse(v.ToString(), out var g) ? g.ToString("D").ToUpperInvariant()
                    : throw new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
            case Kind.Bin:
                // A number always becomes the eight bytes of a long, whatever its declared type,
                // so CAST(1 AS VARBINARY) gives eight bytes here and four in SQL Server.
                return v is string sbin ? Encoding.Latin1.GetBytes(sbin) : v is byte[] ? v : BitConverter.GetBytes(Convert.ToInt64(v)).Reverse().ToArray();
            default:
                return ToText(v, style, src);
        }
    }

    static string ToText(object v, int style, TType src)
    {
        if (v is string s)
        {
            bool date = src?.Kind == Kind.Date || (style >= 0 && Canonical.IsMatch(s));
            return date && Canonical.IsMatch(s) ? FormatDateStyle(ParseDate(s), style, src?.Name == "DATE") : s;
        }
        if (v is long l && src?.Kind == Kind.Dec) v = (double)l; // SQLite keeps a whole decimal as an integer
        if (v is double f)
            return src?.Kind == Kind.Dec ? f.ToString("F" + src.Scale, Inv) : f.ToString(Inv);
        return v is byte[] b ? Encoding.Latin1.GetString(b) : Convert.ToString(v, Inv);
    }

    /// <summary>The T-SQL '+': string concatenation when both sides are strings, else addition.</summary>
    public static object Add(object a, object b)
    {
        if (IsNull(a) || IsNull(b)) return null;
        if (a is string sa && b is string sb) return sa + sb;
        if (a is string && LooksLikeDate(a) && b is not string) return FormatDate(ToDate(a).AddDays(Convert.ToDouble(b)));
        if (a is string x) a = To(x, new TType(b is long ? "BIGINT" : "FLOAT"));
        if (b is string y) b = To(y, new TType(a is long ? "BIGINT" : "FLOAT"));
        return a is long la && b is long lb ? la + lb : Convert.ToDouble(a) + Convert.ToDouble(b);
    }

    static string Part(string p) => p.ToLowerInvariant() switch
    {
        "yy" or "yyyy" or "year" => "year", "qq" or "q" or "quarter" => "quarter", "mm" or "m" or "month" => "month",
        "dy" or "y" or "dayofyear" => "dayofyear", "dd" or "d" or "day" => "day", "wk" or "ww" or "week" => "week",
        "dw" or "w" or "weekday" => "weekday", "hh" or "hour" => "hour", "mi" or "n" or "minute" => "minute",
        "ss" or "s" or "second" => "second", "ms" or "millisecond" => "millisecond",
        _ => throw new SqlError(155, $"'{p}' is not a recognized datepart option."),
    };

    public static DateTime DateAdd(string part, long n, DateTime d) => Part(part) switch
    {
        "year" => d.AddYears((int)n), "quarter" => d.AddMonths(3 * (int)n), "month" => d.AddMonths((int)n),
        "week" => d.AddDays(7 * n), "hour" => d.AddHours(n), "minute" => d.AddMinutes(n), "second" => d.AddSeconds(n),
        "millisecond" => d.AddMilliseconds(n), _ => d.AddDays(n),
    };

    public static long DateDiff(string part, DateTime a, DateTime b) => Part(part) switch
    {
        "year" => b.Year - a.Year, "quarter" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3,
        "month" => (b.Year - a.Year) * 12 + b.Month - a.Month,
        "week" => ((b.Date - a.Date).Days + (int)a.DayOfWeek - (int)b.DayOfWeek) / 7,
        "hour" => (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)).TotalHours,
        "minute" => (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)).TotalMinutes,
        "second" => (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)).TotalSeconds,
        "millisecond" => (long)(b - a).TotalMilliseconds, _ => (b.Date - a.Date).Days,
    };
    static DateTime Trunc(DateTime d, long ticks) => new(d.Ticks - d.Ticks % ticks);

    /// <summary>
    /// Weekday and week always count from Sunday, as SQL Server does under the us_english default
    /// DATEFIRST 7; SET DATEFIRST is not followed here.
    /// </summary>
    public static long DatePart(string part, DateTime d) => Part(part) switch
    {
        "year" => d.Year, "quarter" => (d.Month - 1) / 3 + 1, "month" => d.Month, "dayofyear" => d.DayOfYear,
        "week" => (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1, "weekday" => (int)d.DayOfWeek + 1,
        "hour" => d.Hour, "minute" => d.Minute, "second" => d.Second, "millisecond" => d.Millisecond, _ => d.Day,
    };

    static string Format(object v, string fmt) => v switch
    {
        string s when LooksLikeDate(s) => ParseDate(s).ToString(fmt, Inv),
        long l => l.ToString(fmt, Inv),
        double f => ((decimal)f).ToString(fmt, Inv),
        _ => v.ToString(),
    };

    /// <summary>Registers the functions the translated SQL calls, and the collation TSQL that
    /// compares as SQL Server's default collation does: ignoring case and trailing spaces.</summary>
    public static void Register(SqliteConnection c, Func<string, bool> objectExists)
    {
        // Ordering is by ordinal character codes after case folding, not by the linguistic sort
        // order of SQL Server's collation.
        c.CreateCollation("TSQL", (a, b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase));
        static object N(object v) => v ?? DBNull.Value;
        static object[] A(object[] a) => a.Select(x => x is DBNull ? null : x).ToArray();
        c.CreateFunction("tsql_add", (object a, object b) => N(Add(a, b)), true);
        c.CreateFunction("tsql_cast", (object[] a) =>
        {
            a = A(a);
            return N(To(a[0], TType.Parse((string)a[1]), a[2] is long st ? (int)st : -1, a[3] is string src ? TType.Parse(src) : null));
        }, true);
        c.CreateFunction("tsql_now", () => FormatDate(DateTime.Now), false);
        c.CreateFunction("tsql_utcnow", () => FormatDate(DateTime.UtcNow), false);
        c.CreateFunction("tsql_dateadd", (string p, object n, object d) =>
            IsNull(n) || IsNull(d) ? DBNull.Value : (object)FormatDate(DateAdd(p, Convert.ToInt64(To(n, new TType("BIGINT"))), ToDate(d))), true);
        c.CreateFunction("tsql_datediff", (string p, object a, object b) =>
            IsNull(a) || IsNull(b) ? DBNull.Value : (object)DateDiff(p, ToDate(a), ToDate(b)), true);
        c.CreateFunction("tsql_datepart", (string p, object d) => IsNull(d) ? DBNull.Value : (object)DatePart(p, ToDate(d)), true);
        c.CreateFunction("tsql_datename", (string p, object d) => IsNull(d) ? DBNull.Value
            : Part(p) == "month" ? (object)ToDate(d).ToString("MMMM", Inv) : Part(p) == "weekday" ? ToDate(d).DayOfWeek.ToString()
            : DatePart(p, ToDate(d)).ToString(Inv), true);
        c.CreateFunction("tsql_eomonth", (object d) =>
        {
            if (IsNull(d)) return DBNull.Value;
            var x = ToDate(d);
            return (object)FormatDate(new DateTime(x.Year, x.Month, DateTime.DaysInMonth(x.Year, x.Month)));
        }, true);
        c.CreateFunction("tsql_datefromparts", (object y, object m, object d) => IsNull(y) || IsNull(m) || IsNull(d) ? DBNull.Value
            : (object)FormatDate(new DateTime((int)(long)To(y, new TType("INT")), (int)(long)To(m, new TType("INT")), (int)(long)To(d, new TType("INT")))), true);
        c.CreateFunction("tsql_format", (object v, string f) => IsNull(v) ? DBNull.Value : (object)Format(v, f), true);
        c.CreateFunction("tsql_charindex", (object f, object s, object start) =>
        {
            if (IsNull(f) || IsNull(s)) return DBNull.Value;
            int from = IsNull(start) ? 0 : Math.Max(0, Convert.ToInt32(start) - 1);
            string str = Convert.ToString(s, Inv);
            return from > str.Length ? 0L : (object)(long)(str.IndexOf(Convert.ToString(f, Inv), from, StringComparison.OrdinalIgnoreCase) + 1);
        }, true);
        // Only text that double.TryParse accepts counts, so '$' or '-' alone gives 0 here, while
        // SQL Server's ISNUMERIC returns 1 for them.
        c.CreateFunction("tsql_isnumeric", (object v) => v is long or double || (v is string s && double.TryParse(s, NumberStyles.Float, Inv, out _)) ? 1L : 0L, true);
        // Thrown as an InvalidOperationException, not a SqlError, so it lacks the error number 512
        // that SQL Server sends with this message.
        c.CreateFunction("tsql_scalar", (long rows, object v) => rows > 1 ? throw new InvalidOperationException("Subquery returned more than 1 value. This is not permitted when the subquery follows =, !=, <, <= , >, >= or when the subquery is used as an expression.") : v, true);
        c.CreateFunction("tsql_newid", () => Guid.NewGuid().ToString("D").ToUpperInvariant(), false);
        // An existing object gives 1 rather than its own object id as in SQL Server.
        c.CreateFunction("tsql_object_id", (string n) => objectExists(n) ? 1L : (object)DBNull.Value, false);
    }
}
