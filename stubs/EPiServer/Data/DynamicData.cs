// Stand-in for EPiServer Data: the dynamic data store, in memory, one store per type of object kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EPiServer.Data
{
    public sealed class Identity
    {
        private Identity(Guid externalId)
        {
            ExternalId = externalId;
        }

        public Guid ExternalId { get; }

        public static Identity NewIdentity() => new Identity(Guid.NewGuid());

        public static Identity NewIdentity(Guid externalId) => new Identity(externalId);

        public override bool Equals(object obj) => obj is Identity other && other.ExternalId == ExternalId;

        public override int GetHashCode() => ExternalId.GetHashCode();

        public override string ToString() => ExternalId.ToString();
    }
}

namespace EPiServer.Data.Dynamic
{
    public interface IDynamicData
    {
        Identity Id { get; set; }
    }

    public class DynamicDataStoreFactory
    {
        private readonly Dictionary<Type, DynamicDataStore> _stores = new Dictionary<Type, DynamicDataStore>();

        public virtual DynamicDataStore CreateStore(Type type)
        {
            lock (_stores)
            {
                return _stores.TryGetValue(type, out var store) ? store : _stores[type] = new DynamicDataStore();
            }
        }

        public virtual DynamicDataStore GetStore(Type type)
        {
            lock (_stores)
            {
                return _stores.TryGetValue(type, out var store) ? store : null;
            }
        }
    }

    /// <summary>Keeps copies of the saved objects by their identity (IDynamicData.Id, given one when saved without).</summary>
    public class DynamicDataStore
    {
        private static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private readonly Dictionary<Identity, object> _items = new Dictionary<Identity, object>();

        public virtual Identity Save(object value)
        {
            var data = value as IDynamicData;
            var id = data?.Id ?? Identity.NewIdentity();
            if (data != null)
            {
                data.Id = id;
            }
            lock (_items)
            {
                _items[id] = Copy(value);
            }
            return id;
        }

        public virtual T Load<T>(Identity id)
        {
            lock (_items)
            {
                return _items.TryGetValue(id, out var value) ? (T)Copy(value) : default(T);
            }
        }

        public virtual IQueryable<T> Items<T>()
        {
            lock (_items)
            {
                // Items is a snapshot of shallow copies taken at the time of the call, and queries
                // on it run in memory. The dynamic data store in EPiServer instead translates
                // queries and runs them against its database.
                return _items.Values.OfType<T>().Select(x => (T)Copy(x)).ToList().AsQueryable();
            }
        }

        public virtual void Delete(Identity id)
        {
            lock (_items)
            {
                _items.Remove(id);
            }
        }

        public virtual void DeleteAll()
        {
            lock (_items)
            {
                _items.Clear();
            }
        }

        private static object Copy(object value) => MemberwiseCloneMethod.Invoke(value, null);
    }
}
