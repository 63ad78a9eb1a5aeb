/*
 * Reports this machine's MAC addresses as hex strings without separators. FilterMac strips dashes,
 * colons and spaces from an address before comparison.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Prinerio.Storefront.Connector.Licensing;

namespace Prinerio.Storefront.Connector
{
	internal class MacAddressProvider : IMacAddressProvider
	{
		public IEnumerable<string> GetAllMacAddresses()
		{
			return NetworkInterface.GetAllNetworkInterfaces()
				.Select(x => x.GetPhysicalAddress().ToString())
				.Where(x => !string.IsNullOrEmpty(x) && x.Length >= 12);
		}

		public string FilterMac(string macAddress)
		{
			return macAddress.Replace("-", string.Empty).Replace(":", string.Empty).Replace(" ", string.Empty).Trim();
		}
	}
}
