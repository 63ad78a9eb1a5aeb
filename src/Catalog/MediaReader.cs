/*
 * Reads the staged import documents of one media kind and turns each into a media DTO. Subclasses
 * pick the kind through StagingType. Read fetches the documents of that kind for the context's
 * store, group and current set and for the given task name, then deserializes each document's Data
 * and attaches the source document to the DTO.
 */
using System;
using System.Linq;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Framework;

namespace Prinerio.Storefront.Connector.Catalog
{
  public abstract class MediaReader<TEntryMediaDto> : IReader<TEntryMediaDto>
    where TEntryMediaDto : class, IEntryMediaDto, IStageable
  {
    private readonly IStagingRepository _stagingRepository;
    private readonly ISerializer _serializer;

    protected abstract StagingType StagingType { get; }

    protected MediaReader(IStagingRepository stagingRepository, ISerializer serializer)
    {
      if (stagingRepository == null) throw new ArgumentNullException(nameof(stagingRepository));
      if (serializer == null) throw new ArgumentNullException(nameof(serializer));

      _stagingRepository = stagingRepository;
      _serializer = serializer;
    }

    public ReadResult<TEntryMediaDto> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
    {
      // The fetch runs immediately, inside its own profiling measure.
      var stagingDocumentsResult = profilingItem.Monitor(() => _stagingRepository.GetAllOfType(StagingType, context.StoreId, taskName, context.Group, context.CurrentSet));
      // Deserialization is deferred: each document becomes a DTO only when the result is
      // enumerated, and each as its own profiling step.
      var result = stagingDocumentsResult.Items.Select(stagingDocument => profilingItem.MonitorStep(() =>
      {
        var entryMediaDto = _serializer.Deserialize<TEntryMediaDto>(stagingDocument.Data);
        entryMediaDto.Document = stagingDocument;
        return entryMediaDto;
      }));

      // The total comes from the repository result, not from counting the deferred sequence.
      return new ReadResult<TEntryMediaDto>(result, stagingDocumentsResult.TotalCount);
    }
  }
}
