/*
 * Turns JSON text into model objects by reflection. Deserialize parses the text with LitJson and
 * sends an array to ReadArray and anything else to ReadEvmevoModel. ReadEvmevoModel creates the
 * instance, resolving a dynamic subtype through the ResourceInfo attribute. It then fills each
 * public property that carries DeserializeFrom by walking that attribute's key path, running its
 * Convert and dispatching on the property type to a nested model, a List<>, a Dictionary<,> or a
 * primitive read. These readers call one another, so nesting in the JSON follows the property
 * types all the way down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CalnoVel.Models.Attributes;
using LitJson;

namespace CalnoVel.Models.Serialization
{
    /// <summary>
    /// Reads server JSON into the add-in's models, following each property's DeserializeFrom path.
    /// </summary>
    public class EvmevoJsonDeserializer
    {
        public static Object Deserialize(Type type, String blob)
        {
            var data = JsonMapper.ToObject(blob);
            // For an array, type is the element type rather than the list type; the result is a
            // List of that element type.
            return data.IsArray ? ReadArray(type, data) : ReadEvmevoModel(type, data);
        }

        public static ResourceInfo GetResourceInfoForType(Type t)
        {
            // Only an attribute declared on t itself counts, because inherit is false; the result
            // is null when t has none.
            return t.GetCustomAttributes(typeof(ResourceInfo), false).FirstOrDefault() as ResourceInfo;
        }

        /// <summary>
        /// A dynamic resource names its concrete class, in the base type's namespace, under DynamicKey.
        /// </summary>
        private static EvmevoModel CreateInstance(Type type, JsonData data)
        {
            var info = GetResourceInfoForType(type);
            // Only a dynamic resource needs the JSON before the object exists, since the concrete
            // class is named inside it.
            if (info != null && info.IsDynamic)
            {
                if (!data.Keys.Contains(info.DynamicKey))
                {
                    throw new ArgumentException("Unable to find type in dynamic model via dynamicKey: " + info.DynamicKey + " baseType is " + type);
                }
                // E.g. a base type in namespace A.B with the DynamicKey value "Foo" gives
                // "A.B.Foo"; the value under DynamicKey must be a JSON string for this cast.
                var typename = type.Namespace + "." + (string)data[info.DynamicKey];
                if (info.DynamicAssembly != null)
                {
                    // Appending the assembly name lets Type.GetType find a class outside the
                    // calling assembly and the core library.
                    typename = typename + "," + info.DynamicAssembly;
                }
                type = Type.GetType(typename);
                if (type == null)
                {
                    throw new SystemException("Could not find class for " + typename);
                }
            }
            // The resolved type needs a public parameterless constructor and must derive from
            // EvmevoModel, or this throws.
            return (EvmevoModel)Activator.CreateInstance(type);
        }

        public static object ReadArray(Type listType, JsonData array)
        {
            // dynamic lets Add accept each element at its runtime type, so a boxed primitive or a
            // model goes into the typed list without a typed cast.
            dynamic list = Activator.CreateInstance(typeof(List<>).MakeGenericType(listType));
            // The element kind is decided once for the whole array, not per element.
            bool isModel = typeof(EvmevoModel).IsAssignableFrom(listType);
            foreach (JsonData element in array)
            {
                list.Add((dynamic)(isModel ? ReadEvmevoModel(listType, element) : ReadPrimitiveValue(listType, element)));
            }
            return list;
        }

        public static object ReadDictionary(Type dictType, JsonData data)
        {
            dynamic dictionary = Activator.CreateInstance(dictType);
            // The key type is not checked, but the keys written below are the JSON member names as
            // strings; index 1 is the value type.
            Type objType = dictType.GetGenericArguments()[1];
            bool isModel = typeof(EvmevoModel).IsAssignableFrom(objType);
            foreach (string key in data.Keys)
            {
                dictionary[key] = (dynamic)(isModel ? ReadEvmevoModel(objType, data[key]) : ReadPrimitiveValue(objType, data[key]));
            }
            return dictionary;
        }

        public static EvmevoModel ReadEvmevoModel(Type t, JsonData obj)
        {
            // Null input gives null instead of an empty model, so a null array element becomes a
            // null entry.
            if (obj == null)
            {
                return null;
            }
            var instance = CreateInstance(t, obj);
            // Properties come from the created instance's own type, so a dynamic subtype's extra
            // properties are filled as well.
            foreach (var property in instance.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy))
            {
                var attrib = property.GetCustomAttributes(typeof(DeserializeFrom), true).FirstOrDefault() as DeserializeFrom;
                if (attrib == null)
                {
                    continue;
                }
                // A missing key anywhere on the path leaves the property untouched.
                JsonData value = obj;
                // Empty components are skipped; if none remain, value stays the whole object and
                // the property is read from obj itself.
                foreach (var key in attrib.KeyPathComponents.Where(k => !string.IsNullOrEmpty(k)))
                {
                    // E.g. the path user, id on {"user":{"id":5}} ends at 5; on {"user":3} the
                    // second step finds no object and gives null.
                    value = value != null && value.IsObject && value.Keys.Contains(key) ? value[key] : null;
                }
                if (value == null)
                {
                    continue;
                }
                // Convert sees only a value that was found on the path, and the type dispatch
                // below reads whatever it returns.
                value = attrib.Convert(value);
                var ptype = property.PropertyType;
                object result;
                // Checked in this order: a model, List<>, Dictionary<,>, then a primitive; any
                // other collection type, such as an array or IList<T>, reaches ReadPrimitiveValue
                // and throws ArgumentException.
                if (typeof(EvmevoModel).IsAssignableFrom(ptype))
                {
                    result = ReadEvmevoModel(ptype, value);
                }
                else if (ptype.IsGenericType && ptype.GetGenericTypeDefinition() == typeof(List<>))
                {
                    result = ReadArray(ptype.GetGenericArguments()[0], value);
                }
                else if (ptype.IsGenericType && ptype.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    result = ReadDictionary(ptype, value);
                }
                else
                {
                    result = ReadPrimitiveValue(ptype, value);
                }
                property.SetValue(instance, result, null);
            }
            return instance;
        }

        public static Object ReadPrimitiveValue(Type type, JsonData value)
        {
            // A Nullable property such as int? is read as its underlying type.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(DateTime)) return DateTime.Parse((string)value);
            if (type == typeof(string)) return (string)value;
            // The explicit JsonData casts expect the matching JSON kind, so e.g. a JSON string
            // read into an int property throws InvalidCastException.
            if (type == typeof(int)) return (int)value;
            // Small numbers arrive as Int32 and large ones as Int64.
            if (type == typeof(long)) return value.IsInt ? (long)(int)value : (long)value;
            if (type == typeof(bool)) return (bool)value;
            // Fractional JSON numbers go through double, so a decimal gets no more precision than
            // a double holds.
            if (type == typeof(decimal)) return value.IsDouble ? (decimal)(double)value : (decimal)(long)value;
            // A double property takes JSON ints and longs as well as doubles, e.g. 3 becomes 3.0.
            if (type == typeof(double)) return value.IsInt ? (double)(int)value : value.IsLong ? (double)(long)value : (double)value;
            // Enum names match without regard to case, e.g. "active" for Active; a number maps by
            // underlying value through ToObject, even one that no member defines.
            if (type.IsEnum && value.IsString) return Enum.Parse(type, (string)value, true);
            if (type.IsEnum && value.IsInt) return Enum.ToObject(type, (int)value);
            // Other types end here, as do enums given anything but a string or an int.
            throw new ArgumentException("Unsupported Primitive Type in Json decoder: " + type);
        }
    }
}
