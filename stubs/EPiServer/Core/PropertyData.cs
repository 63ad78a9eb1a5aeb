// Stand-in for EPiServer CMS: content properties by name (PropertyData) read and written through the content type's CLR properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace EPiServer.Core
{
    /// <summary>
    /// This stub lists only some data types; EPiServer's enum also has members such as Category and
    /// LinkCollection, which are left out here.
    /// </summary>
    public enum PropertyDataType
    {
        Boolean = 0,
        Number = 1,
        FloatNumber = 2,
        Date = 5,
        String = 6,
        LongString = 7,
        ContentReference = 10,
    }

    public class PropertyData
    {
        private readonly object _owner;
        private readonly PropertyInfo _info;

        internal PropertyData(object owner, PropertyInfo info, PropertyDataType type)
        {
            _owner = owner;
            _info = info;
            Type = type;
        }

        public string Name => _info.Name;

        public PropertyDataType Type { get; }

        public Type PropertyValueType => _info.PropertyType;

        public bool IsNull => Value == null || Value is string s && s.Length == 0;

        public object Value
        {
            get => _info.GetValue(_owner);
            set
            {
                var target = Nullable.GetUnderlyingType(PropertyValueType) ?? PropertyValueType;
                if (value != null && !PropertyValueType.IsInstanceOfType(value))
                {
                    value = System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                }
                _info.SetValue(_owner, value);
            }
        }

        // The data type EPiServer gives a property of this CLR type (decimal is stored as a string-typed property); null: not a property.
        internal static PropertyDataType? DataTypeOf(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return PropertyDataType.LongString;
            if (type == typeof(decimal)) return PropertyDataType.String;
            if (type == typeof(int)) return PropertyDataType.Number;
            if (type == typeof(bool)) return PropertyDataType.Boolean;
            if (type == typeof(DateTime)) return PropertyDataType.Date;
            if (type == typeof(double) || type == typeof(float)) return PropertyDataType.FloatNumber;
            if (typeof(ContentReference).IsAssignableFrom(type)) return PropertyDataType.ContentReference;
            return null;
        }
    }

    /// <summary>The properties the site's content type declares (the stand-in's own built-in members are not among them).</summary>
    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly Dictionary<string, PropertyData> _items = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        internal PropertyDataCollection(object owner)
        {
            var own = typeof(PropertyDataCollection).Assembly;
            foreach (var info in owner.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var type = PropertyData.DataTypeOf(info.PropertyType);
                if (type != null && info.CanRead && info.CanWrite && info.GetIndexParameters().Length == 0
                    && info.DeclaringType.Assembly != own && !_items.ContainsKey(info.Name))
                {
                    _items.Add(info.Name, new PropertyData(owner, info, type.Value));
                }
            }
        }

        public PropertyData this[string name] => name != null && _items.TryGetValue(name, out var property) ? property : null;

        public int Count => _items.Count;

        public IEnumerator<PropertyData> GetEnumerator() => _items.Values.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
