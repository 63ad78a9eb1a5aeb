/*
 * Defines staged media records for catalog entries and the shared reader that loads them.
 * MediaReader fetches the staging documents of the subclass's StagingType for the current store,
 * task, group and set. It deserializes each one lazily into an EntryMediaDto with its source
 * document attached. Subclasses only choose the staging type.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;
    using System.Linq;

    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Common.Staging;
    using Prinerio.Storefront.Connector.Diagnostics;

    using Newtonsoft.Json;

    public class MediaDto : IMediaDto
    {
        public string AltText { get; set; }

        public string Url { get; set; }

        public string AssetType { get; set; }

        public string GroupName { get; set; }
    }

    public class EntryMediaDto : IEntryMediaDto, IStageable
    {
        public string RecordId { get; set; }

        public IReadOnlyCollection<MediaDto> Media { get; set; }

        IReadOnlyCollection<IMediaDto> IEntryMediaDto.Media => Media;

        public bool IsPartial { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }

    public abstract class MediaReader : IReader<EntryMediaDto>
    {
        private readonly IStagingRepository _stagingRepository;

        private readonly ISerializer _serializer;

        protected abstract StagingType StagingType { get; }

        protected MediaReader(IStagingRepository stagingRepository, ISerializer serializer)
        {
            if (stagingRepository == null)
            {
                throw new System.ArgumentNullException("stagingRepository");
            }

            if (serializer == null)
            {
                throw new System.ArgumentNullException("serializer");
            }

            _stagingRepository = stagingRepository;
            _serializer = serializer;
        }

        #region IReader<EntryMediaDto> Members

        /// <param name="context">The context.</param>
        /// <param name="taskName">Name of the task.</param>
        public ReadResult<EntryMediaDto> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
        {
            // The repository query runs once, eagerly, inside one monitored call. TotalCount comes
            // from this result, not from counting the items.
            var results = profilingItem.Monitor(() => _stagingRepository.GetAllOfType(this.StagingType, context.StoreId, taskName, context.Group, context.CurrentSet));

            return new ReadResult<EntryMediaDto>(
                results.Items.Select(stagingDocument => profilingItem.MonitorStep(
                    () =>
                    {
                        var entryMediaDto = _serializer.Deserialize<EntryMediaDto>(stagingDocument.Data);
                        // Document is excluded from JSON, so it is attached here after
                        // deserialization.
                        entryMediaDto.Document = stagingDocument;

                        return entryMediaDto;
                    })),
                results.TotalCount);
        }

        #endregion
    }
}
