/*
 * Tracks numbered staging sets for each import group: it creates sets, marks them ready, and
 * records when each module has processed them.
 */
namespace Prinerio.Storefront.Connector.Common.Staging
{
    public interface IModuleSetRepository
    {
        void MarkSetAsProcessed(string group, int set, string module);
        void WriteNewSet(string group, int set);
        int GetCurrentSet(string group, string module);
        int GetNextSet(string group);
        int CreateSet(string group);
        void MarkSetAsReadyForProcessing(int set);
        bool TryGetCurrentSet(string group, string module, out int set);
    }
}
