// Stand-in for UnityEngine.JsonUtility (Unity): Unity's serialization rules (public or [SerializeField] fields of serializable types) on Newtonsoft.Json.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializer _serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            TypeNameHandling = TypeNameHandling.None,
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            FloatParseHandling = FloatParseHandling.Double
        });

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }

            using var text = new StringWriter();
            using (var writer = new JsonTextWriter(text) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
            {
                _serializer.Serialize(writer, obj);
            }

            return text.ToString();
        }

        public static T FromJson<T>(string json)
        {
            object value = FromJson(json, typeof(T));
            return value == null ? default : (T)value;
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (type.IsAbstract || typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}.'");
            }

            try
            {
                using var reader = new JsonTextReader(new StringReader(json));
                if (!reader.Read() || reader.TokenType != JsonToken.StartObject)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }

                return _serializer.Deserialize(reader, type);
            }
            catch (JsonException exception)
            {
                throw new ArgumentException("JSON parse error: " + exception.Message, exception);
            }
        }

        /// <summary>Whether Unity's serializer writes a field of this type.</summary>
        internal static bool IsSerializableType(Type type, bool inCollection = false)
        {
            if (type.IsPrimitive && type != typeof(IntPtr) && type != typeof(UIntPtr) || type == typeof(string) || type.IsEnum)
            {
                return true;
            }

            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                return !inCollection && (!type.IsArray || type.GetArrayRank() == 1) && IsSerializableType(element, true);
            }

            if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract || type.IsPointer)
            {
                return false;
            }

            return type.IsSerializable && (type.Namespace == null || !type.Namespace.StartsWith("System"));
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            private static readonly ConcurrentDictionary<Type, bool> _recursive = new ConcurrentDictionary<Type, bool>();

            public UnityContractResolver()
            {
                IgnoreSerializableAttribute = true;
                IgnoreSerializableInterface = true;
                IgnoreIsSpecifiedMembers = true;
                IgnoreShouldSerializeMembers = true;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType) => SerializedFields(objectType).Cast<MemberInfo>().ToList();

            /// <summary>Instance fields, base class first, that are public or [SerializeField], not readonly or [NonSerialized], of a serializable type.</summary>
            private static IEnumerable<FieldInfo> SerializedFields(Type objectType)
            {
                var chain = new List<Type>();
                for (Type type = objectType; type != null && type != typeof(object) && type != typeof(ValueType); type = type.BaseType)
                {
                    if (!(type.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(type)))
                    {
                        chain.Insert(0, type);
                    }
                }

                return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType));
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.Converter = null;
                contract.OverrideCreator = null;
                contract.DefaultCreator = () => CreateInstance(objectType);
                contract.DefaultCreatorNonPublic = false;
                contract.ExtensionDataGetter = null;
                contract.ExtensionDataSetter = null;
                return contract;
            }

            /// <summary>A byte array is a list of numbers to Unity, not base64 text.</summary>
            protected override JsonContract CreateContract(Type objectType)
            {
                return objectType == typeof(byte[]) ? CreateArrayContract(objectType) : base.CreateContract(objectType);
            }

            protected override JsonArrayContract CreateArrayContract(Type objectType)
            {
                JsonArrayContract contract = base.CreateArrayContract(objectType);
                contract.Converter = null;
                return contract;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                var field = (FieldInfo)member;
                property.PropertyName = field.Name;
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                property.Converter = null;
                property.ItemConverter = null;
                property.Required = Required.Default;
                property.DefaultValueHandling = DefaultValueHandling.Include;
                property.NullValueHandling = null;
                property.TypeNameHandling = null;
                property.IsReference = false;
                property.ObjectCreationHandling = ObjectCreationHandling.Replace;
                property.ValueProvider = new FieldValueProvider(field);
                return property;
            }

            /// <summary>Unity writes no nulls: a null string is "", a null array or list is empty, a null class is an object of its defaults.</summary>
            private sealed class FieldValueProvider : IValueProvider
            {
                private readonly FieldInfo _field;

                public FieldValueProvider(FieldInfo field)
                {
                    _field = field;
                }

                public void SetValue(object target, object value) => _field.SetValue(target, value);

                public object GetValue(object target)
                {
                    object value = _field.GetValue(target);
                    Type type = _field.FieldType;
                    if (value != null || type.IsValueType)
                    {
                        return value;
                    }

                    if (type == typeof(string))
                    {
                        return "";
                    }

                    if (type.IsArray)
                    {
                        return Array.CreateInstance(type.GetElementType(), 0);
                    }

                    return IsRecursive(type) ? null : CreateInstance(type);
                }
            }

            private static object CreateInstance(Type type)
            {
                if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    return Activator.CreateInstance(type, true);
                }

                return RuntimeHelpers.GetUninitializedObject(type);
            }

            /// <summary>A class that holds itself through its fields: its null stays null, where Unity would stop at its depth limit.</summary>
            private static bool IsRecursive(Type root)
            {
                return _recursive.GetOrAdd(root, _ =>
                {
                    var seen = new HashSet<Type>();
                    var pending = new Stack<Type>(new[] { root });
                    while (pending.Count > 0)
                    {
                        foreach (FieldInfo field in SerializedFields(pending.Pop()))
                        {
                            Type type = field.FieldType.IsArray ? field.FieldType.GetElementType()
                                : field.FieldType.IsGenericType ? field.FieldType.GetGenericArguments()[0] : field.FieldType;
                            if (type == root)
                            {
                                return true;
                            }

                            if (!type.IsPrimitive && type != typeof(string) && !type.IsEnum && seen.Add(type))
                            {
                                pending.Push(type);
                            }
                        }
                    }

                    return false;
                });
            }
        }
    }
}
