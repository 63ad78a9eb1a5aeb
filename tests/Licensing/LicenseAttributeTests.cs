/*
 * Tests the four license attribute validators, each given a dictionary holding one license
 * attribute. Check asserts that the validator claims the key through ShouldValidate, then returns
 * IsValid's result with its error, which is null on success and a fixed message on failure.
 * License values list alternatives separated by '|'. Sites builds a SiteProvider over site
 * definitions with the given host names, one array per site. Machine fakes both the MAC address
 * and the PMC environment provider with one string.
 */
using System.Collections.Generic;
using EPiServer.Web;
using Prinerio.Storefront.Connector.Licensing;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Licensing
{
    public class LicenseAttributeTests
    {
        private static SiteProvider Sites(params string[][] hostsPerSite)
        {
            var repository = new SiteDefinitionRepository();
            // Each inner array becomes one site named "site" plus its index, so Sites(new
            // string[0], new string[0]) yields two sites without hosts.
            for (var i = 0; i < hostsPerSite.Length; i++)
            {
                var site = new SiteDefinition { Name = "site" + i };
                foreach (var host in hostsPerSite[i])
                {
                    site.Hosts.Add(new HostDefinition { Name = host });
                }
                repository.Save(site);
            }
            // The logger factory gets no logger configurations.
            return new SiteProvider(repository, new StorefrontLoggerFactory(new List<ILoggerConfiguration>()));
        }

        private static (bool, string) Check(LicenseAttributeValidator validator, string key, string value)
        {
            // Holds exactly one attribute, so ShouldValidate and IsValid see only the key under
            // test.
            var attributes = new Dictionary<string, string> { [key] = value };
            Assert.True(validator.ShouldValidate(attributes));
            return (validator.IsValid(attributes, out var error), error);
        }

        [Fact]
        public void HostnamesAreMatchedAgainstTheHostsOfTheSiteDefinitions()
        {
            // The host is stored as a URL with scheme, mixed case, port and path, to check how
            // site hosts are compared with license names.
            var validator = new LicenseHostnameValidator(Sites(new[] { "https://www.Shop.example.com:8080/", "localhost" }));

            // One listed alternative matching is enough. Here shop.example.com is accepted.
            Assert.Equal((true, null), Check(validator, "Hostnames", "other.example.com|shop.example.com"));
            Assert.Equal((false, "Invalid hostname in your Prinerio Storefront license file"), Check(validator, "Hostnames", "www.shop.example.com"));
            // Without a Hostnames key, the validator does not take part.
            Assert.False(validator.ShouldValidate(new Dictionary<string, string>()));
        }

        [Fact]
        public void MacAddressesOfTheMachineAreComparedWithoutSeparators()
        {
            // The machine address mixes ':', '-' and space separators with mixed case, and is
            // filtered through the real FilterMac.
            var validator = new LicenseMacAddressValidator(new Machine("00:1A-2b 3C:4d:5E"));

            Assert.Equal((true, null), Check(validator, "MACAddresses", "FFFFFFFFFFFF|001A2B3C4D5E"));
            // The license side is not filtered. A colon-separated value fails even though it is
            // the same address.
            Assert.Equal((false, "Invalid MAC Address in your Prinerio Storefront license file"), Check(validator, "MACAddresses", "00:1A:2B:3C:4D:5E"));
        }

        [Fact]
        public void PmcEnvironmentMustBeOneOfTheLicensed()
        {
            var validator = new LicensePmcEnvironmentValidator(new Machine("Production"));

            // The machine environment must equal one of the '|'-separated licensed names.
            Assert.Equal((true, null), Check(validator, "PmcEnvironments", "Test|Production"));
            Assert.Equal((false, "Invalid PMC environment in your Prinerio Storefront license file"), Check(validator, "PmcEnvironments", "Test"));
        }

        [Fact]
        public void SiteCountMustCoverTheSitesAndBeANumber()
        {
            // Two sites exist, so a count of 2 covers them, 1 is too few, and "two" cannot be
            // parsed as a number.
            var validator = new LicenseSiteCountValidator(Sites(new string[0], new string[0]));

            Assert.Equal((true, null), Check(validator, "Sites", "2"));
            Assert.Equal((false, "Invalid number of sites for your Prinerio Storefront license file"), Check(validator, "Sites", "1"));
            Assert.Equal((false, "Your Prinerio Storefront license count could not be extracted"), Check(validator, "Sites", "two"));
        }

        private class Machine : IMacAddressProvider, IPmcEnvironmentProvider
        {
            private readonly string _value;

            public Machine(string value) => _value = value;

            public IEnumerable<string> GetAllMacAddresses() => new[] { _value };

            /// <summary>
            /// Filtering goes to the real MacAddressProvider, so only the list of addresses is
            /// faked.
            /// </summary>
            public string FilterMac(string macAddress) => new MacAddressProvider().FilterMac(macAddress);

            public string GetEnvironment() => _value;
        }
    }
}
