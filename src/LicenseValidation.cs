/*
 * Checks the license file against this machine and installation. The license must load, have a
 * type other than None, be bound to a matching hostname or MAC address, and allow at least as many
 * sites as are defined. Each failed check here, and the three library exceptions caught at the
 * end, surface as InvalidLicenseException carrying an HTML-formatted message. Other exceptions
 * pass through unchanged.
 */
using System;
using System.Linq;
using Prinerio.Storefront.Connector.Licensing;
using Rhino.Licensing;

namespace Prinerio.Storefront.Connector
{
	internal class LicenseValidation : ILicenseValidation
	{
		private const string PublicKey = "<RSAKeyValue><Modulus>ojNYRvyEGBMu3pbaHnSDOn9F6Eod+V0AuD/Y0FkHiS0/4t2UWEdhBjD3xH4LTESgm482SiepR3xA/OSFGX2bJeP6CTwWRDS2IGct8fkQZCjKof41EVVVT8bxvjQeZJIBz0OUb4qDUC2HOFX3AKE4zK9O4JKNtH7qOx3riLs9le8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		/// <summary>
		/// These are attribute keys read from the license. The MAC and hostname attributes hold
		/// several values separated by '|'.
		/// </summary>
		private const string MacAddress = "MACAddresses";

		/// <summary>
		/// The Sites attribute must hold a whole number: the most site definitions the license
		/// allows.
		/// </summary>
		private const string Sites = "Sites";
		private const string Hostnames = "Hostnames";
		private readonly IMacAddressProvider _macAddressProvider;
		private readonly ISiteProvider _siteProvider;
		private readonly string _licenseFilePath;

		public LicenseValidation(IMacAddressProvider macAddressProvider, ISiteProvider siteProvider, string licenseFilePath)
		{
			if (macAddressProvider == null)
				throw new ArgumentNullException("macAddressProvider");
			if (siteProvider == null)
				throw new ArgumentNullException("siteProvider");
			if (licenseFilePath == null)
				throw new ArgumentNullException("licenseFilePath");

			_macAddressProvider = macAddressProvider;
			_siteProvider = siteProvider;
			_licenseFilePath = licenseFilePath;
		}

		public void Validate()
		{
			// Discovery is turned off and time servers are not consulted, so no time-server lookup
			// is made during the check.
			var licenseValidator = new CustomLicenseValidator(PublicKey, _licenseFilePath, false)
			{
				DisableTimeServersCheck = true
			};

			// An InvalidLicenseException thrown inside this block is not one of the caught types,
			// so its own message reaches the caller.
			try
			{
				// Throws LicenseFileNotFoundException when the file is missing, or the library
				// exceptions handled below for expired or unrecognised licenses.
				licenseValidator.AssertValidLicense();
				licenseValidator.DisableFutureChecks();

				// A loaded license whose type is None is rejected.
				if (licenseValidator.LicenseType == Rhino.Licensing.LicenseType.None)
				{
					var message = string.Format(@"<span style=""color:red;""><b>{0}</b><span>", "Your Prinerio Storefront license is invalid");
					throw new InvalidLicenseException(message);
				}
				bool hasHostnames = licenseValidator.LicenseAttributes.ContainsKey(Hostnames);
				bool hasMacAddress = licenseValidator.LicenseAttributes.ContainsKey(MacAddress);
				// Hostname binding wins: when both attributes are present, only the hostnames are
				// checked. A license with neither attribute is rejected as unbound.
				if (hasHostnames)
				{
					if (!AnyValidHostname(licenseValidator))
					{
						var message = string.Format(@"<span style=""color:red;""><b>{0}</b><span>", "Invalid hostname in your Prinerio Storefront license file");
						throw new InvalidLicenseException(message);
					}
				}
				else if (hasMacAddress)
				{
					if (!AnyValidMacAddress(licenseValidator))
					{
						var message = string.Format(@"<span style=""color:red;""><b>{0}</b><span>", "Invalid MAC Address in your Prinerio Storefront license file");
						throw new InvalidLicenseException(message);
					}
				}
				else
				{
					var message = string.Format(@"<span style=""color:red;""><b>{0}</b><span>", "Invalid unbound license. Starting with Prinerio Storefront 3.1 you need a license bound to either hostname or MAC address");
					throw new InvalidLicenseException(message);
				}

				// Reached only after the binding check passed. For example, Sites "3" with two
				// site definitions passes, while with four definitions it fails.
				if (!IsSiteCountValid(licenseValidator))
				{
					var message = string.Format(@"<span style=""color:red;""><b>{0}</b><span>", "Invalid number of sites for your Prinerio Storefront license file");
					throw new InvalidLicenseException(message);
				}
			}
			catch (LicenseExpiredException)
			{
				var message = string.Format(@"<span style=""color:red;""><b>{0}</b><span>", "Your Prinerio Storefront license has expired");
				throw new InvalidLicenseException(message);
			}
			catch (LicenseNotFoundException)
			{
				var message = string.Format(@"<span style=""color:red;""><b>{0}</b><span>", "Your Prinerio Storefront license is invalid");
				throw new InvalidLicenseException(message);
			}
			catch (LicenseFileNotFoundException)
			{
				var message = string.Format(@"<span style=""color:red;""><b>{0}</b><span>", "Your Prinerio Storefront license was not found");
				throw new InvalidLicenseException(message);
			}
		}

		private bool IsSiteCountValid(AbstractLicenseValidator licenseValidator)
		{
			// A missing or non-numeric Sites attribute fails the check rather than allowing any
			// number of sites.
			if (!licenseValidator.LicenseAttributes.ContainsKey(Sites))
				return false;

			var numberOfSites = licenseValidator.LicenseAttributes[Sites];
			int result;
			if (!int.TryParse(numberOfSites, out result))
				return false;

			// Compares against the count of names the site provider returns, so equal counts pass.
			return result >= _siteProvider.GetAllSites().Count();
		}

		private bool AnyValidMacAddress(AbstractLicenseValidator licenseValidator)
		{
			// License entries are split on '|' but not normalised, so they must equal a local
			// address after FilterMac, ignoring case. For example, "001a2b3c4d5e" matches a local
			// "00-1A-2B-3C-4D-5E".
			var macAddresses = licenseValidator.LicenseAttributes[MacAddress].Split('|');

			if (!IsValidMacAddress(macAddresses))
			{
				return false;
			}

			return true;
		}

		private bool IsValidMacAddress(System.Collections.Generic.IReadOnlyCollection<string> macAddresses)
		{
			// Returns true as soon as any local address, after FilterMac, appears in the license
			// list.
			return _macAddressProvider.GetAllMacAddresses().Any(address => Contains(macAddresses, address));
		}

		private bool AnyValidHostname(AbstractLicenseValidator licenseValidator)
		{
			// License hostnames are compared, ignoring case, against the hosts the site provider
			// reports; one match is enough.
			var validHostnames = licenseValidator.LicenseAttributes[Hostnames].Split('|');

			return _siteProvider
				.GetAllHostnames()
				.Any(hostname => validHostnames.Contains(hostname, StringComparer.OrdinalIgnoreCase));
		}

		private bool Contains(System.Collections.Generic.IReadOnlyCollection<string> macAddresses, string address)
		{
			return macAddresses.Contains(_macAddressProvider.FilterMac(address), StringComparer.OrdinalIgnoreCase);
		}
	}
}
