/*
 * Runs one import as a fixed pipeline: read, validate through each validator in turn, transform,
 * patch through each patcher in turn, write, then hand the written items to every reporter in
 * chunks of the pipeline paging size. Each stage gets its own profiling sub-item under the task's
 * item. The task name is copied into the shared context before the run. Validators and patchers
 * each feed the next one, so their order in the injected sequences decides what each one sees.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector
{
	public class PipelineImportTask<TSource, TTarget> : IImportTask
	{
		private readonly IReader<TSource> _reader;
		private readonly IEnumerable<IValidator<TSource>> _validators;
		private readonly ITransformer<TSource, TTarget> _transformer;
		private readonly IEnumerable<IPatcher<TSource, TTarget>> _patchers;
		private readonly IWriter<TSource, TTarget> _writer;
		private readonly IEnumerable<IReporter<TSource, TTarget>> _reporters;
		private readonly IPipelineSettings _pipelineSettings;

		public PipelineImportTask(
			IReader<TSource> reader,
			IEnumerable<IValidator<TSource>> validators,
			ITransformer<TSource, TTarget> transformer,
			IEnumerable<IPatcher<TSource, TTarget>> patchers,
			IWriter<TSource, TTarget> writer,
			IEnumerable<IReporter<TSource, TTarget>> reporters,
			IPipelineSettings pipelineSettings)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			if (validators == null)
			{
				throw new ArgumentNullException("validators");
			}
			if (transformer == null)
			{
				throw new ArgumentNullException("transformer");
			}
			if (patchers == null)
			{
				throw new ArgumentNullException("patchers");
			}
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			if (reporters == null)
			{
				throw new ArgumentNullException("reporters");
			}
			if (pipelineSettings == null)
			{
				throw new ArgumentNullException("pipelineSettings");
			}

			_reader = reader;
			_validators = validators;
			_transformer = transformer;
			_patchers = patchers;
			_writer = writer;
			_reporters = reporters;
			_pipelineSettings = pipelineSettings;

			// Execute copies this value into the context, so an unset name arrives there as an
			// empty string rather than null.
			TaskName = string.Empty;
		}

		public string TaskName { get; set; }

		public virtual void Execute(ImportContext context, IRuntimeProfilingItem profilingItem)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			// Set before the steps run, so every stage that receives the context sees the current
			// task's name.
			context.TaskName = TaskName;
			ExecuteSteps(context, profilingItem);
		}

		protected void ExecuteSteps(ImportContext context, IRuntimeProfilingItem profilingItem)
		{
			// The reader also receives the task name directly, along with its own sub-item.
			var result = _reader.Read(context, TaskName, profilingItem.CreateSubItem("Reading"));

			var validateProfileItem = profilingItem.CreateSubItem("Validating");
			var transformProfileItem = profilingItem.CreateSubItem("Transforming");
			var patchProfileItem = profilingItem.CreateSubItem("Patching");
			var reportProfileItem = profilingItem.CreateSubItem("Reporting");
			// Only the writing sub-item is given the read total. All five sub-items are created
			// before the empty check, so they exist even when nothing was read.
			var writeProfileItem = profilingItem.CreateSubItem("Writing", result.TotalCount);

			// A total of zero or less ends the task without calling the validators, transformer,
			// patchers, writer or reporters.
			if (result.TotalCount <= 0)
			{
				return;
			}

			var validatedItems = Validate(context, result.Items, validateProfileItem);
			var transformedItems = Transform(context, validatedItems, transformProfileItem);
			var patchedItems = Patch(context, transformedItems, patchProfileItem);

			// The written items are split by the pipeline paging size, and each chunk goes to
			// every reporter. A reporter may split a chunk again using its own size.
			foreach (var writtenItems in Write(context, patchedItems, writeProfileItem).ToChunks(_pipelineSettings.PagingSize))
			{
				Report(context, writtenItems, reportProfileItem);
			}
		}

		private IEnumerable<TSource> Validate(ImportContext context, IEnumerable<TSource> items, IRuntimeProfilingItem profilingItem)
		{
			foreach (var validator in _validators)
			{
				// Each validator receives what the previous one returned, so an item one validator
				// leaves out never reaches the later ones.
				items = validator.Validate(context, items, profilingItem);
			}

			return items;
		}

		private IEnumerable<TransformedItem<TSource, TTarget>> Transform(ImportContext context, IEnumerable<TSource> items, IRuntimeProfilingItem profilingItem)
		{
			return _transformer.Transform(context, items, profilingItem);
		}

		private IEnumerable<TransformedItem<TSource, TTarget>> Patch(ImportContext context, IEnumerable<TransformedItem<TSource, TTarget>> transformedItems, IRuntimeProfilingItem profilingItem)
		{
			foreach (var patcher in _patchers)
			{
				// Patchers chain the same way, each working on the previous patcher's output.
				transformedItems = patcher.Patch(context, transformedItems, profilingItem);
			}

			return transformedItems;
		}

		private IEnumerable<TransformedItem<TSource, TTarget>> Write(ImportContext context, IEnumerable<TransformedItem<TSource, TTarget>> transformedItems, IRuntimeProfilingItem profilingItem)
		{
			return _writer.Write(context, transformedItems, profilingItem);
		}

		private void Report(ImportContext context, IReadOnlyCollection<TransformedItem<TSource, TTarget>> writtenItems, IRuntimeProfilingItem profilingItem)
		{
			// Every reporter gets the same chunk and the same profiling item, in the order the
			// reporters were injected.
			foreach (var reporter in _reporters)
			{
				reporter.Report(context, writtenItems, profilingItem);
			}
		}
	}
}
