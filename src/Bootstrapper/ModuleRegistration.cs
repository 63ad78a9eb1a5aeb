/*
 * Maps module names to ImporterRegistration objects, case-insensitively, and refuses a second
 * registration under a name already used. Callers configure a module through the callback passed
 * to Register and later fetch it by name with GetModule.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Extensions;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
    public class ModuleRegistration
    {
        private readonly IDictionary<string, ImporterRegistration> _importers
            = new Dictionary<string, ImporterRegistration>(StringComparer.OrdinalIgnoreCase);

        public void Register(string moduleName, Action<ImporterRegistration> registrationAction)
        {
            if (moduleName == null)
            {
                throw new ArgumentNullException("moduleName");
            }

            if (registrationAction == null)
            {
                throw new ArgumentNullException("registrationAction");
            }

            // With OrdinalIgnoreCase, "Products" and "products" count as the same name, so the
            // second call throws here.
            if (_importers.ContainsKey(moduleName))
            {
                throw new ArgumentException("A module with the same name has already been registered.", "moduleName");
            }

            var registration = new ImporterRegistration();
            _importers.Add(moduleName, registration);

            registrationAction.Invoke(registration);
        }

        public ImporterRegistration GetModule(string moduleName)
        {
            var module = _importers.GetValueOrDefault(moduleName);
            // When the lookup yields null, as for an unknown name, it becomes an
            // InvalidOperationException that carries the requested name.
            if (module == null)
            {
                throw new InvalidOperationException(string.Format("Couldn't find module named '{0}'.", moduleName));
            }

            return module;
        }
    }
}
