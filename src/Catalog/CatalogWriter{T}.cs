/*
 * Publishes each catalog it is given through the content repository and logs one progress message
 * per saved catalog. Each save and its log entry run together as one profiled step, in input
 * order.
 */
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Logging;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.DataAccess;
using EPiServer.Logging;
using EPiServer.Security;
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
	public class CatalogWriter<T> : IWriter<T> where T : CatalogContent
	{
		private readonly IContentRepository _contentRepository;
		private readonly ILogMessageBuilder _logMessageBuilder;
		private readonly ILogger _logger;

		public CatalogWriter(IContentRepository contentRepository, IStorefrontLoggerFactory loggerFactory, ILogMessageBuilder logMessageBuilder)
		{
			if (contentRepository == null)
			{
				throw new ArgumentNullException("contentRepository");
			}
			if (loggerFactory == null)
			{
				throw new ArgumentNullException("loggerFactory");
			}

			_contentRepository = contentRepository;
			_logMessageBuilder = logMessageBuilder;
			_logger = loggerFactory.ProgressLogger;
		}

		public void Write(ImportContext context, IEnumerable<T> items, IRuntimeProfilingItem profilingItem)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			foreach (var catalogContent in items)
			{
				profilingItem.MonitorStep(() =>
				{
					// AccessLevel.NoAccess means no access rights are required for the save. The
					// log line comes after the save, so a failing save writes no log entry and
					// stops the loop.
					_contentRepository.Save(catalogContent, SaveAction.Publish, AccessLevel.NoAccess);
					_logger.Information(_logMessageBuilder.Save(catalogContent));
				});
			}
		}
	}
}
