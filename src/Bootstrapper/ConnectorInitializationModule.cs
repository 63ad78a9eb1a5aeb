/*
 * Hooks the storefront connector into EPiServer start-up. During container configuration it scans
 * every referenced assembly and builds the first concrete IStorefrontBootstrapper it finds. That
 * bootstrapper configures the StructureMap container before this module adds its own tools and
 * singletons. The type list is scanned once and shared by the bootstrapper search and the tool
 * registration. At Initialize time, it registers a virtual path provider with the hosting
 * environment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Compilation;
using System.Web.Hosting;
using Prinerio.Storefront.Connector.Features;
using Prinerio.Storefront.Connector.Common.Staging;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using Prinerio.Storefront.Connector.Features.StorefrontTool.Services;
using StructureMap;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
    /// <summary>
    /// The dependency makes EPiServer run ServiceContainerInitialization before this module.
    /// </summary>
    [ModuleDependency(typeof(ServiceContainerInitialization))]
    [InitializableModule]
    public class ConnectorInitializationModule : IConfigurableModule
    {
        public void Initialize(InitializationEngine context)
        {
            HostingEnvironment.RegisterVirtualPathProvider(new StorefrontVirtualPathProvider());
        }

        public void Uninitialize(InitializationEngine context)
        {
        }

        public void Preload(string[] parameters)
        {
        }

        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // ToList runs the reflection scan once, so the bootstrapper search and the tool scan
            // do not each enumerate every assembly's types again.
            var types = GetTypes().ToList();
            var bootstrapper = CreateBootstrapper(types);
            var container = context.StructureMap();

            // Registrations made after this call go into the same container the bootstrapper has
            // just configured.
            bootstrapper.Initialize(container);

            var engine = bootstrapper.GetEngine();
            RegisterStorefrontTools(types, container);

            // Registered as a singleton instance, so every resolution of IStorefrontEngine returns
            // this one engine object taken from the bootstrapper.
            container.Configure(c => c.For<IStorefrontEngine>().Singleton().Use(engine));
            container.Configure(c => c.For<IStagingMigrationService>().Singleton().Use<StagingMigrationService>());
            container.Configure(c => c.For<Features.StagingMigration.Services.IStagingMigrationTool>().Singleton().Use<Features.StagingMigration.Services.StagingMigrationTool>());
            container.Configure(c => c.For<IResourceResolver>().Singleton().Use<ResourceResolver>());
        }

        protected virtual IEnumerable<Type> GetTypes()
        {
            // Assembly.GetTypes throws ReflectionTypeLoadException when any type in an assembly
            // can't be loaded, which would stop ConfigureContainer.
            return BuildManager.GetReferencedAssemblies()
                               .Cast<Assembly>()
                               .SelectMany(x => x.GetTypes());
        }

        protected virtual void RegisterStorefrontTools(IEnumerable<Type> types, IContainer container)
        {
            // IsAbstract is also true for interfaces, so the IStorefrontTool interface itself and
            // abstract bases are skipped. AddType appends each concrete tool as one more
            // IStorefrontTool instance rather than replacing the previous one.
            foreach (var storefrontTool in types.Where(x => !x.IsAbstract && typeof(IStorefrontTool).IsAssignableFrom(x)))
            {
                container.Configure(c => c.AddType(typeof(IStorefrontTool), storefrontTool));
            }
        }

        protected virtual IStorefrontBootstrapper CreateBootstrapper(IEnumerable<Type> types)
        {
            // When several concrete bootstrappers exist, the first in assembly and type
            // enumeration order wins. Activator.CreateInstance below needs a public parameterless
            // constructor.
            var bootstrapperType = types.FirstOrDefault(IsBootstrapper);
            if (bootstrapperType == null)
            {
                throw new InvalidOperationException("Couldn't find bootstrapper class.");
            }

            return (IStorefrontBootstrapper)Activator.CreateInstance(bootstrapperType);
        }

        private static bool IsBootstrapper(Type type)
        {
            return !type.IsAbstract && typeof(IStorefrontBootstrapper).IsAssignableFrom(type);
        }
    }
}
