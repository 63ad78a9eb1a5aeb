using System.IO;
using EPiServer.Web;
using Prinerio.Storefront.Connector.Logging;

namespace Prinerio.Storefront.Connector
{
	internal static class LicenseValidatorFactory
	{
		internal static ILicenseValidation Create(ISiteDefinitionRepository siteDefinitionRepository, IStorefrontLoggerFactory storefrontLoggerFactory)
		{
			var licenseFilePath = Path.Combine(
				System.AppDomain.CurrentDomain.BaseDirectory,
				"Prinerio-Storefront.license");
			return new LicenseValidation(new MacAddressProvider(), new SiteProvider(siteDefinitionRepository, storefrontLoggerFactory), licenseFilePath);
		}
	}
}
