// Stand-in for IIS, for local runs and tests only. IIS can't be had on Linux and Debian's xsp4 dies
// at start, so this program does what IIS does for this site: it reads the site's .svc file to learn
// the service type, loads that type from the site's bin/, takes the site's Web.config as the
// configuration, and hosts the service with (Mono's) WCF at http://127.0.0.1:<port>/<name>.svc.
// Only what Mono's WCF lacks is bridged, in WebBridge.cs.
//
//   mono Host.exe --site <site folder> [--port 8080]      (the port may also come from HOST_PORT)
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text.RegularExpressions;
using System.Threading;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string site = ".", port = Environment.GetEnvironmentVariable("HOST_PORT");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--site") site = args[++i];
                else if (args[i] == "--port") port = args[++i];
            }
            site = Path.GetFullPath(site).TrimEnd('/');
            port = string.IsNullOrEmpty(port) ? "8080" : port;

            // The .svc names the service, as IIS reads it: <%@ ServiceHost ... Service="X" %>.
            string svc = File.Exists(Path.Combine(site, "RestServiceImpl.svc"))
                ? Path.Combine(site, "RestServiceImpl.svc")
                : Directory.GetFiles(site, "*.svc").First();
            string service = Regex.Match(File.ReadAllText(svc), "Service\\s*=\\s*\"([^\"]+)\"").Groups[1].Value;
            string config = Directory.GetFiles(site).FirstOrDefault(f => Path.GetFileName(f).ToLowerInvariant() == "web.config");
            string address = "http://127.0.0.1:" + port + "/" + Path.GetFileName(svc);

            // The site runs in its own application domain, as under IIS: application base = the site,
            // probing in bin/, configuration file = Web.config, and the data Mono's ASP.NET reads for
            // the application's virtual path ("/") and physical path (the site folder), and to know it
            // is a hosted application (else, once System.Web is loaded, its configuration system reads
            // Host.exe.config instead of the site's Web.config).
            Directory.SetCurrentDirectory(site);
            var setup = new AppDomainSetup { ApplicationBase = site + "/", PrivateBinPath = "bin", ConfigurationFile = config };
            AppDomain domain = AppDomain.CreateDomain("site", null, setup);
            domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            domain.SetData(".appDomain", "*");
            domain.SetData(".appPath", site + "/");
            domain.SetData(".appVPath", "/");
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
            var runner = (SiteRunner)domain.CreateInstanceFromAndUnwrap(typeof(SiteRunner).Assembly.Location, typeof(SiteRunner).FullName);
            Console.WriteLine(runner.Start(service, site, address));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }

    /// <summary>Lives in the site's application domain and hosts the service there.</summary>
    public class SiteRunner : MarshalByRefObject
    {
        ServiceHost host;

        public override object InitializeLifetimeService() { return null; }

        public string Start(string service, string site, string address)
        {
            Type type = FindType(service, Path.Combine(site, "bin"))
                ?? FindType(service, Path.GetDirectoryName(typeof(SiteRunner).Assembly.Location));
            if (type == null)
                throw new TypeLoadException("Service type '" + service + "' not found in " + site + "/bin");
            host = new ServiceHost(type, new Uri(address));
            // webHttp has no session, so .NET's default PerSession makes a new instance for each call;
            // Mono keeps one instance for the whole channel, which then serves every request.
            var instancing = host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
            if (instancing.InstanceContextMode == InstanceContextMode.PerSession) instancing.InstanceContextMode = InstanceContextMode.PerCall;
            foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
                WebBridge.Apply(endpoint);
            host.Open();
            return "Hosting " + service + " from " + site + " at " + address;
        }

        static Type FindType(string name, string dir)
        {
            if (!Directory.Exists(dir)) return null;
            foreach (string dll in Directory.GetFiles(dir, "*.dll"))
            {
                try
                {
                    Assembly a;
                    try { a = Assembly.Load(AssemblyName.GetAssemblyName(dll)); }
                    catch (FileNotFoundException) { a = Assembly.LoadFrom(dll); }
                    Type t = a.GetType(name);
                    if (t != null) return t;
                }
                catch (BadImageFormatException) { }
            }
            return null;
        }
    }
}
