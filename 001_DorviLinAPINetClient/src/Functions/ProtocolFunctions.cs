using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace DorviLin.API.NetClient.Functions
{
    /// <summary>
    /// Request and response helpers of the API protocol: the query string of a command and the
    /// reading of the response's data element into result classes.
    /// </summary>
    public static class ProtocolFunctions
    {
        /// <summary>
        /// Builds "command=name&amp;param=value..." from name/value pairs. A null value is left out,
        /// a list repeats its parameter once per item, in order.
        /// </summary>
        public static string BuildQuery(string command, object[] parameters)
        {
            StringBuilder query = new StringBuilder("command=" + Uri.EscapeDataString(command));
            for (int i = 0; i + 1 < parameters.Length; i += 2)
            {
                object value = parameters[i + 1];
                if (value == null)
                    continue;

                IEnumerable values = (value is IEnumerable && !(value is string)) ? (IEnumerable)value : new object[] { value };
                foreach (object item in values)
                {
                    query.Append('&').Append((string)parameters[i]).Append('=').Append(Uri.EscapeDataString(FormatValue(item)));
                }
            }

            return query.ToString();
        }

        /// <summary>
        /// Dates as yyyy-MM-dd, booleans as 1/0, numbers in the invariant culture.
        /// </summary>
        public static string FormatValue(object value)
        {
            if (value == null)
                return string.Empty;
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (value is bool)
                return (bool)value ? "1" : "0";

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static T Read<T>(XElement element)
        {
            return (T)Read(typeof(T), element);
        }

        /// <summary>
        /// Reads an element into the given type: each public field from the child element of its
        /// name in lower case, a list from every child element. A missing element gives null for a
        /// string and an address, the default for other values, and an empty object or list, so
        /// that no list and no nested result is ever null.
        /// </summary>
        public static object Read(Type type, XElement element)
        {
            if (type == typeof(string))
                return element == null ? null : element.Value;
            if (type == typeof(IPAddress))
                return element == null || element.Value.Length == 0 ? null : IPAddress.Parse(element.Value);
            if (type.IsValueType && element == null)
                return Activator.CreateInstance(type);
            if (type == typeof(int))
                return int.Parse(element.Value, CultureInfo.InvariantCulture);
            if (type == typeof(decimal))
                return decimal.Parse(element.Value, CultureInfo.InvariantCulture);
            if (type == typeof(bool))
                return element.Value == "1";
            if (type == typeof(DateTime))
                return DateTime.ParseExact(element.Value, new string[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);

            object result = Activator.CreateInstance(type);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (element != null)
                {
                    foreach (XElement item in element.Elements())
                    {
                        ((IList)result).Add(Read(type.GetGenericArguments()[0], item));
                    }
                }

                return result;
            }

            foreach (var field in type.GetFields())
            {
                field.SetValue(result, Read(field.FieldType, element == null ? null : element.Element(field.Name.ToLowerInvariant())));
            }

            return result;
        }
    }
}
