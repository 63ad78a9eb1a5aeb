/*
 * Marker contract for staging API settings; it declares no members.
 */
namespace Prinerio.Storefront.Connector.Common.Settings;

public interface IStagingApiSettings
{
}
