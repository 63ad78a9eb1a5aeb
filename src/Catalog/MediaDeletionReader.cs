/*
 * Loads staged media deletion records for one import context and turns each into a typed deletion
 * object. Each subclass picks which staging type is read through the abstract property. The
 * repository fetch is timed as one profiled block and each deserialization as a profiled step, and
 * every object keeps a link back to its source staging document.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using System;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
    public abstract class MediaDeletionReader<TMediaDeletion> : IReader<TMediaDeletion> 
        where TMediaDeletion : class, IMediaDeletionDto, IStageable
    {
        private readonly IStagingRepository _stagingRepository;
        private readonly ISerializer _serializer;

        /// <summary>
        /// Supplied by each subclass and passed as the first filter of the repository query.
        /// </summary>
        protected abstract StagingType StagingType { get; }

        protected MediaDeletionReader(IStagingRepository stagingRepository, ISerializer serializer)
        {
            if (stagingRepository == null) throw new ArgumentNullException(nameof(stagingRepository));
            if (serializer == null) throw new ArgumentNullException(nameof(serializer));

            _stagingRepository = stagingRepository;
            _serializer = serializer;
        }

        public ReadResult<TMediaDeletion> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
        {
            // The store, task name, group, current set and language of the context narrow the
            // query together with the staging type.
            var readResult = profilingItem.Monitor(() =>
                _stagingRepository.GetAllOfType(
                    StagingType,
                    context.StoreId,
                    taskName,
                    context.Group,
                    context.CurrentSet,
                    context.Language
                )
            );
            
            return new ReadResult<TMediaDeletion>(
                readResult.Items.Select(stagingDocument =>
                    profilingItem.MonitorStep(() =>
                    {
                        var deserialized = _serializer.Deserialize<TMediaDeletion>(stagingDocument.Data);

                        // Attaching the staging document lets later steps reach the raw record the
                        // object came from.
                        deserialized.Document = stagingDocument;

                        return deserialized;
                    })),
                readResult.TotalCount
            );
        }
    }
}
