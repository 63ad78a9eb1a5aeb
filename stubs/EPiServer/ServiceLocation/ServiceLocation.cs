// Stand-in for EPiServer Framework: service location over the host's StructureMap container, and the initialization
// modules' types (the host calls ConfigureContainer with a context over its container, then Initialize).
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using StructureMap;

namespace EPiServer.ServiceLocation
{
    public interface IServiceLocator : IServiceProvider
    {
        object GetInstance(Type serviceType);

        TService GetInstance<TService>();

        IEnumerable<object> GetAllInstances(Type serviceType);

        IEnumerable<TService> GetAllInstances<TService>();
    }

    public static class ServiceLocator
    {
        /// <summary>The locator the host has set with <see cref="SetLocator"/>.</summary>
        public static IServiceLocator Current { get; private set; }

        public static void SetLocator(IServiceLocator locator) => Current = locator;
    }

    public class StructureMapServiceLocator : IServiceLocator
    {
        private readonly IContainer _container;

        public StructureMapServiceLocator(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public object GetInstance(Type serviceType) => _container.GetInstance(serviceType);

        public TService GetInstance<TService>() => _container.GetInstance<TService>();

        public IEnumerable<object> GetAllInstances(Type serviceType) => _container.GetAllInstances(serviceType).Cast<object>();

        public IEnumerable<TService> GetAllInstances<TService>() => _container.GetAllInstances<TService>();

        public object GetService(Type serviceType) => _container.TryGetInstance(serviceType);
    }

    public class ServiceConfigurationContext
    {
        public ServiceConfigurationContext(IContainer container)
        {
            Container = container ?? throw new ArgumentNullException(nameof(container));
        }

        internal IContainer Container { get; }
    }

    public static class ServiceConfigurationContextExtensions
    {
        public static IContainer StructureMap(this ServiceConfigurationContext context) => context.Container;
    }

    public interface IConfigurableModule : IInitializableModule
    {
        void ConfigureContainer(ServiceConfigurationContext context);
    }

    [InitializableModule]
    public class ServiceContainerInitialization : IInitializableModule
    {
        /// <summary>
        /// Nothing happens here. In EPiServer this module sets up the service container, and
        /// modules that name it in ModuleDependency run after it.
        /// </summary>
        public void Initialize(InitializationEngine context)
        {
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }
}

namespace EPiServer.Framework
{
    public interface IInitializableModule
    {
        void Initialize(Initialization.InitializationEngine context);

        void Uninitialize(Initialization.InitializationEngine context);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(params Type[] dependencies)
        {
            Dependencies = dependencies;
        }

        public Type[] Dependencies { get; }
    }
}

namespace EPiServer.Framework.Initialization
{
    public class InitializationEngine
    {
    }
}
