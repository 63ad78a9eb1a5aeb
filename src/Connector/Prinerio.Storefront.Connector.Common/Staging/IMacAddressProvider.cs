using System.Collections.Generic;

namespace Prinerio.Storefront.Connector {
    internal interface IMacAddressProvider {
        IEnumerable<string> GetAllMacAddresses();
        string FilterMac(string macAddress);
    }
}
