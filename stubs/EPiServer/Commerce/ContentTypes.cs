// Stand-in for EPiServer Commerce: catalog content types (catalog, node, entries) and their media.
using System.Collections.Generic;
using System.Linq;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Commerce.SpecializedProperties;
using EPiServer.Core;
using EPiServer.ServiceLocation;

namespace EPiServer.Commerce.Catalog.ContentTypes
{
    public interface IAssetContainer
    {
        ItemCollection<CommerceMedia> CommerceMediaCollection { get; set; }
    }

    public abstract class CatalogContentBase : ContentBase
    {
    }

    public class CatalogContent : CatalogContentBase
    {
        public virtual string DefaultCurrency { get; set; }

        public virtual string DefaultLanguage { get; set; }

        public virtual string WeightBase { get; set; }

        public virtual string LengthBase { get; set; }

        public virtual IList<string> CatalogLanguages { get; set; } = new List<string>();

        public override object CreateWritableClone()
        {
            var clone = (CatalogContent)base.CreateWritableClone();
            clone.CatalogLanguages = CatalogLanguages?.ToList();
            return clone;
        }
    }

    public class NodeContent : CatalogContentBase, IAssetContainer
    {
        public virtual string Code { get; set; }

        public virtual string DisplayName { get; set; }

        public virtual ItemCollection<CommerceMedia> CommerceMediaCollection { get; set; } = new ItemCollection<CommerceMedia>();

        public override object CreateWritableClone()
        {
            var clone = (NodeContent)base.CreateWritableClone();
            clone.CommerceMediaCollection = CommerceMediaCollection?.Copy();
            return clone;
        }
    }

    public abstract class EntryContentBase : CatalogContentBase, IAssetContainer
    {
        public virtual string Code { get; set; }

        public virtual string DisplayName { get; set; }

        public virtual ItemCollection<CommerceMedia> CommerceMediaCollection { get; set; } = new ItemCollection<CommerceMedia>();

        public override object CreateWritableClone()
        {
            var clone = (EntryContentBase)base.CreateWritableClone();
            clone.CommerceMediaCollection = CommerceMediaCollection?.Copy();
            return clone;
        }
    }

    public class ProductContent : EntryContentBase
    {
    }

    public class VariationContent : EntryContentBase
    {
    }

    public class BundleContent : EntryContentBase
    {
    }

    public static class ProductContentExtensions
    {
        public static IEnumerable<ContentReference> GetVariants(this ProductContent productContent) =>
            productContent.GetVariants(ServiceLocator.Current.GetInstance<IRelationRepository>());

        public static IEnumerable<ContentReference> GetVariants(this ProductContent productContent, IRelationRepository relationRepository) =>
            relationRepository.GetChildren<ProductVariation>(productContent.ContentLink).Select(x => x.Child).ToList();
    }
}

namespace EPiServer.Commerce.SpecializedProperties
{
    public class CommerceMedia
    {
        public CommerceMedia()
        {
        }

        public CommerceMedia(ContentReference assetLink, string assetType, string groupName, int sortOrder)
        {
            AssetLink = assetLink;
            AssetType = assetType;
            GroupName = groupName;
            SortOrder = sortOrder;
        }

        public ContentReference AssetLink { get; set; }

        public string AssetType { get; set; }

        public string GroupName { get; set; }

        public int SortOrder { get; set; }
    }

    public class ItemCollection<T> : List<T>
    {
        public ItemCollection()
        {
        }

        public ItemCollection(IEnumerable<T> items) : base(items)
        {
        }

        internal ItemCollection<T> Copy() =>
            new ItemCollection<T>(this.Select(x => x is CommerceMedia m ? (T)(object)new CommerceMedia(m.AssetLink, m.AssetType, m.GroupName, m.SortOrder) : x));
    }
}
