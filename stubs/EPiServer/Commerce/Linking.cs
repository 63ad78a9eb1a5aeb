// Stand-in for EPiServer Commerce: catalog relations (node-entry, product-variation, bundle entry) and associations,
// stored in the in-memory store and listed by parent (source) and by child (target).
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;

namespace EPiServer.Commerce.Catalog.Linking
{
    public abstract class Relation
    {
        public ContentReference Parent { get; set; }

        public ContentReference Child { get; set; }

        public ContentReference Source { get => Parent; set => Parent = value; }

        public ContentReference Target { get => Child; set => Child = value; }

        public int SortOrder { get; set; }

        internal Relation Copy() => (Relation)MemberwiseClone();

        internal bool SameAs(Relation other) =>
            GetType() == other.GetType() && Parent.CompareToIgnoreWorkID(other.Parent) && Child.CompareToIgnoreWorkID(other.Child);
    }

    public class NodeEntryRelation : Relation
    {
        public bool IsPrimary { get; set; }
    }

    public abstract class EntryRelation : Relation
    {
        public string GroupName { get; set; }

        public decimal? Quantity { get; set; }
    }

    public class ProductVariation : EntryRelation
    {
    }

    public class BundleEntry : EntryRelation
    {
    }

    public class AssociationType
    {
        public string Id { get; set; }

        public string Description { get; set; }
    }

    public class AssociationGroup
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public int SortOrder { get; set; }
    }

    public class Association
    {
        public ContentReference Source { get; set; }

        public ContentReference Target { get; set; }

        public AssociationType Type { get; set; }

        public AssociationGroup Group { get; set; }

        public int SortOrder { get; set; }

        internal Association Copy() => (Association)MemberwiseClone();

        // One association per source, target and group.
        internal bool SameAs(Association other) =>
            Source.CompareToIgnoreWorkID(other.Source) && Target.CompareToIgnoreWorkID(other.Target) && Group?.Name == other.Group?.Name;
    }

    public interface IRelationRepository
    {
        IEnumerable<T> GetChildren<T>(ContentReference parentLink) where T : Relation;

        IEnumerable<T> GetParents<T>(ContentReference childLink) where T : Relation;

        void UpdateRelation(Relation relation);

        void UpdateRelations(IEnumerable<Relation> relations);

        void RemoveRelation(Relation relation);

        void RemoveRelations(IEnumerable<Relation> relations);
    }

    public interface IAssociationRepository
    {
        IEnumerable<Association> GetAssociations(ContentReference contentLink);

        IEnumerable<Association> GetReferringAssociations(ContentReference contentLink);

        void UpdateAssociations(IEnumerable<Association> associations);

        void RemoveAssociations(IEnumerable<Association> associations);
    }

    public interface ILinksRepository : IAssociationRepository
    {
        IEnumerable<T> GetRelationsBySource<T>(ContentReference source) where T : Relation;

        IEnumerable<T> GetRelationsByTarget<T>(ContentReference target) where T : Relation;

        void UpdateRelation(Relation relation);

        void UpdateRelations(IEnumerable<Relation> relations);

        void RemoveRelations(IEnumerable<Relation> relations);
    }

    /// <summary>Relations and associations of the in-memory store; updating one that exists (same kind, parent and child) replaces it.</summary>
    public class LinksRepository : IRelationRepository, ILinksRepository
    {
        /// <summary>
        /// Relations and associations live only in this in-memory store, so none outlive it, unlike
        /// EPiServer Commerce, which keeps them in its catalog database.
        /// </summary>
        private readonly InMemoryStore _store;

        public LinksRepository(InMemoryStore store)
        {
            _store = store ?? throw new ArgumentNullException(nameof(store));
        }

        public IEnumerable<T> GetChildren<T>(ContentReference parentLink) where T : Relation => List<T>(x => x.Parent.CompareToIgnoreWorkID(parentLink));

        public IEnumerable<T> GetParents<T>(ContentReference childLink) where T : Relation => List<T>(x => x.Child.CompareToIgnoreWorkID(childLink));

        public IEnumerable<T> GetRelationsBySource<T>(ContentReference source) where T : Relation => GetChildren<T>(source);

        public IEnumerable<T> GetRelationsByTarget<T>(ContentReference target) where T : Relation => GetParents<T>(target);

        public void UpdateRelation(Relation relation) => UpdateRelations(new[] { relation });

        public void UpdateRelations(IEnumerable<Relation> relations)
        {
            lock (_store)
            {
                foreach (var relation in relations.ToList())
                {
                    CheckExists(relation.Parent, relation.Child);
                    _store.Relations.RemoveAll(x => x.SameAs(relation));
                    _store.Relations.Add(relation.Copy());
                }
            }
        }

        public void RemoveRelation(Relation relation) => RemoveRelations(new[] { relation });

        public void RemoveRelations(IEnumerable<Relation> relations)
        {
            lock (_store)
            {
                foreach (var relation in relations.ToList())
                {
                    _store.Relations.RemoveAll(x => x.SameAs(relation));
                }
            }
        }

        public IEnumerable<Association> GetAssociations(ContentReference contentLink) => ListAssociations(x => x.Source.CompareToIgnoreWorkID(contentLink));

        public IEnumerable<Association> GetReferringAssociations(ContentReference contentLink) => ListAssociations(x => x.Target.CompareToIgnoreWorkID(contentLink));

        public void UpdateAssociations(IEnumerable<Association> associations)
        {
            lock (_store)
            {
                foreach (var association in associations.ToList())
                {
                    CheckExists(association.Source, association.Target);
                    _store.Associations.RemoveAll(x => x.SameAs(association));
                    _store.Associations.Add(association.Copy());
                }
            }
        }

        public void RemoveAssociations(IEnumerable<Association> associations)
        {
            lock (_store)
            {
                foreach (var association in associations.ToList())
                {
                    _store.Associations.RemoveAll(x => x.SameAs(association));
                }
            }
        }

        private IEnumerable<T> List<T>(Func<Relation, bool> predicate) where T : Relation
        {
            lock (_store)
            {
                return _store.Relations.Where(predicate).OfType<T>().Select(x => (T)x.Copy()).ToList();
            }
        }

        private IEnumerable<Association> ListAssociations(Func<Association, bool> predicate)
        {
            lock (_store)
            {
                return _store.Associations.Where(predicate).Select(x => x.Copy()).ToList();
            }
        }

        private void CheckExists(params ContentReference[] links)
        {
            foreach (var link in links)
            {
                if (_store.Find(link) == null)
                {
                    throw new InvalidOperationException($"Cannot link content {link?.ToString() ?? "null"}: it does not exist.");
                }
            }
        }
    }
}
