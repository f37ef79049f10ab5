// Stand-in for SQL Server for this project's local runs and tests: the TDS 7.4 wire format
// (packets, the tokens the server sends, and the RPC parameters the client sends), as far as
// System.Data.SqlClient needs it.
using System.Buffers.Binary;
using System.Numerics;
using System.Text;

/// <summary>Reads and writes TDS messages (one or more packets) on a client connection.</summary>
sealed class TdsStream(Stream s)
{
    public int PacketSize = 4096;

    /// <summary>Next message: packet type, status of its first packet, payload. Null at end of stream.</summary>
    public (byte type, byte status, byte[] data)? Read()
    {
        var body = new MemoryStream();
        var head = new byte[8];
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            if (!Fill(head)) return null;
            var part = new byte[BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(2)) - 8];
            if (!Fill(part)) return null;
            body.Write(part);
            if (first) (type, status) = (head[0], head[1]);
            if ((head[1] & 1) != 0) return (type, status, body.ToArray());
        }
    }

    bool Fill(byte[] b)
    {
        for (int n = 0, r; n < b.Length; n += r)
            if ((r = s.Read(b, n, b.Length - n)) == 0) return false;
        return true;
    }

    public void Write(byte type, byte[] data)
    {
        int max = PacketSize - 8, id = 1;
        for (int off = 0; off < data.Length || off == 0; off += max)
        {
            int n = Math.Min(max, data.Length - off);
            var p = new byte[n + 8];
            p[0] = type;
            p[1] = (byte)(off + n >= data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(2), (ushort)(n + 8));
            // Header bytes 4 and 5 stay zero in this stub, unlike SQL Server, which puts the
            // session's process id there.
            p[6] = (byte)id++;
            Array.Copy(data, off, p, 8, n);
            s.Write(p);
            if (n == 0) break;
        }
        s.Flush();
    }
}

/// <summary>Cursor over a client message.</summary>
sealed class TdsReader(byte[] b, int pos = 0)
{
    public int Pos = pos;
    public bool More => Pos < b.Length;
    public byte Peek => b[Pos];
    public byte U8() => b[Pos++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(Pos)); Pos += 2; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(Pos)); Pos += 4; return v; }
    public ulong U64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(b.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var v = b.AsSpan(Pos, n).ToArray(); Pos += n; return v; }
    public string Str(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public void SkipAllHeaders() => Pos += (int)U32();
}

/// <summary>One parameter of an RPC request, its value in SQLite storage form.</summary>
sealed record RpcParam(string Name, bool Output, bool Default, object Value);

static class Rpc
{
    static readonly Encoding Ansi = Encoding.GetEncoding(1252);

    /// <summary>The procedure calls in an RPC message (several when the client batches them).</summary>
    public static IEnumerable<(string name, List<RpcParam> ps)> Parse(byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        while (r.More)
        {
            int len = r.U16();
            string name = len == 0xFFFF ? r.U16() switch { 10 => "sp_executesql", var id => "#" + id } : r.Str(len);
            r.U16(); // option flags
            var ps = new List<RpcParam>();
            while (r.More && r.Peek is not (0xFF or 0xFE or 0x80))
            {
                var pname = r.Str(r.U8());
                var status = r.U8();
                ps.Add(new RpcParam(pname, (status & 1) != 0, (status & 2) != 0, Value(r)));
            }
            if (r.More) r.U8();
            yield return (name, ps);
        }
    }

    static object Value(TdsReader r)
    {
        byte t = r.U8();
        switch (t)
        {
            case 0x1F: return null;
            case 0x30: return (long)r.U8();
            case 0x32: return (long)r.U8();
            case 0x34: return (long)(short)r.U16();
            case 0x38: return (long)(int)r.U32();
            case 0x7F: return (long)r.U64();
            case 0x3B: return (double)BitConverter.Int32BitsToSingle((int)r.U32());
            case 0x3E: return BitConverter.Int64BitsToDouble((long)r.U64());
            case 0x3C: case 0x7A: case 0x3D: case 0x3A: return Fixed(r, t, t is 0x3C or 0x3D ? 8 : 4);
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                r.U8();
                int n = r.U8();
                return n == 0 ? null : Fixed(r, t, n);
            case 0x6A: case 0x6C: case 0x37: case 0x3F:
                r.U8(); r.U8();
                int scale = r.U8(), dl = r.U8();
                if (dl == 0) return null;
                bool pos = r.U8() == 1;
                var mag = new BigInteger(r.Bytes(dl - 1), isUnsigned: true);
                // Decimal, numeric and money-like parameters become double here, so digits beyond
                // double precision are rounded, unlike SQL Server, which keeps decimal values
                // exactly up to precision 38.
                return (double)(pos ? mag : -mag) / Math.Pow(10, scale);
            case 0x28: return r.U8() == 0 ? null : Conv.FormatDate(Date(r));
            case 0x29: case 0x2A: case 0x2B:
                int sc = r.U8(), len = r.U8();
                if (len == 0) return null;
                int tl = len - (t == 0x29 ? 0 : t == 0x2A ? 3 : 5);
                var time = new BigInteger(r.Bytes(tl), isUnsigned: true) * BigInteger.Pow(10, 7 - sc);
                if (t == 0x29) return new DateTime((long)time).ToString("HH:mm:ss.fff");
                var d = Date(r).AddTicks((long)time);
                // The offset minutes are folded into the value and the offset itself is dropped,
                // unlike SQL Server, which stores a datetimeoffset together with its offset.
                if (t == 0x2B) d = d.AddMinutes((short)r.U16());
                return Conv.FormatDate(d);
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                int max = r.U16();
                bool text = t is not (0xA5 or 0xAD);
                if (text) r.Bytes(5);
                byte[] raw;
                if (max == 0xFFFF) raw = Plp(r);
                else { int bl = r.U16(); raw = bl == 0xFFFF ? null : r.Bytes(bl); }
                return raw == null ? null : !text ? raw : t is 0xE7 or 0xEF ? Encoding.Unicode.GetString(raw) : Ansi.GetString(raw);
            case 0x23: case 0x63: case 0x22:
                r.U32();
                if (t != 0x22) r.Bytes(5);
                uint ll = r.U32();
                if (ll == 0xFFFFFFFF) return null;
                var lb = r.Bytes((int)ll);
                return t == 0x22 ? lb : t == 0x63 ? Encoding.Unicode.GetString(lb) : Ansi.GetString(lb);
            case 0xF1:
                if (r.U8() != 0) throw new SqlError(8016, "XML schema collections are not supported by the stand-in.");
                var xml = Plp(r);
                return xml == null ? null : Encoding.Unicode.GetString(xml);
            default: throw new SqlError(8016, $"Parameter type 0x{t:X2} is not supported by the stand-in.");
        }
    }

    static DateTime Date(TdsReader r) => new DateTime(1, 1, 1).AddDays(r.U8() | r.U8() << 8 | r.U8() << 16);

    static object Fixed(TdsReader r, byte t, int n)
    {
        switch (t)
        {
            case 0x26: return n switch { 1 => (long)r.U8(), 2 => (long)(short)r.U16(), 4 => (long)(int)r.U32(), _ => (long)r.U64() };
            case 0x68: return (long)r.U8();
            case 0x6D: return n == 4 ? BitConverter.Int32BitsToSingle((int)r.U32()) : BitConverter.Int64BitsToDouble((long)r.U64());
            case 0x24: return new Guid(r.Bytes(16)).ToString("D").ToUpperInvariant();
            case 0x3C: case 0x7A: case 0x6E:
                long m = n == 4 ? (int)r.U32() : (long)((ulong)r.U32() << 32 | r.U32());
                return m / 10000.0;
            default: // datetime, smalldatetime
                var d = n == 4 ? new DateTime(1900, 1, 1).AddDays(r.U16()).AddMinutes(r.U16())
                    : new DateTime(1900, 1, 1).AddDays((int)r.U32()).AddMilliseconds(Math.Round(r.U32() * 10 / 3.0));
                return Conv.FormatDate(d);
        }
    }

    static byte[] Plp(TdsReader r)
    {
        if (r.U64() == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (uint n; (n = r.U32()) != 0;) ms.Write(r.Bytes((int)n));
        return ms.ToArray();
    }
}

/// <summary>Builds the token stream of a server response.</summary>
sealed class Tokens
{
    public const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
    public const int MORE = 1, ERROR = 2, COUNT = 0x10, ATTN = 0x20;
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];   // SQL_Latin1_General_CP1_CI_AS
    readonly MemoryStream ms = new();
    readonly BinaryWriter w;
    public Tokens() => w = new BinaryWriter(ms);

    public byte[] Take() { var b = ms.ToArray(); ms.SetLength(0); return b; }
    public void Discard() => ms.SetLength(0);

    static void BVarchar(BinaryWriter b, string s) { b.Write((byte)s.Length); b.Write(Encoding.Unicode.GetBytes(s)); }

    void Sized(byte token, Action<BinaryWriter> body)
    {
        var m = new MemoryStream();
        body(new BinaryWriter(m));
        w.Write(token); w.Write((ushort)m.Length); w.Write(m.ToArray());
    }

    public void Done(byte token, int status, int cmd, long count)
    {
        w.Write(token); w.Write((ushort)status); w.Write((ushort)cmd); w.Write(count);
    }

    public void Error(SqlError e) => Sized((byte)(e.Severity > 10 ? 0xAA : 0xAB), b =>
    {
        b.Write(e.Number); b.Write((byte)e.State); b.Write((byte)e.Severity);
        b.Write((ushort)e.Message.Length); b.Write(Encoding.Unicode.GetBytes(e.Message));
        BVarchar(b, "sqlstub"); BVarchar(b, ""); b.Write(1);
    });

    public void EnvChange(byte type, string now, string before) => Sized(0xE3, b => { b.Write(type); BVarchar(b, now); BVarchar(b, before); });

    public void EnvChange(byte type, byte[] now, byte[] before) => Sized(0xE3, b =>
    {
        b.Write(type); b.Write((byte)now.Length); b.Write(now); b.Write((byte)before.Length); b.Write(before);
    });

    public void Login(string database, int packetSize)
    {
        EnvChange(1, database, "master");
        EnvChange(7, Collation, []);
        Sized(0xAD, b =>
        {
            b.Write((byte)1); b.Write(new byte[] { 0x74, 0, 0, 4 });
            // Login always acknowledges TDS 7.4 and a fixed product version, whatever the client
            // requested, unlike SQL Server, which reports its own build and agrees on a TDS
            // version with the client.
            BVarchar(b, "Microsoft SQL Server"); b.Write(new byte[] { 16, 0, 0x10, 0 });
        });
        EnvChange(4, packetSize.ToString(), "4096");
        Done(DONE, 0, 0, 0);
    }

    /// <summary>
    /// The reply is fixed and the client's PRELOGIN options are never read, so encryption is never
    /// offered even to a client that requires it, unlike SQL Server, which negotiates it.
    /// </summary>
    public static byte[] PreLogin()
    {
        // VERSION (6 bytes), ENCRYPTION = NOT_SUP, INSTOPT, THREADID (empty), MARS = off, terminator
        byte[] opts = [0, 1, 2, 3, 4], lens = [6, 1, 1, 0, 1];
        var head = new List<byte>();
        var body = new List<byte> { 16, 0, 0x10, 0, 0, 0, 2, 0, 0 };
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++)
        {
            head.AddRange([opts[i], (byte)(off >> 8), (byte)off, 0, lens[i]]);
            off += lens[i];
        }
        head.Add(0xFF);
        return [.. head, .. body];
    }

    public void ReturnStatus(int v) { w.Write((byte)0x79); w.Write(v); }

    public void ReturnValue(int ordinal, string name, TType t, object v)
    {
        bool max = IsMax(t, [v]);
        w.Write((byte)0xAC); w.Write((ushort)ordinal); BVarchar(w, name); w.Write((byte)1);
        w.Write(0); w.Write((ushort)1);
        TypeInfo(t, max);
        Value(t, max, Wire(t, v));
    }

    /// <summary>A result set: COLMETADATA and ROW tokens. Values are converted first, so a
    /// conversion error leaves nothing half-written.</summary>
    public void Result(IList<(string name, TType type)> cols, List<object[]> rows)
    {
        var wire = rows.Select(r => cols.Select((c, i) => Wire(c.type, r[i])).ToArray()).ToList();
        // Whether a text or binary column goes as (max) depends on the lengths of the values
        // actually sent, not on a declared type, so one query can change shape between runs,
        // unlike SQL Server, which uses the column's declared type.
        var max = cols.Select((c, i) => IsMax(c.type, wire.Select(r => r[i]))).ToArray();
        w.Write((byte)0x81); w.Write((ushort)cols.Count);
        for (int i = 0; i < cols.Count; i++)
        {
            w.Write(0); w.Write((ushort)1);
            TypeInfo(cols[i].type, max[i]);
            BVarchar(w, cols[i].name);
        }
        foreach (var r in wire)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < cols.Count; i++) Value(cols[i].type, max[i], r[i]);
        }
    }

    static bool IsMax(TType t, IEnumerable<object> vs) =>
        t.Kind == Kind.Text ? vs.Any(v => v is string s && s.Length > 4000) : t.Kind == Kind.Bin && vs.Any(v => v is byte[] b && b.Length > 8000);

    /// <summary>SQLite storage value to the .NET value sent for type t.</summary>
    static object Wire(TType t, object v)
    {
        v = Conv.To(v, t);
        return v == null ? null : t.Kind switch
        {
            Kind.Int => v,
            Kind.Bit => (long)v != 0,
            Kind.Dec => Math.Round(Convert.ToDecimal(v), Math.Min(t.Scale, 28)),
            Kind.Float => Convert.ToDouble(v),
            Kind.Date => Conv.ParseDate((string)v),
            Kind.Time => TimeSpan.Parse((string)v),
            Kind.Guid => Guid.Parse((string)v),
            _ => v,
        };
    }

    void TypeInfo(TType t, bool max)
    {
        switch (t.Kind)
        {
            case Kind.Int: w.Write((byte)0x26); w.Write((byte)IntSize(t)); break;
            case Kind.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
            case Kind.Dec: w.Write((byte)0x6A); w.Write((byte)17); w.Write((byte)Math.Clamp(t.Prec, 1, 38)); w.Write((byte)Math.Clamp(t.Scale, 0, 38)); break;
            case Kind.Float: w.Write((byte)0x6D); w.Write((byte)(t.Name == "REAL" ? 4 : 8)); break;
            case Kind.Date when t.Name == "DATE": w.Write((byte)0x28); break;
            // A datetimeoffset column is sent as datetime2 without an offset, and datetime2 and
            // time always use scale 7, unlike SQL Server, which sends the declared type and scale.
            case Kind.Date when t.Name is "DATETIME2" or "DATETIMEOFFSET": w.Write((byte)0x2A); w.Write((byte)7); break;
            // Datetime and smalldatetime both go as 8-byte datetime here, whereas SQL Server sends
            // smalldatetime as its 4-byte form.
            case Kind.Date: w.Write((byte)0x6F); w.Write((byte)8); break;
            case Kind.Time: w.Write((byte)0x29); w.Write((byte)7); break;
            case Kind.Guid: w.Write((byte)0x24); w.Write((byte)16); break;
            case Kind.Bin: w.Write((byte)0xA5); w.Write((ushort)(max ? 0xFFFF : 8000)); break;
            // Every text column goes as nvarchar with one fixed collation, whatever its declared
            // type (char, varchar, nchar) or collation, unlike SQL Server.
            default: w.Write((byte)0xE7); w.Write((ushort)(max ? 0xFFFF : 8000)); w.Write(Collation); break;
        }
    }

    static int IntSize(TType t) => t.Name switch { "TINYINT" => 1, "SMALLINT" => 2, "BIGINT" => 8, _ => 4 };

    void Value(TType t, bool max, object v)
    {
        if (t.Kind is Kind.Text or Kind.Bin)
        {
            var bytes = v == null ? null : v as byte[] ?? Encoding.Unicode.GetBytes(v.ToString());
            if (max)
            {
                if (bytes == null) { w.Write(ulong.MaxValue); return; }
                w.Write((ulong)bytes.Length);
                if (bytes.Length > 0) { w.Write(bytes.Length); w.Write(bytes); }
                w.Write(0);
            }
            else if (bytes == null) w.Write((ushort)0xFFFF);
            else { w.Write((ushort)bytes.Length); w.Write(bytes); }
            return;
        }
        if (v == null) { w.Write((byte)0); return; }
        switch (t.Kind)
        {
            case Kind.Int:
                long l = (long)v;
                switch (IntSize(t)) { case 1: w.Write((byte)1); w.Write((byte)l); break; case 2: w.Write((byte)2); w.Write((short)l); break;
                    case 4: w.Write((byte)4); w.Write(checked((int)l)); break; default: w.Write((byte)8); w.Write(l); break; }
                break;
            case Kind.Bit: w.Write((byte)1); w.Write((bool)v); break;
            case Kind.Dec:
                var d = (decimal)v;
                var mag = new BigInteger(decimal.Truncate(Math.Abs(d) * (decimal)Math.Pow(10, t.Scale))).ToByteArray();
                w.Write((byte)17); w.Write((byte)(d < 0 ? 0 : 1));
                w.Write(mag); w.Write(new byte[16 - mag.Length]);
                break;
            case Kind.Float:
                if (t.Name == "REAL") { w.Write((byte)4); w.Write((float)(double)v); } else { w.Write((byte)8); w.Write((double)v); }
                break;
            case Kind.Date:
                var dt = (DateTime)v;
                if (t.Name == "DATE") { w.Write((byte)3); Days(dt); }
                else if (t.Name is "DATETIME2" or "DATETIMEOFFSET") { w.Write((byte)8); Time(dt.TimeOfDay.Ticks); Days(dt); }
                else
                {
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                    int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    w.Write((byte)8); w.Write(days); w.Write((uint)ticks);
                }
                break;
            case Kind.Time: w.Write((byte)5); Time(((TimeSpan)v).Ticks); break;
            case Kind.Guid: w.Write((byte)16); w.Write(((Guid)v).ToByteArray()); break;
        }
    }

    void Days(DateTime d) { int n = (d.Date - DateTime.MinValue).Days; w.Write((byte)n); w.Write((byte)(n >> 8)); w.Write((byte)(n >> 16)); }
    void Time(long ticks) { for (int i = 0; i < 5; i++) w.Write((byte)(ticks >> (8 * i))); }
}
