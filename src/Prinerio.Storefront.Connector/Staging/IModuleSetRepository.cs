namespace Prinerio.Storefront.Connector.Staging
{
    public interface IModuleSetRepository
    {
        void MarkSetAsProcessed(string group, int set, string module);
        void WriteNewSet(string group, int set);
        int GetCurrentSet(string group, string module);
        int GetNextSet(string group);
    }
}
