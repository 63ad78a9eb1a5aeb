/*
 * Holds one staged record: its key, serialized payload, type, store, group, set number and
 * language. Every value is fixed at construction except the Id, which SetId can assign later.
 */
using System;

namespace Prinerio.Storefront.Connector.Common.Staging
{
    public class StagingDocument
    {
        private readonly string _key;
        private readonly string _data;
        private readonly StagingType _type;
        private readonly string _storeId;
        private readonly string _group;
        private readonly int _set;
        private readonly string _language;

        private int _id;

        /// <summary>
        /// Used for new documents: Id stays 0 until SetId is called, and group and set default to
        /// an empty string and 1.
        /// </summary>
        public StagingDocument(string key, string data, StagingType type, string storeId, string group = "", int set = 1, string language = null)
        {
            // An empty key or data is rejected as well as null, though both cases raise
            // ArgumentNullException.
            if (string.IsNullOrEmpty(key)) { throw new ArgumentNullException("key"); }
            if (string.IsNullOrEmpty(data)) { throw new ArgumentNullException("data"); }

            _key = key;
            _data = data;
            _type = type;
            _storeId = storeId;
            _group = group;
            _set = set;
            _language = language;

        }

        /// <summary>
        /// Used for documents that already have an Id; group and set are not taken, so Group is
        /// null and Set is 0.
        /// </summary>
        public StagingDocument(int id, string key, string data, StagingType type, string storeId, string language = null)
        {
            if (string.IsNullOrEmpty(key)) { throw new ArgumentNullException("key"); }
            if (string.IsNullOrEmpty(data)) { throw new ArgumentNullException("data"); }

            _id = id;
            _key = key;
            _data = data;
            _type = type;
            _storeId = storeId;
            _language = language;
        }

        public int Id { get { return _id; } }
        public string Key { get { return _key; } }
        public string Data { get { return _data; } }
        public StagingType Type { get { return _type; } }
        public string StoreId { get { return _storeId; } }
        public string Language { get { return _language; } }

        public string Group
        {
            get { return _group; }
        }

        public int Set { get { return _set; } }

        public void SetId(int id)
        {
            _id = id;
        }
    }
}
