using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Logging;
using EPiServer.Logging;
using EPiServer.Web;
using Prinerio.Storefront.Connector.Licensing;

namespace Prinerio.Storefront.Connector
{
	internal class SiteProvider : ISiteProvider
	{
		private readonly ISiteDefinitionRepository _siteDefinitionRepository;
		private readonly IStorefrontLoggerFactory _storefrontLoggerFactory;

		public SiteProvider(ISiteDefinitionRepository siteDefinitionRepository, IStorefrontLoggerFactory storefrontLoggerFactory)
		{
			if (siteDefinitionRepository == null)
			{
				throw new ArgumentNullException("siteDefinitionRepository");
			}
			if (storefrontLoggerFactory == null)
			{
				throw new ArgumentNullException("storefrontLoggerFactory");
			}

			_siteDefinitionRepository = siteDefinitionRepository;
			_storefrontLoggerFactory = storefrontLoggerFactory;
		}

		public IEnumerable<string> GetAllSites()
		{
			return _siteDefinitionRepository.List().Select(x => x.Name);
		}

		public IList<string> GetAllHostnames()
		{
			var hostnames = new List<string>();

			foreach (var siteDefinition in _siteDefinitionRepository.List())
			{
				foreach (var hostDefinition in siteDefinition.Hosts)
				{
					var hostname = hostDefinition.Name.ToLower().Replace("www.", string.Empty);

					// Handles when hostname only has a hostname and no scheme
					// This will make it a valid uri
					if (!hostname.StartsWith("http://") && !hostname.StartsWith("https://"))
					{
						hostname = "http://" + hostname;
					}

					string uriHost;
					try
					{
						uriHost = new Uri(hostname).Host;
					}
					catch (UriFormatException)
					{
						// Should not crash the validation because of bad site definition
						_storefrontLoggerFactory.ProgressLogger.Log(
							Level.Error,
							string.Format("Hostname {0} in site definition could not be parsed to a valid uri and is therefore not valid for license validation", hostDefinition.Name));
						// Only this host is skipped; the remaining hosts and sites are still
						// collected.
						continue;
					}

					hostnames.Add(uriHost);
				}
			}

			return hostnames;
		}
	}
}
