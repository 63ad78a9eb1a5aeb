// Stand-in for EPiServer CMS: content types (IContentTypeRepository) and ContentMediaResolver, which resolves a file
// extension to the media content type the site declares for it with [MediaDescriptor(ExtensionString = "jpg,png")].
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.DataAnnotations;

namespace EPiServer.DataAbstraction
{
    public class ContentType
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public Type ModelType { get; set; }
    }

    public interface IContentTypeRepository
    {
        ContentType Load(Type modelType);

        ContentType Load(int id);

        IEnumerable<ContentType> List();
    }

    /// <summary>Content types of the in-memory store; a model type gets its content type the first time it is loaded or saved.</summary>
    public class ContentTypeRepository : IContentTypeRepository
    {
        private readonly InMemoryStore _store;

        public ContentTypeRepository(InMemoryStore store)
        {
            _store = store ?? throw new ArgumentNullException(nameof(store));
        }

        public ContentType Load(Type modelType)
        {
            lock (_store)
            {
                return _store.ContentTypeOf(modelType);
            }
        }

        public ContentType Load(int id)
        {
            lock (_store)
            {
                return _store.ContentTypes.FirstOrDefault(x => x.ID == id);
            }
        }

        public IEnumerable<ContentType> List()
        {
            lock (_store)
            {
                return _store.ContentTypes.ToList();
            }
        }
    }
}

namespace EPiServer.Framework.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MediaDescriptorAttribute : Attribute
    {
        public string ExtensionString { get; set; }

        public string[] Extensions => (ExtensionString ?? string.Empty).Split(',').Select(x => x.Trim().TrimStart('.').ToLowerInvariant()).ToArray();
    }
}

namespace EPiServer.Web
{
    public class ContentMediaResolver
    {
        private readonly ConcurrentDictionary<string, Type> _found = new ConcurrentDictionary<string, Type>();

        /// <summary>The first non-abstract MediaData type of the loaded assemblies (those referencing this stand-in) whose [MediaDescriptor] lists the extension; null if none.</summary>
        public virtual Type GetFirstMatching(string extension)
        {
            var key = (extension ?? string.Empty).Trim().TrimStart('.').ToLowerInvariant();
            if (_found.TryGetValue(key, out var type))
            {
                return type;
            }
            var standIn = typeof(MediaData).Assembly.GetName().Name;
            type = AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic && x.GetReferencedAssemblies().Any(r => r.Name == standIn)).SelectMany(TypesOf)
                .Where(x => typeof(MediaData).IsAssignableFrom(x) && !x.IsAbstract)
                .OrderBy(x => x.FullName, StringComparer.Ordinal)
                .FirstOrDefault(x => x.GetCustomAttribute<MediaDescriptorAttribute>()?.Extensions.Contains(key) == true);
            return type == null ? null : _found.GetOrAdd(key, type);
        }

        private static IEnumerable<Type> TypesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(x => x != null);
            }
        }
    }
}
