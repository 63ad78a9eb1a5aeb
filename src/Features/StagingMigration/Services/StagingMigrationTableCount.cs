/*
 * Row counts of the two staging tables and the two module-set tables, filled in by the migration
 * tool.
 */
namespace Prinerio.Storefront.Connector.Features.StagingMigration.Services
{
    public class StagingMigrationTableCount
    {
        public int TotalDocumentsProcessed { get; set; }
        public int TotalDocuments { get; set; }
        public int TotalModuleSets { get; set; }
        public int TotalModuleSetsProcessed { get; set; }
    }
}
