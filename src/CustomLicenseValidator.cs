/*
 * Supplies the license library with a license kept in a single file, which is read from and
 * written to the given path. Once a write fails, an in-memory copy is used instead, and validation
 * refuses to start when the file is absent.
 */
using System;
using System.IO;
using Rhino.Licensing;

namespace Prinerio.Storefront.Connector
{
	internal class CustomLicenseValidator : AbstractLicenseValidator
	{
		private readonly string _licensePath;
		private string _inMemoryLicense;

		public CustomLicenseValidator(string publicKey, string licensePath, bool enableDiscovery = true)
			: base(publicKey, enableDiscovery)
		{
			_licensePath = licensePath;
		}

		public CustomLicenseValidator(string publicKey, string licensePath, string licenseServerUrl, Guid clientId)
			: base(publicKey, licenseServerUrl, clientId)
		{
			_licensePath = licensePath;
		}

		protected override string License
		{
			// Prefers the in-memory copy when one exists; otherwise the file is read again on
			// every access.
			get { return _inMemoryLicense ?? File.ReadAllText(_licensePath); }
			set
			{
				try
				{
					File.WriteAllText(_licensePath, value);
				}
				catch (Exception ex)
				{
					// if exception is thrown then save in memory
					_inMemoryLicense = value;

					Log.Warn("Could not write new license value, using in memory model instead", ex);
				}
			}
		}

		public override void AssertValidLicense()
		{
			if (!File.Exists(_licensePath))
			{
				Log.WarnFormat(@"Could not find license file: {0}", _licensePath);
				// Thrown before the base check so callers can tell a missing file apart from an
				// invalid one. LicenseValidation maps it to its own not-found message.
				throw new LicenseFileNotFoundException();
			}

			base.AssertValidLicense();
		}

		public override void RemoveExistingLicense()
		{
			File.Delete(_licensePath);
		}
	}
}
