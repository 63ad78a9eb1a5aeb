/*
 * Runs the inherited pipeline steps once for each language that ILanguageInformation lists, all on
 * the same ImportContext. For each language it opens a profiling sub-item named after the
 * language. Inside that sub-item's Monitor it switches the context language, runs ExecuteSteps and
 * restores the original language. It then advances the parent profiling item by one step.
 */
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector
{
    using Prinerio.Storefront.Connector.Diagnostics;
    using Prinerio.Storefront.Connector.Settings;

    public class MultiLanguagePipelineImportTask<TSource, TTarget> : PipelineImportTask<TSource, TTarget>
    {
        private readonly ILanguageInformation _languageInformation;

        public MultiLanguagePipelineImportTask(
            IReader<TSource> reader,
            IEnumerable<IValidator<TSource>> validators,
            ITransformer<TSource, TTarget> transformer,
            IEnumerable<IPatcher<TSource, TTarget>> patchers,
            IWriter<TSource, TTarget> writer,
            IEnumerable<IReporter<TSource, TTarget>> reporters,
            ILanguageInformation languageInformation,
            IPipelineSettings pipelineSettings) : base(reader, validators, transformer, patchers, writer, reporters, pipelineSettings)
        {
            if (languageInformation == null)
            {
                throw new ArgumentNullException(nameof(languageInformation));
            }

            _languageInformation = languageInformation;
        }

        public override void Execute(ImportContext context, IRuntimeProfilingItem profilingItem)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Copied onto the context so later stages, such as the staging reporter, can read the
            // task name.
            context.TaskName = TaskName;

            foreach (var language in _languageInformation.Languages)
            {
                var subitem = profilingItem.CreateSubItem(language, 0);
                
                subitem.Monitor(() =>
                {
                    context.ChangeLanguage(language);

                    this.ExecuteSteps(context, subitem);

                    // Puts the constructor language back so the next pass starts from it; this
                    // runs only if ExecuteSteps returns without throwing.
                    context.ResetLanguage();
                });
                 
                // Called once per language, so the parent item advances by the number of
                // languages.
                profilingItem.Step();
            }
        }
    }
}
