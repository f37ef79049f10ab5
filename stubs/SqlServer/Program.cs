// Stand-in for SQL Server for this project's local runs and tests: listens on 127.0.0.1, speaks
// TDS to System.Data.SqlClient and runs the T-SQL it receives on an in-memory SQLite database,
// created afresh at each start from the schema script (--schema db/schema.sql).
// Usage: dotnet SqlServer.dll [--port 14330] [--schema FILE]   (SQLSTUB_PORT also sets the port)
using System.Net;
using System.Net.Sockets;
using System.Text;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
int port = int.Parse(Environment.GetEnvironmentVariable("SQLSTUB_PORT") ?? "14330");
string schema = null;
for (int i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--port") port = int.Parse(args[++i]);
    else if (args[i] == "--schema") schema = args[++i];
}

var db = new Database();
if (schema != null)
    foreach (var e in new Session(db, new Tokens()).Load(File.ReadAllText(schema)))
        Console.Error.WriteLine($"schema {schema}: {e}");

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"ready: SQL Server stand-in listening on 127.0.0.1:{port}");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client, db)) { IsBackground = true }.Start();
}

static void Serve(TcpClient client, Database db)
{
    using var _ = client;
    client.NoDelay = true;
    var tds = new TdsStream(client.GetStream());
    var w = new Tokens();
    var session = new Session(db, w);
    try
    {
        while (tds.Read() is { } m)
        {
            var (type, status, data) = m;
            switch (type)
            {
                case 0x12: tds.Write(4, Tokens.PreLogin()); continue;
                case 0x10:
                    var r = new TdsReader(data, 8);
                    int size = (int)r.U32();
                    r.Pos = 68;
                    int off = r.U16(), len = r.U16();
                    r.Pos = off;
                    w.Login(len > 0 ? r.Str(len) : "master", size);
                    tds.Write(4, w.Take());
                    tds.PacketSize = size;
                    continue;
                case 0x06: w.Discard(); w.Done(Tokens.DONE, Tokens.ATTN, 0, 0); break;
                default: session.Handle(type, status, data); break;
            }
            tds.Write(4, w.Take());
        }
    }
    catch (Exception e) when (e is not IOException) { Console.Error.WriteLine($"connection dropped: {e}"); }
    catch (IOException) { }
    finally { session.Close(); }
}
