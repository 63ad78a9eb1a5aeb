/*
 * Builds the license validation from a file with a fixed name in the application's base directory,
 * plus a site provider over the site definitions.
 */
using System.IO;
using EPiServer.Web;
using Prinerio.Storefront.Connector.Licensing;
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
			// The Licensing prefix selects the factory in that namespace, because the bare name
			// would resolve to this class.
			return Licensing.LicenseValidatorFactory.Create(new Licensing.LicenseFileProvider(licenseFilePath), new SiteProvider(siteDefinitionRepository, storefrontLoggerFactory), null, storefrontLoggerFactory);
		}
	}
}
