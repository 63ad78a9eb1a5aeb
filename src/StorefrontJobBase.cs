using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Logging;
using EPiServer.ServiceLocation;

namespace Prinerio.Storefront.Connector
{
    using Bootstrapper;
    using EPiServer.Scheduler;
    using Settings;
    using System.Collections.Generic;
    using EPiServer.Web;
    using EPiServer.Logging;
    using log4net;

    /// <summary>
    /// Scheduled job that imports one module. It runs every configured channel in turn and returns
    /// an HTML report of all of them.
    /// </summary>
    public abstract class StorefrontJobBase : ScheduledJobBase
    {
        private const int MaxHtmlReportLength = 2000;
        private IStatusRenderer _statusRenderer;

        protected abstract string ModuleName { get; }

        public override string Execute()
        {
            // Resolved outside the try so any failure in InternalExecute is written to the
            // progress log. The bare throw then keeps the original stack trace.
            var progressLogger = ServiceLocator.Current.GetInstance<IStorefrontLoggerFactory>().ProgressLogger;

            try
            {
                return InternalExecute();
            }
            catch (Exception exception)
            {
                progressLogger.Error(exception.ToString());
                throw;
            }
        }

        private string InternalExecute()
        {
            if (string.IsNullOrEmpty(ModuleName))
            {
                throw new NotSupportedException("ModuleName is invalid");
            }

            // Stores the module name in the log4net thread context under "job", so log lines from
            // this thread carry it.
            SetThreadContextForLogger(ModuleName);

            var siteDefinitionRepository = ServiceLocator.Current.GetInstance<ISiteDefinitionRepository>();
            var loggerFactory = ServiceLocator.Current.GetInstance<IStorefrontLoggerFactory>();

            var licenseValidator = LicenseValidatorFactory.Create(siteDefinitionRepository, loggerFactory);
            // Runs before the engine or configuration is resolved and before any channel is
            // imported.
            licenseValidator.Validate();

            var engine = ServiceLocator.Current.GetInstance<IStorefrontEngine>();
            var configuration = ServiceLocator.Current.GetInstance<IReadOnlyCollection<IModuleConfiguration>>();

            // Module names match case-insensitively, and the first match wins.
            var moduleConfiguration = GetConfigurationForModule(configuration, ModuleName);

            var profilingItems = new List<IProfilingItem>();
            foreach (var channelConfiguration in moduleConfiguration.Channels)
            {
                var root = Execute(engine, channelConfiguration, moduleConfiguration.Group);
                profilingItems.Add(root);
                // Called with no argument, this clears the status renderer so the next channel
                // creates one bound to its own root item.
                ProfilingHeartBeat();
            }

            return RenderReport(profilingItems);
        }

        private IProfilingItem Execute(IStorefrontEngine engine, IChannelConfiguration configuration, string group)
        {
            // The module factory is disposed after each channel. The importer and tasks it created
            // are only used inside this block.
            using (var moduleFactory = engine.GetModuleFactory(ModuleName, configuration))
            {
                var importer = moduleFactory.CreateImporter();
                var tasks = moduleFactory.CreateTasks();

                var defaultLanguage = moduleFactory.CreateLanguageInformation().DefaultLanguage;
                // The context starts on the module's default language. Multi-language tasks switch
                // it and reset it back.
                var context = new ImportContext(defaultLanguage, configuration.StoreId, group, ModuleName);

                // The root expects tasks.Count steps. The heartbeat is passed in so status can be
                // rendered as profiling progresses.
                var root = new ProfilingItem(ProfilingHeartBeat, ModuleName, tasks.Count);
                root.Monitor(() => importer.Execute(context, tasks, root));

                return root;
            }
        }

        private void ProfilingHeartBeat(IProfilingItem profilingItem = null)
        {
            // In case of jobs which go through all channels, the profiling item will be set to null after each channel.
            if (profilingItem == null)
            {
                _statusRenderer = null;
                return;
            }

            // The renderer is created from the first item reported, then reused until a null
            // heartbeat clears it.
            if (_statusRenderer == null)
            {
                var statusRendererFactory = ServiceLocator.Current.GetInstance<IStatusRendererFactory>();
                _statusRenderer = statusRendererFactory.Create(profilingItem, this.OnStatusChanged);
            }

            _statusRenderer.RenderStatus(profilingItem);
        }

        private IModuleConfiguration GetConfigurationForModule(IReadOnlyCollection<IModuleConfiguration> configurations, string module)
        {
            var configuration = configurations.FirstOrDefault(m => m.Name.Equals(module, StringComparison.OrdinalIgnoreCase));
            if (configuration == null)
            {
                throw new NotSupportedException("No module configuration for " + module);
            }

            return configuration;
        }

        private string RenderReport(IEnumerable<IProfilingItem> rootItems)
        {
            var writer = new StringWriter();
            var reportRenderer = ServiceLocator.Current.GetInstance<IReportRenderer>();

            // ReSharper disable once LoopCanBePartlyConvertedToQuery
            foreach (var rootItem in rootItems)
            {
                reportRenderer.RenderReport(rootItem, writer);
                writer.Write("\n");
            }

            var builder = new StringBuilder();
            builder.Append("<pre>\n");
            // Appends the StringWriter's text, which holds all root reports separated by newlines.
            builder.Append(writer);
            builder.Append("</pre>");

            // Log the full report to the log files.
            PersistProfilingReport(writer.ToString());

            // Reports of up to MaxHtmlReportLength characters, including the pre tags, are
            // returned whole.
            if (builder.Length <= MaxHtmlReportLength)
            {
                return builder.ToString();
            }

            var truncatedMessage = $"\n\nNOTE: Report has been truncated due to length exceeding the {MaxHtmlReportLength} character limit of EPiServer.\nPlease refer to the log files to view the full report.";
            // Leaves room so the result is exactly MaxHtmlReportLength long. The message is 151
            // characters and "</pre>" is 6, so truncateIndex = 2000 - 157 = 1843. The removed tail
            // includes the closing tag, which is appended again below.
            var truncateIndex = MaxHtmlReportLength - (truncatedMessage.Length + "</pre>".Length);
            builder.Remove(truncateIndex, builder.Length - truncateIndex);
            builder.Append(truncatedMessage);
            builder.Append("</pre>");
            return builder.ToString();
        }

        private void PersistProfilingReport(string report)
        {
            // Receives the untruncated report, so the full text stays available after the HTML is
            // cut.
            var profilingReportLogger = ServiceLocator.Current.GetInstance<IStorefrontLoggerFactory>().ProfilingReportLogger;
            profilingReportLogger.Information(report);
        }

        private void SetThreadContextForLogger(string moduleName)
        {
            ThreadContext.Properties["job"] = moduleName;
        }
    }
}
