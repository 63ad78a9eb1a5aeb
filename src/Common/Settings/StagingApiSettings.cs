/*
 * Empty settings object that StorefrontCoreCommonConfigurationManager binds the stagingApiSettings
 * section into.
 */
namespace Prinerio.Storefront.Connector.Common.Settings;

public class StagingApiSettings : IStagingApiSettings
{
}
