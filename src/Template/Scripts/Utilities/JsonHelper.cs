/*
 * Wraps Newtonsoft.Json in Try methods that return false instead of throwing. Every call uses a
 * resolver that reads and writes Unity structs by their public fields, and a StringEnumConverter,
 * so enums are written as their names. Calls without a converter share one cached settings object,
 * while calls with an extra converter build fresh settings each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Template.Scripts.Utilities
{
    public static class JsonHelper
    {
        private static readonly IContractResolver Resolver = new UnityStructResolver();
        /// <summary>
        /// Resolver is declared first, so it is already set when this initialiser runs, because
        /// static field initialisers run in textual order.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = CreateSettings(null);

        public static bool TryDeserializeObject<T>(this string json, out T value) => TryDeserialize(json, Settings, out value);

        public static bool TryDeserializeObject<T>(this string json, out T value, JsonConverter converter) =>
            TryDeserialize(json, CreateSettings(converter), out value);

        public static bool TrySerializeObject(object value, out string json) => TrySerialize(value, Settings, out json);

        public static bool TrySerializeObject(object value, out string json, JsonConverter converter) =>
            TrySerialize(value, CreateSettings(converter), out json);

        private static bool TryDeserialize<T>(string json, JsonSerializerSettings settings, out T value)
        {
            value = default;
            // Null, empty or whitespace-only text fails without any attempt to parse.
            if (string.IsNullOrWhiteSpace(json)) return false;
            try
            {
                value = JsonConvert.DeserializeObject<T>(json, settings);
                // The JSON text "null" parses without error but counts as a failure, because the
                // result is null.
                return value != null;
            }
            catch (Exception)
            {
                value = default;
                return false;
            }
        }

        private static bool TrySerialize(object value, JsonSerializerSettings settings, out string json)
        {
            json = null;
            // A null value fails instead of being written as "null".
            if (value == null) return false;
            try
            {
                json = JsonConvert.SerializeObject(value, settings);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static JsonSerializerSettings CreateSettings(JsonConverter converter)
        {
            var settings = new JsonSerializerSettings { ContractResolver = Resolver };
            settings.Converters.Add(new StringEnumConverter());
            if (converter != null) settings.Converters.Add(converter);
            return settings;
        }

        // Unity structs (Vector2/3, Quaternion, Color...) are read and written as their fields only:
        // their properties such as `normalized` refer to the same type and would loop.
        private class UnityStructResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Only types directly in the UnityEngine namespace match; types in its
                // sub-namespaces fall through to the default behaviour.
                if (objectType.IsValueType && objectType.Namespace == "UnityEngine")
                {
                    // For example, Vector3 is written as just x, y and z.
                    return objectType.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList();
                }
                return base.GetSerializableMembers(objectType);
            }
        }
    }
}
