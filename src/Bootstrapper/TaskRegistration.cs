using System;
using System.Collections.Generic;
using System.Linq;
using StructureMap;

namespace Prinerio.Storefront.Connector.Bootstrapper {

    /// <summary>
    /// A task contains all registrations for a single Item (f.e. Customer, Inventory, ...)
    /// that the module can process.
    /// </summary>
    public class TaskRegistration : IRegisterable {
        private readonly ICollection<Action<ConfigurationExpression>> _registrations = new List<Action<ConfigurationExpression>>();

        private String _taskName;

        /// <summary>
        /// Set the unique task name
        /// </summary>
        public void Name(String value) {
            if (value == null) {
                throw new ArgumentNullException(nameof(value));
            }

            _taskName = value;
        }

        /// <summary>
        /// Set the task to use, import tasks are registered by the bootstrapper itself.
        /// The property set actions are pretty cryptic... 
        /// </summary>
        public void UseTask<TImpl>() where TImpl : IImportTask {
            // _taskName is read when the container builds the task, not here, so Name may be
            // called before or after UseTask.
            AddConfiguration(c => c.For<IImportTask>()
                .Use<TImpl>()
                .SetProperty(x => x.TaskName = _taskName));
        }

        /// <summary>
        /// Add a configuration, when you're not sure what you're doing, there be dragons.
        /// </summary>
        public void AddConfiguration(Action<ConfigurationExpression> configurationAction) {
            if (configurationAction == null) {
                throw new ArgumentNullException(nameof(configurationAction));
            }
            
            _registrations.Add(configurationAction);
        }

        /*! <see cref="IRegisterable.GetRegistrations" />. */
        IEnumerable<Action<ConfigurationExpression>> IRegisterable.GetRegistrations() {
            return GetRegistrationsCore();
        }

        protected virtual IEnumerable<Action<ConfigurationExpression>> GetRegistrationsCore() {
            // The name is only checked when registrations are collected, so a missing name fails
            // here rather than in Name or UseTask.
            if (_taskName == null) {
                throw new InvalidOperationException("A task must have a name.");
            }

            // A copy is returned, so configurations added later do not change what the caller
            // already holds.
            return _registrations.ToArray();
        }
    }
}
