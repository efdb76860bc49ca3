namespace EUCRemoteDesktopLib.Internal.Utils
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    /// <summary>
    /// Shared System.Text.Json settings: indented output, case-insensitive property names on read,
    /// public fields read and written like properties, and null properties left out on write.
    /// </summary>
    internal class JsonConvert
    {
        private static readonly ConcurrentDictionary<Type, JsonTypeInfo> _typeInfoCache = new();

        private static readonly JsonSerializerOptions _options;

        static JsonConvert()
        {
            _options = new JsonSerializerOptions
            {
                WriteIndented = true,
                PropertyNameCaseInsensitive = true,
                IncludeFields = true,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            };

            // Pre-register common types used throughout the app
            RegisterCommonTypes();
        }

        public static string Serialize<T>(T value)
        {
            // Uses the runtime type, so a derived object passed as its base type keeps the derived
            // properties.
            var valueType = value?.GetType() ?? typeof(T);
            RegisterType<T>();

            return JsonSerializer.Serialize(value, valueType, _options);
        }

        public static T? Deserialize<T>(string json)
        {
            RegisterType<T>();
            return JsonSerializer.Deserialize<T>(json, _options);
        }

        public static void RegisterType<T>()
        {
            var type = typeof(T);

            // JsonTypeInfo is built once per type and kept; the serializer calls use the options
            // directly, not this cache.
            _typeInfoCache.GetOrAdd(type, t => JsonTypeInfo.CreateJsonTypeInfo(t, _options));
        }

        public static void RegisterGenericType<T>()
            where T : class
        {
            RegisterGenericTypeRecursively(typeof(T));
        }

        /// <summary>
        /// Caches the type and then each generic argument, e.g. Dictionary&lt;string,
        /// List&lt;int&gt;&gt; also caches string, List&lt;int&gt; and int.
        /// </summary>
        private static void RegisterGenericTypeRecursively(Type type)
        {
            // Use GetOrAdd to add a new JsonTypeInfo unless one is already cached
            _ = _typeInfoCache.GetOrAdd(type, t => JsonTypeInfo.CreateJsonTypeInfo(t, _options));

            // If the type is generic, recursively register its generic arguments
            if (type.IsGenericType)
            {
                foreach (var arg in type.GetGenericArguments())
                {
                    RegisterGenericTypeRecursively(arg);
                }
            }
        }

        /// <summary>
        /// Runs from the static constructor, after the options exist, because each cached entry is
        /// built from them.
        /// </summary>
        private static void RegisterCommonTypes()
        {
            // Register primitive types
            RegisterType<string>();
            RegisterType<int>();
            RegisterType<long>();
            RegisterType<bool>();
            RegisterType<DateTime>();

            // Register common types as needed
            RegisterType<List<string>>();
            RegisterType<Dictionary<string, string>>();
        }
    }
}
