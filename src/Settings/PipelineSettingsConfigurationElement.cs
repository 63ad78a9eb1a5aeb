/*
 * Reads the pipeline paging size from the pagingSize attribute; the direct int cast throws if the
 * stored value is null or is not an int.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public class PipelineSettingsConfigurationElement : ConfigurationElement, IPipelineSettings
    {
        private const string PagingSizeFieldName = "pagingSize";

        [ConfigurationProperty(PagingSizeFieldName)]
        public int PagingSize
        {
            get { return (int)this[PagingSizeFieldName]; }
        }
    }
}
