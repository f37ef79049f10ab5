using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Starts the program once for all tests with the README's start command (the SQL Server, SMS
/// gateway and IIS stand-ins) and stops it at the end. The tests ask the service as a user does,
/// put their own rows in the database and read the SMS the gateway stand-in recorded.
/// </summary>
public class ServiceFixture : IDisposable
{
    public const string Url = "http://127.0.0.1:8080/RestServiceImpl.svc/";
    public const string Database = "Data Source=127.0.0.1,14330;Initial Catalog=School;User ID=sa;Password=stand-in;";
    public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
    public static readonly string Site = Path.Combine(Root, "run", "site");

    public ServiceFixture() { StartScript(""); }

    public void Dispose() { StartScript("stop"); }

    static string FindRoot(string folder)
    {
        return File.Exists(Path.Combine(folder, "start.sh")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));
    }

    static void StartScript(string argument)
    {
        ProcessStartInfo start = new ProcessStartInfo("bash", "start.sh " + argument) { WorkingDirectory = Root, UseShellExecute = false };
        start.EnvironmentVariables["NO_BUILD"] = "1";
        using (Process process = Process.Start(start))
        {
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new InvalidOperationException("start.sh " + argument + " failed: see run/*.log");
        }
    }

    /// <summary>Sends a request and returns the status code and the body, also for an error status.</summary>
    public static KeyValuePair<int, string> Send(string method, string path, byte[] body = null, string contentType = "application/json", IDictionary<string, string> headers = null)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + path);
        request.Method = method;
        request.Proxy = null;
        request.Timeout = 60000;
        foreach (var header in headers ?? new Dictionary<string, string>())
            request.Headers[header.Key] = header.Value;
        if (body != null)
        {
            request.ContentType = contentType;
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
        }
        HttpWebResponse response;
        try { response = (HttpWebResponse)request.GetResponse(); }
        catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
        using (response)
        using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            return new KeyValuePair<int, string>((int)response.StatusCode, reader.ReadToEnd());
    }

    /// <summary>GET of a template such as "GETALLSchool"; the answer as JSON.</summary>
    public static JToken Get(string path)
    {
        var answer = Send("GET", path);
        Assert.True(answer.Key == 200, path + " answered " + answer.Key + ": " + answer.Value);
        return JToken.Parse(answer.Value);
    }

    /// <summary>POST of a JSON body; the answer as JSON.</summary>
    public static JToken Post(string path, object body)
    {
        var answer = Send("POST", path, Encoding.UTF8.GetBytes(body is string ? (string)body : JToken.FromObject(body).ToString()));
        Assert.True(answer.Key == 200, path + " answered " + answer.Key + ": " + answer.Value);
        return JToken.Parse(answer.Value);
    }

    /// <summary>A placeholder picture of the site (src/img), as shipped, in base64 as the service sends it.</summary>
    public static string Placeholder(string name)
    {
        return Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Root, "src", "img", name)));
    }

    /// <summary>Runs SQL on the stand-in with the values as @p0, @p1, ...; the rows it selects.</summary>
    public static DataTable Sql(string sql, params object[] values)
    {
        using (SqlConnection connection = new SqlConnection(Database))
        using (SqlCommand command = new SqlCommand(sql, connection))
        {
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            DataTable table = new DataTable();
            new SqlDataAdapter(command).Fill(table);
            return table;
        }
    }

    /// <summary>The SMS the gateway stand-in recorded so far, oldest first.</summary>
    public static List<JObject> Sms()
    {
        string log = Path.Combine(Root, "run", "sms.jsonl");
        using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var reader = new StreamReader(stream))
            return reader.ReadToEnd().Split('\n').Where(l => l.Trim() != "").Select(JObject.Parse).ToList();
    }
}

[CollectionDefinition("Service")]
public class ServiceCollection : ICollectionFixture<ServiceFixture>
{
}
