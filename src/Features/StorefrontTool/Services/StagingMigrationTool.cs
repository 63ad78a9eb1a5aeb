/*
 * Exposes staging table maintenance as a storefront tool. Output reports row counts from the
 * staging migration service, Activities offers actions that are enabled depending on whether the
 * staging tables exist, and HandleError wraps an action so that its result or exception becomes an
 * ActivityResult. All database work goes through IStagingMigrationService.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Features.StorefrontTool.Models;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Logging;
using EPiServer.Logging;

namespace Prinerio.Storefront.Connector.Features.StorefrontTool.Services
{
    public partial class StagingMigrationTool : IStorefrontTool
    {
        private readonly IStagingMigrationService _stagingMigrationService;
        private readonly IStorefrontLoggerFactory _loggerFactory;

        public StagingMigrationTool(IStagingMigrationService stagingMigrationService, IStorefrontLoggerFactory loggerFactory)
        {
            // Both dependencies are required; a null one fails construction with
            // ArgumentNullException.
            _stagingMigrationService = stagingMigrationService ?? throw new ArgumentNullException(nameof(stagingMigrationService));
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public int Priority => 110;
        public string Name => "Staging Migration Tool";

        public Dictionary<string, string> Output()
        {
            var tableCounts = _stagingMigrationService.GetCountFromTables();

            // A null count result yields an empty dictionary, so the tool shows no figures rather
            // than failing.
            if (tableCounts != null)
            {
                return new Dictionary<string, string>
                {
                    { "Staging documents", tableCounts.TotalDocuments.ToString() },
                    { "Staging document processed", tableCounts.TotalDocumentsProcessed.ToString() },
                    { "Module sets", tableCounts.TotalModuleSets.ToString() },
                    { "Module sets processed", tableCounts.TotalModuleSetsProcessed.ToString() }
                };
            }

            return new Dictionary<string, string>();
        }

        public IEnumerable<Activity> Activities()
        {
            // This is an iterator, so the existence check runs when enumeration starts and again
            // on every fresh enumeration.
            var tablesExistCheck = _stagingMigrationService.TablesExistCheck();

            yield return new Activity
            {
                Enabled = tablesExistCheck,
                Id = new Guid("558F63C7-C862-46D9-A175-C7D1B982709A"),
                Name = "Empty tables",
                Icon = "epi-cmsbutton-warning",
                Action = EmptyTables
            };
            yield return new Activity
            {
                Enabled = tablesExistCheck,
                Id = new Guid("C9EA9E6C-6152-44EF-83D8-49048943CCC4"),
                Name = "Clear processed tables",
                Icon = "epi-cmsbutton-warning",
                Action = ClearProcessedTables
            };
            // Create tables is enabled exactly when the other two are disabled, so only one side
            // can be used for a given table state.
            yield return new Activity
            {
                Enabled = !tablesExistCheck,
                Id = new Guid("0EDD69DF-8443-4A95-8DE7-E5A59892CBD8"),
                Name = "Create tables",
                Icon = "epi-cmsButton-Add",
                Action = CreateTables
            };
        }

        /// <summary>
        /// Runs the activity and never rethrows: a null or empty message becomes "Success", and any
        /// exception's message is stored in Error and logged through the progress logger.
        /// </summary>
        public ActivityResult HandleError(Func<string> activity)
        {
            var result = new ActivityResult();
            try
            {
                var message = activity();
                result.Message = string.IsNullOrEmpty(message) ? "Success" : message;
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
                _loggerFactory.ProgressLogger.Error(ex.Message, ex);
            }
            return result;
        }
    }
}
