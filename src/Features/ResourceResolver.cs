/*
 * Maps virtual paths under "Features/" to manifest resources embedded in the executing assembly,
 * and answers whether such a resource exists. The assembly name, the assembly and the resource
 * name list are each loaded on first use and then cached.
 */
using System;
using System.IO;
using System.Reflection;
using System.Linq;

namespace Prinerio.Storefront.Connector.Features
{
    public class ResourceResolver : IResourceResolver
    {
        private string[] _resources;
        private Assembly _assembly;
        private string _assemblyName;

        public string AssemblyName
        {
            get
            {
                return string.IsNullOrEmpty(_assemblyName)
                    ? (_assemblyName = Assembly.GetExecutingAssembly().GetName().Name)
                    : _assemblyName;
            }
        }

        private Assembly GetAssembly
        {
            get { return _assembly ?? (_assembly = Assembly.Load(AssemblyName)); }
        }

        private string GetNamespace(string name)
        {
            // Requires the path to contain "Features/"; ResourceExists checks this before calling.
            // For example, "~/Features/X/Views/Index.cshtml" becomes AssemblyName +
            // ".Features.X.Views.Index.cshtml".
            var indexOfFeatures = name.IndexOf("Features/", StringComparison.Ordinal);
            var replaceNamespace = name.Substring(indexOfFeatures, name.Length - indexOfFeatures).Replace("/", ".");
            return AssemblyName + "." + replaceNamespace;
        }

        public bool ResourceExists(string name)
        {
            if (_resources == null)
            {
                _resources = GetResourceNames();
            }
            // Only paths containing both ".cshtml" and "Features/" can match, compared
            // case-sensitively. Any other path is reported missing.
            if (!name.Contains(".cshtml") || !name.Contains("Features/"))
            {
                return false;
            }

            // The built name must equal a manifest resource name exactly.
            return _resources.Contains(GetNamespace(name));
        }

        private string[] GetResourceNames() {
            return GetAssembly.GetManifestResourceNames();
        }

        public Stream GetResource(string name)
        {
            return GetAssembly.GetManifestResourceStream(GetNamespace(name));
        }
    }
}
