/*
 * Virtual path provider that serves embedded views ahead of the normal provider chain. Whenever
 * the resolver reports a resource for a path, existence, the file itself and its cache dependency
 * all come from the embedded resource; otherwise the base provider handles the path.
 */
using System.Collections;
using System.Web.Hosting;
using System.Web.Caching;
using EPiServer.ServiceLocation;
using System;

namespace Prinerio.Storefront.Connector.Features
{
    public class StorefrontVirtualPathProvider : VirtualPathProvider
    {
        private IResourceResolver _resourceResolver;

        private IResourceResolver ResourceResolver
        {
            get { return _resourceResolver ?? (_resourceResolver = ServiceLocator.Current.GetInstance<IResourceResolver>()); }
        }

        public override bool FileExists(string virtualPath)
        {
            return ResourceResolver.ResourceExists(virtualPath) || base.FileExists(virtualPath);
        }

        public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
        {
            if (ResourceResolver.ResourceExists(virtualPath))
            {
                // The cached view depends on the assembly file on disk, so replacing the assembly
                // invalidates it. This reads the _resourceResolver field directly, which works
                // only because the ResourceResolver call just above has filled it.
                return new CacheDependency(System.Reflection.Assembly.Load(_resourceResolver.AssemblyName).Location);
            }

            return base.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart);
        }

        public override VirtualFile GetFile(string virtualPath)
        {
            if (ResourceResolver.ResourceExists(virtualPath))
            {
                // Open on this file reads the embedded resource stream.
                return new StorefrontVirtualFile(virtualPath);
            }
            return base.GetFile(virtualPath);
        }
    }
}
