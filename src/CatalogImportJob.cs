using EPiServer.PlugIn;

namespace Prinerio.Storefront.Connector
{
    /// <summary>
    /// The scheduled job that imports the staged catalog data.
    /// </summary>
    [ScheduledPlugIn(DisplayName = "Prinerio Storefront: Catalog import")]
    public class CatalogImportJob : StorefrontJobBase
    {
        /// <summary>
        /// This is the job's only override. Everything else comes from StorefrontJobBase.
        /// </summary>
        protected override string ModuleName => ImportModules.Catalog;
    }
}
