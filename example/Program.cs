using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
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
            ServiceLocator.SetLocator(new StructureMapServiceLocator(container));
            module.Initialize(new EPiServer.Framework.Initialization.InitializationEngine());
            RouteTable.Routes.MapRoute("default", "{controller}/{action}/{id}", new { action = "Index", id = UrlParameter.Optional });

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
            return BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                .Where(x => x.GetName().Name != "System.Web.Helpers")
                .SelectMany(x => x.GetTypes());
        }

        protected override IStorefrontBootstrapper CreateBootstrapper(IEnumerable<Type> types)
        {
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
        public string Get(string page)
        {
            var writer = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page.TrimStart('/'), null, writer));
            return writer.ToString();
        }

        public string Post(string page, string body)
        {
            var writer = new StringWriter();
            HttpRuntime.ProcessRequest(new PostRequest(page.TrimStart('/'), body, writer));
            return writer.ToString();
        }

        public string[] AdminMenu()
        {
            return typeof(CatalogBootstrapper).Assembly.GetTypes()
                .Select(x => x.GetCustomAttribute<GuiPlugInAttribute>())
                .Where(x => x != null)
                .OrderBy(x => x.SortIndex)
                .Select(x => x.Url)
                .ToArray();
        }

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

    public class PostRequest : SimpleWorkerRequest
    {
        private readonly byte[] _body;

        public PostRequest(string page, string body, TextWriter output) : base(page, null, output)
        {
            _body = Encoding.UTF8.GetBytes(body);
        }

        public override string GetHttpVerbName() => "POST";

        public override string GetKnownRequestHeader(int index) =>
            index == HeaderContentType ? "application/x-www-form-urlencoded" :
            index == HeaderContentLength ? _body.Length.ToString() : base.GetKnownRequestHeader(index);

        public override byte[] GetPreloadedEntityBody() => _body;

        public override int GetPreloadedEntityBodyLength() => _body.Length;

        public override bool IsEntireEntityBodyIsPreloaded() => true;
    }

    public static class Program
    {
        public static void Main()
        {
            var directory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            var site = (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", directory);

            foreach (var page in site.AdminMenu())
            {
                Show("GET " + page, site.Get(page));
            }
            Show("POST /StorefrontTool/Execute (Create tables)", site.Post("/StorefrontTool/Execute", "id=0EDD69DF-8443-4A95-8DE7-E5A59892CBD8"));
            Show("POST /StagingMigration/EmptyTables", site.Post("/StagingMigration/EmptyTables", ""));
            Show("POST /StagingMigration/CreateTables", site.Post("/StagingMigration/CreateTables", ""));
            Show("Scheduled job: " + typeof(CatalogImportJob).Name, site.RunScheduledJob());
        }

        private static void Show(string title, string output)
        {
            Console.WriteLine("===== " + title);
            Console.WriteLine(output);
        }
    }
}
