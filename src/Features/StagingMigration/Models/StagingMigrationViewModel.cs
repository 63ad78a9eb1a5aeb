/*
 * Data for the staging migration admin view: four table row counts, outcome flags for the last
 * create or empty action, and whether the tables could be counted.
 */
namespace Prinerio.Storefront.Connector.Features.StagingMigration.Models
{
    public class StagingMigrationViewModel
    {
        public int TotalDocuments { get; set; }
        public int TotalDocumentsProcessed { get; set; }
        public int TotalModuleSets { get; set; }
        public int TotalModuleSetsProcessed { get; set; }
        
        public bool EmptySuccess { get; set; }
        public bool CreationSuccess { get; set; }

        public bool TryedToCreateTables { get; set; }
        public bool TablesExist { get; set; }
    }
}
