/*
 * Stores staging documents in a SQL Server table, and records in a second table which named
 * processes have already handled each document. Every call opens its own connection through the
 * connection factory, using the connection string and optional command timeout checked at
 * construction. Reads build one shared WHERE clause. It filters by type and store, optionally by
 * group, set and language, and excludes documents already marked for the given process. A summary
 * query first fetches the minimum Id, maximum Id and count of matches, then documents are streamed
 * lazily in Id-ordered chunks between those bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Settings;
using Dapper;

namespace Prinerio.Storefront.Connector.Common.Staging
{
    public class DatabaseStagingRepository : IStagingRepository
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IDatabaseStagingSettings _databaseStagingSettings;

        public DatabaseStagingRepository(
            IConnectionFactory connectionFactory,
            IDatabaseStagingSettings databaseStagingSettings)
        {
            if (connectionFactory == null)
            {
                throw new ArgumentNullException("connectionFactory");
            }

            if (databaseStagingSettings == null)
            {
                throw new ArgumentNullException("databaseStagingSettings");
            }

            // Settings are checked before any field is assigned, so a misconfigured instance is
            // never constructed.
            VerifySettings(databaseStagingSettings);

            _connectionFactory = connectionFactory;
            _databaseStagingSettings = databaseStagingSettings;
        }

        /// <summary>
        /// Rejects a null or empty connection string and a negative timeout; a null timeout is
        /// allowed and is passed to Dapper unchanged.
        /// </summary>
        private void VerifySettings(IDatabaseStagingSettings databaseStagingSettings)
        {
            if (string.IsNullOrEmpty(databaseStagingSettings.ConnectionString))
            {
                throw new InvalidConfigurationException("Invalid configuration for databaseStagingSettings.ConnectionString");
            }

            if (databaseStagingSettings.CommandTimeout.HasValue &&
                databaseStagingSettings.CommandTimeout < 0)
            {
                throw new InvalidConfigurationException("Invalid configuration for databaseStagingSettings.CommandTimeout. Value must be 0 or greater");
            }
        }

        /// <summary>
        /// Inserts the document stamped with the application's current UTC time and reads back the
        /// new identity in the same batch. It then writes that Id onto the document through SetId,
        /// so the caller's object carries its database Id afterward.
        /// </summary>
        public void Save(StagingDocument stagingDocument)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                // SCOPE_IDENTITY is limited to this batch, so inserts by other sessions do not
                // change the Id returned; the Type enum is stored as its integer value.
                var id = connection.Query<int>(@"INSERT INTO [Storefront_StagingDocuments] (
                        [Key],
                        [Data],
                        [Type],
                        [StoreId],
                        [Language],
                        [CreatedUtc],
                        [Group],
                        [Set]
                    ) VALUES (
                        @Key,
                        @Data,
                        @Type,
                        @StoreId,
                        @Language,
                        @CreatedUtc,
                        @Group,
                        @Set
                    );
                    SELECT CAST(SCOPE_IDENTITY() AS int)", new
                {
                    Key = stagingDocument.Key,
                    Data = stagingDocument.Data,
                    Type = (int)stagingDocument.Type,
                    StoreId = stagingDocument.StoreId,
                    Language = stagingDocument.Language,
                    CreatedUtc = DateTime.UtcNow,
                    Group = stagingDocument.Group,
                    Set = stagingDocument.Set
                }, null, true, _databaseStagingSettings.CommandTimeout).Single();

                stagingDocument.SetId(id);
            }
        }

        /// <summary>
        /// Records that processName has handled this document by inserting a (ProcessName,
        /// StagingId) row, so later reads for the same process skip it. The document needs its
        /// database Id. Marking the same pair twice breaks the primary key that the migration tool
        /// creates on that table.
        /// </summary>
        public void MarkAsProcessed(StagingDocument stagingDocument, string processName)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                connection.Execute(@"INSERT INTO [Storefront_StagingDocumentProcesses] (
                        [ProcessName],
                        [StagingId]
                    ) VALUES (
                        @ProcessName,
                        @StagingId
                    )", new
                {
                    ProcessName = processName,
                    StagingId = stagingDocument.Id
                }, null, _databaseStagingSettings.CommandTimeout);
            }
        }

        /// <summary>
        /// The overloads differ only in which optional filters they pass to GetAll; a null group,
        /// set or language leaves that filter out.
        /// </summary>
        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName)
        {
            return GetAll(stagingType, storeId, processName, null, null, null);
        }

        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string language)
        {
            return GetAll(stagingType, storeId, processName, null, null, language);
        }

        /// <summary>
        /// Here set is a non-nullable int, so the Set filter is always applied; an empty group
        /// still drops only the Group filter.
        /// </summary>
        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string group, int set, string language)
        {
            return GetAll(stagingType, storeId, processName, group, set, language);
        }

        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string group, int set)
        {
            return GetAll(stagingType, storeId, processName, group, set, null);
        }

        /// <summary>
        /// Deletes the process markers first and the documents second. The marker subquery finds
        /// its rows through document Ids and would match nothing once the documents were gone.
        /// </summary>
        public void RemoveAllOfType(StagingType stagingType, string storeId)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                connection.Execute(@"DELETE
                    FROM [Storefront_StagingDocumentProcesses]
                    WHERE
                        [StagingId] IN (
                            SELECT [Id]
                            FROM [Storefront_StagingDocuments]
                            WHERE [Type] = @StagingType
                            AND [StoreId] = @StoreId
                        )", new
                        {
                            StagingType = (int)stagingType,
                            StoreId = storeId
                        }, null, _databaseStagingSettings.CommandTimeout);

                connection.Execute(@"DELETE
                    FROM [Storefront_StagingDocuments]
                    WHERE [Type] = @StagingType
                    AND [StoreId] = @StoreId", new
                    {
                        StagingType = (int)stagingType,
                        StoreId = storeId
                    }, null, _databaseStagingSettings.CommandTimeout);
            }
        }

        /// <summary>
        /// Builds the WHERE text only from fixed SQL fragments; every caller value goes in as a
        /// Dapper parameter. For example, group "A", set 2 and no language filter on Type, StoreId,
        /// Group and Set plus the process check.
        /// </summary>
        private ReadResult<StagingDocument> GetAll(StagingType stagingType, string storeId, string processName, string group, int? set, string language)
        {
            var whereStatement = @" WHERE
                [Type] = @StagingType
                AND [StoreId] = @StoreId";

            if (!string.IsNullOrEmpty(group))
            {
                whereStatement += " AND [Group] = @Group";
            }

            if (set.HasValue)
            {
                whereStatement += " AND [Set] = @Set";
            }

            // The correlated NOT EXISTS hides documents that already have a marker row for this
            // process name.
            whereStatement += @" AND NOT EXISTS(
                        SELECT TOP 1 [Storefront_StagingDocumentProcesses].[StagingId]
                        FROM [Storefront_StagingDocumentProcesses]
                        WHERE [Storefront_StagingDocumentProcesses].[ProcessName] = @ProcessName
                        AND [Storefront_StagingDocumentProcesses].[StagingId] = [Storefront_StagingDocuments].[Id]
                )";

            if (!string.IsNullOrEmpty(language))
            {
                whereStatement += @" AND [Language] IS NOT NULL
                              AND [Language] = @Language";
            }
            
            // The summary runs first and fixes the Id range and the count. That count is taken at
            // this moment and can differ from the number of documents later streamed if rows
            // change between chunk queries.
            var searchSummary = QuerySummary(whereStatement, (int)stagingType, storeId, processName, group, set, language);

            // QueryDocuments is an iterator, so no document query runs until the caller enumerates
            // Items, and each new enumeration starts the chunked reads again.
            return new ReadResult<StagingDocument>(
                QueryDocuments(whereStatement, (int)stagingType, storeId, processName, group, set, language, searchSummary.Min, searchSummary.Max), 
                searchSummary.Count);
        }

        /// <summary>
        /// Runs MIN, MAX and COUNT over the same WHERE clause the document reads use, and returns
        /// its single row.
        /// </summary>
        private SearchSummary QuerySummary(string whereStatement, int stagingType, string storeId, string processName, string group, int? set, string language)
        {
            var query = @"
                    SELECT
                        MIN(Id) AS [Min],
                        MAX(Id) AS [Max],
                        COUNT(Id) AS [Count]
                    FROM [Storefront_StagingDocuments]";
            query += whereStatement;

            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                return connection.Query<SearchSummary>(query, new
                {
                    StagingType = stagingType,
                    StoreId = storeId,
                    ProcessName = processName,
                    Group = group, 
                    Set = set,
                    Language = language
                }, null, true, _databaseStagingSettings.CommandTimeout).Single();
            }
        }

        /// <summary>
        /// Pages by Id: each pass asks Query for up to ReadingChunkSize documents with Id between
        /// min and max, yields them, then moves min past the last Id. With Ids 5 to 12 and a chunk
        /// size of 3, the passes return 5-7, 8-10 and 11-12. Paging stops when the last Id reaches
        /// max or a pass returns nothing.
        /// </summary>
        private IEnumerable<StagingDocument> QueryDocuments(string whereStatement, int stagingType, string storeId, string processName, string group, int? set, string language, int min, int max)
        {
            while (true)
            {
                var documents = Query(whereStatement, stagingType, storeId, processName, group, set, language, min, max);

                if (!documents.Any())
                {
                    break;
                }

                foreach (var document in documents)
                {
                    yield return document;
                }

                // Query returns a materialized list, so Any and Last do not run the SQL again.
                var lastDocument = documents.Last();

                if (lastDocument.Id >= max)
                {
                    break;
                }

                min = lastDocument.Id + 1;
            }
        }

        /// <summary>
        /// The chunk size is formatted into TOP. The ascending Id order lets QueryDocuments treat
        /// the last row as the chunk's highest Id.
        /// </summary>
        private IReadOnlyCollection<StagingDocument> Query(string whereStatement, int stagingType, string storeId, string processName, string group, int? set, string language, int min, int max)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                var query = string.Format(
                    @"SELECT TOP {0}
                        [Id],
                        [Key],
                        [Data],
                        [Type],
                        [StoreId],
                        [Language],
                        [CreatedUtc],
                        [Group],
                        [Set]
                    FROM [Storefront_StagingDocuments]
                    {1}
                        AND [Id] <= @Max
                        AND [Id] >= @Min
                    ORDER BY [Id] ASC",
                    _databaseStagingSettings.ReadingChunkSize,
                    whereStatement);

                // Rows map through DocumentData and are rebuilt as StagingDocument with the
                // integer cast back to StagingType. ToList finishes the read before the connection
                // is disposed.
                return connection.Query<DocumentData>(query, new
                {
                    StagingType = stagingType,
                    StoreId = storeId,
                    ProcessName = processName,
                    Language = language,
                    Min = min,
                    Max = max,
                    Group = group,
                    Set = set
                }, null, true, _databaseStagingSettings.CommandTimeout).Select(x => new StagingDocument(x.Id, x.Key, x.Data, (StagingType)x.Type, x.StoreId, x.Language))
                .ToList();
            }
        }

        /// <summary>
        /// Dapper mapping target for a selected document row; column names match property names.
        /// </summary>
        private class DocumentData
        {
            public int Id { get; set; }
            public string Key { get; set; }
            public string Data { get; set; }
            public int Type { get; set; }
            public string StoreId { get; set; }
            public string Language { get; set; }
            public DateTime CreatedUtc { get; set; }
        }

        /// <summary>
        /// Dapper mapping target for the Min, Max and Count aliases of the summary query.
        /// </summary>
        private class SearchSummary
        {
            public int Min { get; set; }
            public int Max { get; set; }
            public int Count { get; set; }
        }
    }
}
