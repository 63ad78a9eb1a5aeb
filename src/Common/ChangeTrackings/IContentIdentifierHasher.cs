/*
 * Declares no members; ContentIdentifierHasher implements it.
 */
namespace Prinerio.Storefront.Connector.Common.ChangeTrackings
{
    public interface IContentIdentifierHasher
    {
    }
}
