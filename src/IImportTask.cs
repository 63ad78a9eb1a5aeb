using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector {

    /// <summary>
    /// This interface is used when a new product will be imported. Or to be more specific: when a product is being updated within
    /// the contained part of the data belonging to this task (example: orders).
    /// </summary>
    public interface IImportTask {
        /// <summary>
        /// Settable because TaskRegistration.UseTask sets the registered task name through a
        /// property setter after construction.
        /// </summary>
        string TaskName { get; set; }
        void Execute(
            ImportContext context,
            IRuntimeProfilingItem profilingItem);
    }
}
