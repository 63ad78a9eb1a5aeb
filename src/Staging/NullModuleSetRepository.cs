/*
 * IModuleSetRepository that stores nothing: the write and mark methods do nothing, and every query
 * returns set 0. Callers therefore always get 0 and never find a current set.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using System.Diagnostics.CodeAnalysis;

namespace Prinerio.Storefront.Connector.Staging
{
    public class NullModuleSetRepository : IModuleSetRepository
    {
        public void MarkSetAsProcessed(string group, int set, string module)
        {
        }

        public void WriteNewSet(string group, int set)
        {
        }

        public int GetCurrentSet(string group, string module)
        {
            return 0;
        }

        public int GetNextSet(string group)
        {
            return 0;
        }

        public int CreateSet(string group)
        {
            return 0;
        }

        public void MarkSetAsReadyForProcessing(int set)
        {
        }

        /// <summary>
        /// The out value must be assigned, so it is set to 0 even though false reports that no set
        /// was found.
        /// </summary>
        public bool TryGetCurrentSet(string group, string module, out int set)
        {
            set = 0;
            return false;
        }
    }
}
