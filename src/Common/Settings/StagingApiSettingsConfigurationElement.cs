/*
 * Empty configuration element for the section's stagingApiSettings entry; it declares no
 * attributes.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Common.Settings;

public class StagingApiSettingsConfigurationElement : ConfigurationElement, IStagingApiSettings
{
}
