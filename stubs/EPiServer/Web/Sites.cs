// Stand-in for EPiServer CMS: site definitions with their hosts, the current site, and the site definition repository.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;

namespace EPiServer.Web
{
    public class HostDefinition
    {
        public string Name { get; set; }
    }

    public class SiteDefinition
    {
        private static SiteDefinition _current;

        /// <summary>The current site; a host sets it, else a default site whose global assets root is the store's.</summary>
        public static SiteDefinition Current
        {
            get => _current ?? (_current = new SiteDefinition { Name = "Default" });
            set => _current = value;
        }

        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public Uri SiteUrl { get; set; }

        public ContentReference StartPage { get; set; } = ContentReference.EmptyReference;

        public ContentReference GlobalAssetsRoot { get; set; } = new ContentReference(InMemoryStore.GlobalAssetsRootId);

        public IList<HostDefinition> Hosts { get; set; } = new List<HostDefinition>();
    }

    public interface ISiteDefinitionRepository
    {
        IEnumerable<SiteDefinition> List();

        SiteDefinition Get(string siteName);

        void Save(SiteDefinition siteDefinition);
    }

    public class SiteDefinitionRepository : ISiteDefinitionRepository
    {
        private readonly List<SiteDefinition> _sites = new List<SiteDefinition>();

        public IEnumerable<SiteDefinition> List()
        {
            lock (_sites)
            {
                return _sites.ToList();
            }
        }

        public SiteDefinition Get(string siteName) => List().FirstOrDefault(x => string.Equals(x.Name, siteName, StringComparison.OrdinalIgnoreCase));

        public void Save(SiteDefinition siteDefinition)
        {
            lock (_sites)
            {
                // Save only swaps the entry with the same Id in this in-memory list, unlike
                // EPiServer, which stores site definitions in its database.
                _sites.RemoveAll(x => x.Id == siteDefinition.Id);
                _sites.Add(siteDefinition);
            }
        }
    }
}
