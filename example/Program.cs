/*
 * Runs the connector's site inside an ASP.NET host in its own application domain and drives it
 * from the console. Main creates a Site in that domain and reads the admin menu URLs from the
 * connector's GuiPlugIn attributes. It fetches each of those pages, posts three admin forms with
 * fresh anti-forgery tokens, and then runs the catalog import job. Every call travels through a
 * SiteRequest into HttpRuntime. On start, Application_Start builds the StructureMap container,
 * lets SiteInitialization fill and initialize it, and prints what was chosen. Site keeps the
 * cookies between calls, so each posted token matches the cookie of its own page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;
using Prinerio.Storefront.Connector;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Features.StorefrontTool.Services;
using StructureMap;

namespace Example
{
    /// <summary>
    /// The site's start: what EPiServer does when the site starts (log4net, the container, the initialization modules).
    /// </summary>
    public class Global : HttpApplication
    {
        protected void Application_Start()
        {
            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Configured = true;
            var container = new Container(c => StandIn.Register(c));
            var module = new SiteInitialization();
            module.ConfigureContainer(new ServiceConfigurationContext(container));
            // Set after ConfigureContainer and before Initialize, so any lookup through
            // ServiceLocator during initialization sees the registrations the module has just
            // added.
            ServiceLocator.SetLocator(new StructureMapServiceLocator(container));
            module.Initialize(new EPiServer.Framework.Initialization.InitializationEngine());
            // For example, "/StagingMigration/EmptyTables" maps to controller StagingMigration
            // with action EmptyTables, and a path that names only the controller falls back to
            // action Index.
            RouteTable.Routes.MapRoute("default", "{controller}/{action}/{id}", new { action = "Index", id = UrlParameter.Optional });

            // Bootstrapper holds the full type name that SiteInitialization.CreateBootstrapper
            // recorded.
            Console.WriteLine("Bootstrapper: " + module.Bootstrapper);
            Console.WriteLine("Engine: " + container.GetInstance<IStorefrontEngine>().GetType().Name);
            Console.WriteLine("Tools: " + string.Join(", ", container.GetAllInstances<IStorefrontTool>().Select(x => x.Name)));
        }

        protected void Application_PostAuthenticateRequest()
        {
            // The admin menu is opened by a CMS administrator.
            Context.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity("admin"), new[] { "CmsAdmins" });
        }
    }

    public class SiteInitialization : ConnectorInitializationModule
    {
        public string Bootstrapper { get; private set; }

        // Mono has no System.Web.DataVisualization, so the types of System.Web.Helpers (which the views need in bin) can't be listed.
        protected override IEnumerable<Type> GetTypes()
        {
            // Assembly.GetTypes throws ReflectionTypeLoadException when any type of an assembly
            // cannot be loaded, so one such assembly fails the whole sequence. This happens
            // lazily, when the caller enumerates.
            return BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                .Where(x => x.GetName().Name != "System.Web.Helpers")
                .SelectMany(x => x.GetTypes());
        }

        protected override IStorefrontBootstrapper CreateBootstrapper(IEnumerable<Type> types)
        {
            // The base class still chooses the bootstrapper from the listed types; this override
            // only records its full type name for the start-up printout.
            var bootstrapper = base.CreateBootstrapper(types);
            Bootstrapper = bootstrapper.GetType().FullName;
            return bootstrapper;
        }
    }

    /// <summary>
    /// The site's application domain: the scheduler's call and the admin menu's requests.
    /// </summary>
    public class Site : MarshalByRefObject
    {
        // As the administrator's browser does: the cookies the site sets (the anti-forgery cookie) go with each request.
        private readonly Dictionary<string, string> _cookies = new Dictionary<string, string>();

        public string Get(string page) => Send(page, null);

        public string Post(string page, string body) => Send(page, body);

        /// <summary>
        /// Sends one request through the hosted runtime and returns the page output as text. For
        /// example, a response that sets "x=1" and a later one that sets "x=2" leave a single
        /// entry, so the next request sends only "x=2".
        /// </summary>
        private string Send(string page, string body)
        {
            var writer = new StringWriter();
            // The page is taken relative to the application root, so a leading slash is dropped:
            // "/StorefrontTool/Index" becomes "StorefrontTool/Index".
            var request = new SiteRequest(page.TrimStart('/'), body, string.Join("; ", _cookies.Values), writer);
            HttpRuntime.ProcessRequest(request);
            foreach (var cookie in request.SetCookies)
            {
                // Keyed by the text before the first '=', so a cookie that is set again replaces
                // its older value.
                _cookies[cookie.Split('=')[0]] = cookie;
            }
            return writer.ToString();
        }

        /// <summary>
        /// Returns the Url of each type in the connector assembly that carries GuiPlugInAttribute,
        /// ordered by SortIndex; types without the attribute are dropped.
        /// </summary>
        public string[] AdminMenu()
        {
            return typeof(CatalogBootstrapper).Assembly.GetTypes()
                .Select(x => x.GetCustomAttribute<GuiPlugInAttribute>())
                .Where(x => x != null)
                .OrderBy(x => x.SortIndex)
                .Select(x => x.Url)
                .ToArray();
        }

        /// <summary>
        /// The job's result comes back as text, and a thrown exception is turned into its type name
        /// and message, so the console shows a failure like any other output.
        /// </summary>
        public string RunScheduledJob()
        {
            try
            {
                return new CatalogImportJob().Execute();
            }
            catch (Exception exception)
            {
                return exception.GetType().FullName + ": " + exception.Message;
            }
        }
    }

    /// <summary>A GET, or with a body a form POST; sends the cookies and keeps those the response sets.</summary>
    public class SiteRequest : SimpleWorkerRequest
    {
        /// <summary>
        /// Null for a GET; a non-null body, even an empty one, makes the request a POST.
        /// </summary>
        private readonly byte[] _body;
        private readonly string _cookie;

        public SiteRequest(string page, string body, string cookie, TextWriter output) : base(page, null, output)
        {
            _body = body == null ? null : Encoding.UTF8.GetBytes(body);
            _cookie = cookie;
        }

        public List<string> SetCookies { get; } = new List<string>();

        public override string GetHttpVerbName() => _body == null ? "GET" : "POST";

        /// <summary>
        /// The cookie header is always answered with the joined cookies, which is an empty string
        /// before any cookie has been set. Content type and length are given only for a POST.
        /// </summary>
        public override string GetKnownRequestHeader(int index) =>
            index == HeaderCookie ? _cookie :
            _body != null && index == HeaderContentType ? "application/x-www-form-urlencoded" :
            _body != null && index == HeaderContentLength ? _body.Length.ToString() : base.GetKnownRequestHeader(index);

        /// <summary>
        /// Keeps only the name=value part of each Set-Cookie header, for example "a=b; path=/;
        /// HttpOnly" becomes "a=b", and that is what Site sends back.
        /// </summary>
        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index == HeaderSetCookie)
            {
                SetCookies.Add(value.Split(';')[0]);
            }
            base.SendKnownResponseHeader(index, value);
        }

        /// <summary>
        /// The whole body is reported as preloaded, so the runtime reads the form from here; a GET
        /// reports a length of 0.
        /// </summary>
        public override byte[] GetPreloadedEntityBody() => _body;

        public override int GetPreloadedEntityBodyLength() => _body?.Length ?? 0;

        public override bool IsEntireEntityBodyIsPreloaded() => true;
    }

    public static class Program
    {
        public static void Main()
        {
            // The site root is the parent of the directory this program runs from.
            var directory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            // The Site is created in the new application domain, and the object returned is a
            // proxy, so each call below crosses into that domain.
            var site = (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", directory);

            // Fetches every admin page once; ToDictionary throws if two plug-ins share a URL.
            var pages = site.AdminMenu().ToDictionary(page => page, site.Get);
            foreach (var page in pages)
            {
                Show("GET " + page.Key, page.Value);
            }
            // As the browser does, each form posts the anti-forgery token of its page, loaded just before.
            string Token(string page) => "__RequestVerificationToken=" + Regex.Match(site.Get(page), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
            // The tool form is posted with a fixed id plus its token. If a page has no token
            // field, the regex finds no match and an empty token value is sent. Each staging
            // migration form gets its token from a fresh GET of its index page.
            Show("POST /StorefrontTool/Execute (Create tables)", site.Post("/StorefrontTool/Execute", "id=0EDD69DF-8443-4A95-8DE7-E5A59892CBD8&" + Token("/StorefrontTool/Index")));
            Show("POST /StagingMigration/EmptyTables", site.Post("/StagingMigration/EmptyTables", Token("/StagingMigration/Index")));
            Show("POST /StagingMigration/CreateTables", site.Post("/StagingMigration/CreateTables", Token("/StagingMigration/Index")));
            Show("Scheduled job: " + typeof(CatalogImportJob).Name, site.RunScheduledJob());
        }

        private static void Show(string title, string output)
        {
            Console.WriteLine("===== " + title);
            Console.WriteLine(output);
        }
    }
}
