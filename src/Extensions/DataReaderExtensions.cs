/*
 * Reads a column by name and casts the boxed value directly, so a DBNull value or a column of
 * another type throws InvalidCastException instead of being converted; an int column cannot be
 * read with GetInt64, for instance.
 */
using System;
using System.Data;

namespace Prinerio.Storefront.Connector.Extensions
{
    public static class DataReaderExtensions
    {
        public static string GetString(this IDataReader reader, string name)
        {
            return (string)reader[name];
        }

        public static int GetInt32(this IDataReader reader, string name)
        {
            return (int)reader[name];
        }

        public static long GetInt64(this IDataReader reader, string name)
        {
            return (long)reader[name];
        }

        public static DateTime GetDateTime(this IDataReader reader, string name)
        {
            return (DateTime)reader[name];
        }
    }
}
