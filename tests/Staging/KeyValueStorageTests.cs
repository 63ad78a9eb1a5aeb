/*
 * Checks KeyValueStorage through IKeyValueStorage. Setting a key again keeps the last value, a
 * missing key reads as null, GetAll returns every pair and ClearAllKeys removes them. A second
 * resolve from the container sees the first one's writes, so the values live in the store the
 * container provides.
 */
using System.Collections.Generic;
using EPiServer.ServiceLocation;
using Prinerio.Storefront.Connector.Settings;
using StructureMap;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Staging
{
    public class KeyValueStorageTests
    {
        [Fact]
        public void SetsReadsBackListsAndClearsKeysInTheDynamicDataStore()
        {
            // As the site has it: the host's dynamic data store factory, KeyValueStorage registered for IKeyValueStorage.
            var container = new Container(c =>
            {
                StandIn.Register(c);
                c.For<IKeyValueStorage>().Use<KeyValueStorage>();
            });
            var storage = container.GetInstance<IKeyValueStorage>();

            storage.Set("a", "1");
            storage.Set("b", "2");
            // Overwrites "a", so GetAll later holds two pairs, not three.
            storage.Set("a", "3");

            var again = container.GetInstance<IKeyValueStorage>();
            Assert.Equal("3", again.Get("a"));
            Assert.Null(again.Get("c"));
            Assert.Equal(new Dictionary<string, string> { ["a"] = "3", ["b"] = "2" }, again.GetAll());

            again.ClearAllKeys();
            // Keys were cleared through again but are read through storage, so both resolved
            // instances work on the same data.
            Assert.Empty(storage.GetAll());
            Assert.Null(storage.Get("a"));
        }
    }
}
