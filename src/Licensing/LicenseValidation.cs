/*
 * Checks a license string with Rhino.Licensing, then checks the attributes it carries against the
 * running machine and site setup. LicenseValidation reads the license from an ILicenseProvider and
 * has the library assert it. It then runs the attribute validators in two passes: at least one
 * Primary validator must apply and one of those must pass, and every applicable Additional
 * validator must pass. LicenseValidatorFactory builds the standard set of four validators over the
 * given providers. The failures handled here leave Validate as an InvalidLicenseException whose
 * message is wrapped in HTML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Rhino.Licensing;

namespace Prinerio.Storefront.Connector.Licensing
{
	/// <summary>
	/// Passes when any MAC address of this machine, with separators removed, appears
	/// case-insensitively among the license's MACAddresses values; license values are compared as
	/// they stand, so they must be written without separators.
	/// </summary>
	internal class LicenseMacAddressValidator : LicenseAttributeValidator
	{
		private const string MacAddress = "MACAddresses";

		private readonly IMacAddressProvider _macAddressProvider;

		public LicenseMacAddressValidator(IMacAddressProvider macAddressProvider)
		{
			_macAddressProvider = macAddressProvider;
		}

		internal override LicenseAttributeValidatorType ValidationType
		{
			get { return LicenseAttributeValidatorType.Primary; }
		}

		/// <summary>
		/// Skips this validator when no provider was given or the license has no MACAddresses
		/// attribute, so Validate never calls IsValid here without that key.
		/// </summary>
		internal override bool ShouldValidate(IDictionary<string, string> attributes)
		{
			return _macAddressProvider != null && attributes.ContainsKey(MacAddress);
		}

		internal override bool IsValid(IDictionary<string, string> attributes, out string error)
		{
			if (!AnyValidMacAddress(attributes))
			{
				error = "Invalid MAC Address in your Prinerio Storefront license file";
				return false;
			}

			error = null;
			return true;
		}

		private bool AnyValidMacAddress(IDictionary<string, string> attributes)
		{
			var macAddresses = GetAttributeValues(MacAddress, attributes);
			return IsValidMacAddress(macAddresses);
		}

		private bool IsValidMacAddress(IReadOnlyCollection<string> macAddresses)
		{
			// Any stops at the first local address that matches, and if no interface addresses are
			// reported the result is false.
			return _macAddressProvider.GetAllMacAddresses().Any(address => Contains(macAddresses, address));
		}

		private bool Contains(IReadOnlyCollection<string> macAddresses, string address)
		{
			// Example: a machine address "00-1A-2B-3C-4D-5E" filters to "001A2B3C4D5E", which
			// matches a license value "001a2b3c4d5e".
			return macAddresses.Contains(_macAddressProvider.FilterMac(address), StringComparer.OrdinalIgnoreCase);
		}
	}
	/// <summary>
	/// Passes when the environment name reported by the provider is one of the license's
	/// PmcEnvironments values.
	/// </summary>
	internal class LicensePmcEnvironmentValidator : LicenseAttributeValidator
	{
		private const string PmcEnvironments = "PmcEnvironments";

		private readonly IPmcEnvironmentProvider _pmcEnvironmentProvider;

		public LicensePmcEnvironmentValidator(IPmcEnvironmentProvider pmcEnvironmentProvider)
		{
			_pmcEnvironmentProvider = pmcEnvironmentProvider;
		}

		internal override LicenseAttributeValidatorType ValidationType
		{
			get { return LicenseAttributeValidatorType.Primary; }
		}

		internal override bool ShouldValidate(IDictionary<string, string> attributes)
		{
			return (_pmcEnvironmentProvider != null) && attributes.ContainsKey(PmcEnvironments);
		}

		internal override bool IsValid(IDictionary<string, string> attributes, out string error)
		{
			if (!AnyValidPmcEnvironment(attributes))
			{
				error = "Invalid PMC environment in your Prinerio Storefront license file";
				return false;
			}

			error = null;
			return true;
		}

		private bool AnyValidPmcEnvironment(IDictionary<string, string> attributes)
		{
			var pmcEnvironments = GetAttributeValues(PmcEnvironments, attributes);
			return IsValidPmcEnvironment(pmcEnvironments);
		}

		private bool IsValidPmcEnvironment(IReadOnlyCollection<string> pmcEnvironments)
		{
			// Uses the default string comparer, so the match is exact and case-sensitive, unlike
			// the MAC check.
			return pmcEnvironments.Contains(_pmcEnvironmentProvider.GetEnvironment());
		}
	}
	/// <summary>
	/// An Additional check that requires the license's Sites count to be at least the number of
	/// sites the provider reports.
	/// </summary>
	internal class LicenseSiteCountValidator : LicenseAttributeValidator
	{
		private const string Sites = "Sites";

		private readonly ISiteProvider _siteProvider;

		public LicenseSiteCountValidator(ISiteProvider siteProvider)
		{
			_siteProvider = siteProvider;
		}

		internal override LicenseAttributeValidatorType ValidationType
		{
			get { return LicenseAttributeValidatorType.Additional; }
		}

		internal override bool ShouldValidate(IDictionary<string, string> attributes)
		{
			return (_siteProvider != null) && attributes.ContainsKey(Sites);
		}

		/// <summary>
		/// Reads attributes[Sites] directly, so it relies on ShouldValidate having confirmed the
		/// key first; without that key the indexer throws KeyNotFoundException.
		/// </summary>
		internal override bool IsValid(IDictionary<string, string> attributes, out string error)
		{
			if (!int.TryParse(attributes[Sites], out var numberOfSites))
			{
				error = "Your Prinerio Storefront license count could not be extracted";
				return false;
			}

			// Example: Sites "3" with four configured sites fails because 3 < 4, while three sites
			// pass because equal counts are allowed; a value such as "three" already fails at
			// TryParse.
			if (numberOfSites < _siteProvider.GetAllSites().Count())
			{
				error = "Invalid number of sites for your Prinerio Storefront license file";
				return false;
			}

			error = null;
			return true;
		}
	}
	internal interface ILicenseProvider
	{
		string GetLicense();
	}
	/// <summary>
	/// Holds a license kept in memory and returns the same string on each call.
	/// </summary>
	internal class LicenseStringProvider : ILicenseProvider
	{
		private readonly string _license;
		public LicenseStringProvider(string license)
		{
			_license = license;
		}

		public string GetLicense()
		{
			return _license;
		}
	}
}

namespace Prinerio.Storefront.Connector.Licensing
{
	internal interface ILicenseValidation
	{
		void Validate();
	}
	internal class LicenseValidation : ILicenseValidation
	{
		/// <summary>
		/// RSA public key in XML form, passed to the library validator to check the license.
		/// </summary>
		private const string PublicKey =
			"<RSAKeyValue><Modulus>ojNYRvyEGBMu3pbaHnSDOn9F6Eod+V0AuD/Y0FkHiS0/4t2UWEdhBjD3xH4LTESgm482SiepR3xA/OSFGX2bJeP6CTwWRDS2IGct8fkQZCjKof41EVVVT8bxvjQeZJIBz0OUb4qDUC2HOFX3AKE4zK9O4JKNtH7qOx3riLs9le8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		private readonly ILicenseProvider _licenseProvider;
		private readonly IEnumerable<LicenseAttributeValidator> _attributeValidators;

		public LicenseValidation(ILicenseProvider licenseProvider, IEnumerable<LicenseAttributeValidator> attributeValidators)
		{
			_licenseProvider = licenseProvider ?? throw new ArgumentNullException(nameof(licenseProvider));
			_attributeValidators = attributeValidators ?? throw new ArgumentNullException(nameof(attributeValidators));
		}

		public void Validate()
		{
			try
			{
				var license = _licenseProvider.GetLicense();

				var validator = new CustomLicenseValidator(PublicKey, license, false);
				// Turns off the library's time-server check.
				validator.DisableTimeServersCheck = true;

				// Throws library exceptions on failure; the catch blocks below turn the expired,
				// not-found and file-not-found cases into InvalidLicenseException.
				validator.AssertValidLicense();
				// Runs only after the assert succeeds, and stops the library from checking this
				// license again later on this instance.
				validator.DisableFutureChecks();

				// Qualified to the library's LicenseType, not this project's enum of the same
				// name; None is rejected even after a passing assert.
				if (validator.LicenseType == Rhino.Licensing.LicenseType.None)
					throw new InvalidLicenseException($"<span style=\"color:red;\"><b>{"Your Prinerio Storefront license is invalid"}</b><span>");

				var attributes = validator.LicenseAttributes;

				// Selects the Primary validators that apply to this license; a validator with a
				// null provider or a missing attribute is left out.
				var valitionAttribute = _attributeValidators
					.Where(v => v.ValidationType == LicenseAttributeValidatorType.Primary && v.ShouldValidate(attributes))
					.ToList();

				// Rejects outright a license that carries none of the Primary attributes, so every
				// accepted license is bound to at least one of them.
				if (!valitionAttribute.Any())
					throw new InvalidLicenseException($"<span style=\"color:red;\"><b>{"Invalid unbound license. Starting with Prinerio Storefront 3.1 you need a license bound to either hostname or MAC address"}</b><span>");

				var isVaild = false;
				var aggregatedErrors = string.Empty;
				// Stops at the first Primary validator that passes, so later ones never run;
				// errors are kept only from the ones that failed before it.
				foreach (var validationAttribute in valitionAttribute)
				{
					string errorMessage;
					if (validationAttribute.IsValid(attributes, out errorMessage))
					{
						isVaild = true;
						break;
					}
					// Example: failures "A" and then "B" build " A" and then " A<br/> B", which
					// shows as one error per line.
					aggregatedErrors += (!string.IsNullOrEmpty(aggregatedErrors) ? "<br/>" : string.Empty) + " " + errorMessage;
				}

				if (!isVaild)
				{
					throw new InvalidLicenseException($"<span style=\"color:red;\"><b>{aggregatedErrors}</b><span>");
				}

				// Runs only after a Primary pass; every applicable Additional validator must pass,
				// and the first failure throws with that validator's own message.
				var additionalValidators = _attributeValidators.Where(v => (v.ValidationType == LicenseAttributeValidatorType.Additional) && v.ShouldValidate(attributes));
				foreach (var validationAttribute in additionalValidators)
				{
					string errorMessage;
					if (!validationAttribute.IsValid(attributes, out errorMessage))
					{
						throw new InvalidLicenseException($"<span style=\"color:red;\"><b>{errorMessage}</b><span>");
					}
				}
			}
			catch (LicenseExpiredException)
			{
				// Maps these three library exception types to InvalidLicenseException, each with a
				// fixed HTML message.
				throw new InvalidLicenseException($"<span style=\"color:red;\"><b>{"Your Prinerio Storefront license has expired"}</b><span>");
			}
			catch (LicenseNotFoundException)
			{
				throw new InvalidLicenseException($"<span style=\"color:red;\"><b>{"Your Prinerio Storefront license is invalid"}</b><span>");
			}
			catch (LicenseFileNotFoundException)
			{
				throw new InvalidLicenseException($"<span style=\"color:red;\"><b>{"Your Prinerio Storefront license was not found"}</b><span>");
			}
		}
	}
	internal static class LicenseValidatorFactory
	{
		internal static ILicenseValidation Create(ILicenseProvider licenseProvider, ISiteProvider siteProvider, IPmcEnvironmentProvider pmcEnvironmentProvider, Logging.IStorefrontLoggerFactory storefrontLoggerFactory)
		{
			// Builds the four validators in a fixed order, which matters only among the Primary
			// ones, where the first to pass ends the search. The MAC validator always gets a new
			// MacAddressProvider, while the other providers come from the caller, and a null one
			// turns off its validators through ShouldValidate.
			var validators = new List<LicenseAttributeValidator>
			{
				new LicenseHostnameValidator(siteProvider),
				new LicenseMacAddressValidator(new MacAddressProvider()),
				new LicensePmcEnvironmentValidator(pmcEnvironmentProvider),
				new LicenseSiteCountValidator(siteProvider)
			};

			return new LicenseValidation(licenseProvider, validators);
		}
	}
	internal class MacAddressProvider : IMacAddressProvider
	{
		public IEnumerable<string> GetAllMacAddresses()
		{
			// Drops interfaces whose physical address text is empty or shorter than 12 characters,
			// the hex length of a six-byte hardware address.
			return NetworkInterface.GetAllNetworkInterfaces().Select(x => x.GetPhysicalAddress().ToString()).Where(x => !string.IsNullOrEmpty(x) && x.Length >= 12);
		}

		/// <summary>
		/// Removes dash, colon and space separators so a machine address can be compared with
		/// license values written without them.
		/// </summary>
		public string FilterMac(string macAddress)
		{
			return macAddress.Replace("-", string.Empty).Replace(":", string.Empty).Replace(" ", string.Empty).Trim();
		}
	}
	internal interface IMacAddressProvider
	{
		IEnumerable<string> GetAllMacAddresses();
		string FilterMac(string macAddress);
	}
	internal interface IPmcEnvironmentProvider
	{
		string GetEnvironment();
	}
	/// <summary>
	/// Provides the site list that LicenseSiteCountValidator counts, and hostnames; the factory
	/// passes the same instance to the hostname validator.
	/// </summary>
	internal interface ISiteProvider
	{
		IEnumerable<string> GetAllSites();
		IList<string> GetAllHostnames();
	}
	/// <summary>
	/// Primary validators are alternatives, so one passing is enough, while Additional validators
	/// are all required.
	/// </summary>
	internal enum LicenseAttributeValidatorType
	{
		Primary,
		Additional
	}
}
