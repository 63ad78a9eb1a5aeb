/*
 * Computes which catalog relations of type T to create and delete so that an item's stored
 * relations match a desired set. Some overloads build the desired relations from child content
 * links under one parent, others take them ready-made, and all of them end in the four-argument
 * overload, which diffs old against new with a pluggable equality function. The comparers match
 * relations by parent and child while ignoring work IDs, and the two specialised ones also compare
 * the primary flag or the group name.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
    public static class ContentRelationMapper<T> where T : Relation, new()
    {
        public static RelationsWrapper GetRelations(IEnumerable<Relation> oldRelations, IEnumerable<ContentReference> contentLinks, ContentReference parent)
        {
            return GetRelations(oldRelations, contentLinks, parent, DefaultCompare);
        }

        public static RelationsWrapper GetRelations(IEnumerable<Relation> oldRelations, IEnumerable<ContentReference> contentLinks, ContentReference parent, Func<T, T, bool> comparer)
        {
            // Each link becomes a new T with only Parent and Child set, so every other property
            // keeps the defaults of new T.
            var newRelations = contentLinks.Select(v =>
            {
                var relation = new T
                {
                    Parent = parent,
                    Child = v
                };
                return relation;
            }).ToArray();

            return GetRelations(oldRelations, newRelations, comparer);
        }

        public static RelationsWrapper GetRelations(IEnumerable<Relation> oldRelations, IEnumerable<T> newRelations)
        {
            return GetRelations(oldRelations, newRelations, DefaultCompare);
        }

        public static RelationsWrapper GetRelations(IEnumerable<Relation> oldRelations, IEnumerable<T> newRelations, Func<T, T, bool> comparer)
        {
            var allRelations = newRelations.ToArray();
            // Relations of other types are filtered out by OfType, so they are never scheduled for
            // deletion.
            var existingRelations = oldRelations.OfType<T>().ToArray();

            // Example: old {A,B} and new {B,C} give create {C} and delete {A}, while B, matched by
            // the comparer, is left untouched.
            var toCreate = allRelations.Where(x => !existingRelations.Any(y => comparer(x, y))).ToArray();
            var toDelete = existingRelations.Where(x => !allRelations.Any(y => comparer(x, y))).ToArray();

            return new RelationsWrapper(toCreate, toDelete);
        }

        public static bool DefaultCompare(T x, T y)
        {
            return x.Parent.CompareToIgnoreWorkID(y.Parent)
                && x.Child.CompareToIgnoreWorkID(y.Child);
        }

        public static bool CompareNodeEntryRelations(NodeEntryRelation x, NodeEntryRelation y)
        {
            return x.Parent.CompareToIgnoreWorkID(y.Parent)
                && x.Child.CompareToIgnoreWorkID(y.Child)
                && x.IsPrimary == y.IsPrimary;
        }

        public static bool CompareBundleEntries(BundleEntry x, BundleEntry y)
        {
            return x.Parent.CompareToIgnoreWorkID(y.Parent)
                   && x.Child.CompareToIgnoreWorkID(y.Child)
                   && x.GroupName == y.GroupName;
        }
    }
}
