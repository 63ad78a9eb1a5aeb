namespace Prinerio.Storefront.Connector
{
    /// <summary>
    /// Serializer used to serialize and deserialize objects
    /// </summary>
    public interface ISerializer
    {
        /// <summary>
        /// Matches so that T does not consider nullable types...
        /// http://stackoverflow.com/questions/374651/how-to-restrict-a-c-sharp-generic-method-to-be-used-only-with-value-types
        /// </summary>
        string Serialize<T>(T item) where T : class;

        /// <summary>
        /// The class constraint matches Serialize, so value types and Nullable&lt;T&gt; cannot be
        /// requested.
        /// </summary>
        T Deserialize<T>(string item) where T : class;
    }
}
