/*
 * Wraps Json.NET behind ISerializer, rejecting null input with ArgumentNullException before
 * handing the work to JsonConvert.
 */
using System;
using Newtonsoft.Json;

namespace Prinerio.Storefront.Connector.Common
{
    public class JsonSerializer : ISerializer
    {
        /// <summary>
        /// A null item fails fast here rather than being written out as the JSON literal null.
        /// </summary>
        public string Serialize<T>(T item) where T : class
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            return JsonConvert.SerializeObject(item);
        }

        public T Deserialize<T>(string item) where T : class
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            return JsonConvert.DeserializeObject<T>(item);
        }
    }
}
