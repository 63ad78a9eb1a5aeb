/*
 * Configures a pipeline import task from TSource to TTarget, with PipelineImportTask as the
 * default task. Reader, transformer and writer use Use, so each call sets the single default and a
 * later call replaces an earlier one. Validators, patchers and reporters use Add, so each call
 * adds another implementation; for example, two AddValidator calls leave two IValidator<TSource>
 * instances.
 */
using StructureMap;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
    public class PipelineTaskRegistration<TSource, TTarget> : TaskRegistration
    {
        public PipelineTaskRegistration()
        {
            UseTask<PipelineImportTask<TSource, TTarget>>();
        }

        public void UseReader<TImpl>() where TImpl : IReader<TSource>
        {
            AddConfiguration(c => c.For<IReader<TSource>>().Use<TImpl>());
        }

        public void AddValidator<TImpl>() where TImpl : IValidator<TSource>
        {
            AddConfiguration(c => c.For<IValidator<TSource>>().Add<TImpl>());
        }

        public void UseTransformer<TImpl>() where TImpl : ITransformer<TSource, TTarget>
        {
            AddConfiguration(c => c.For<ITransformer<TSource, TTarget>>().Use<TImpl>());
        }

        public void AddPatcher<TImpl>() where TImpl : IPatcher<TSource, TTarget>
        {
            AddConfiguration(c => c.For<IPatcher<TSource, TTarget>>().Add<TImpl>());
        }

        public void UseWriter<TImpl>() where TImpl : IWriter<TSource, TTarget>
        {
            AddConfiguration(c => c.For<IWriter<TSource, TTarget>>().Use<TImpl>());
        }

        public void AddReporter<TImpl>() where TImpl : IReporter<TSource, TTarget>
        {
            AddConfiguration(c => c.For<IReporter<TSource, TTarget>>().Add<TImpl>());
        }
    }
}
