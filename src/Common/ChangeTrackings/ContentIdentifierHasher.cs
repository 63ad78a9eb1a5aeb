/*
 * Implements IContentIdentifierHasher, which declares no members, so this class provides nothing.
 */
namespace Prinerio.Storefront.Connector.Common.ChangeTrackings
{
    public class ContentIdentifierHasher : IContentIdentifierHasher
    {
    }
}
