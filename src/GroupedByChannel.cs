/*
 * Immutable pair of a group key and its values, both set once by the constructor.
 */
namespace Prinerio.Storefront.Connector
{
    public class GroupedByChannel<TGroup, TValues>
    {
        public GroupedByChannel(TGroup group, TValues values)
        {
            Group = group;
            Values = values;
        }

        public TGroup Group { get; }

        public TValues Values { get; }
    }
}
