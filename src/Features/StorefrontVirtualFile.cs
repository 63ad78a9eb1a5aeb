/*
 * Virtual file whose content is an embedded resource, looked up by its virtual path through an
 * IResourceResolver. The resolver is taken from the service locator on first Open and then cached.
 */
using System.IO;
using System.Web.Hosting;
using EPiServer.ServiceLocation;

namespace Prinerio.Storefront.Connector.Features
{
    public class StorefrontVirtualFile : VirtualFile
    {
        private readonly string _virtualPath;
        private IResourceResolver _resourceResolver;

        public StorefrontVirtualFile(string virtualPath) : base(virtualPath)
        {
            _virtualPath = virtualPath;
        }

        private IResourceResolver ResourceResolver
        {
            get { return _resourceResolver ?? (_resourceResolver = ServiceLocator.Current.GetInstance<IResourceResolver>()); }
        }

        public override Stream Open()
        {
            return ResourceResolver.GetResource(_virtualPath);
        }
    }
}
