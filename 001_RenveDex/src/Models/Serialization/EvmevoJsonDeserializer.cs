/*
 * Builds EvmevoModel objects, lists and dictionaries from JSON text by reflection over LitJson's
 * JsonData tree. Deserialize parses the text and sends a top-level array to ReadArray and an
 * object to ReadEvmevoModel. ReadEvmevoModel creates an instance, picking a subclass from a
 * discriminator field when the type's ResourceInfo marks it dynamic, and UpdateEvmevoModel then
 * fills each public property tagged DeserializeFrom by walking that attribute's key path. Property
 * values recurse into models, List<> or Dictionary<,>, or fall through to ReadPrimitiveValue,
 * which handles a fixed set of scalar types and throws for anything else. The raw text reaches
 * only the root object, so only its RawResponse properties are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using RenveDex.Models;
using RenveDex.Models.Attributes;
using LitJson;

namespace RenveDex.Models.Serialization
{
    public class EvmevoJsonDeserializer
    {   
        /// <summary>
        /// type is the element type in the array case, so Deserialize(typeof(Foo), "[{..},{..}]")
        /// returns a List&lt;Foo&gt; of two items, and no RawResponse property is set on them.
        /// </summary>
        public static Object Deserialize(Type type, String blob)
        {        
            var data = JsonMapper.ToObject(blob);            
            if(data.IsArray)
            {                
                return ReadArray(type, data);
            }            
            else
            {
                return ReadEvmevoModel(type, data, blob);
            }
        }

        private static EvmevoModel CreateInstance(Type type, JsonData data)
        {  
            var info = GetResourceInfoForType (type);
            // For a dynamic type, the discriminator string is prefixed with the base type's
            // namespace: base type N.Models.Animal with DynamicKey "kind" and data {"kind":"Dog"}
            // resolves N.Models.Dog. Without DynamicAssembly, Type.GetType searches only the
            // calling assembly and the core library.
            if(info != null && info.IsDynamic)
            {
                string typename;
                try{
                    typename = (String)data [info.DynamicKey];
                }catch(KeyNotFoundException){
                    throw new ArgumentException ("Unable to find type in dynamic model via dynamicKey: " + info.DynamicKey + " baseType is " + type);
                }                
                typename = type.Namespace +"."+ typename;
                if(info.DynamicAssembly != null)
                {
                    typename = typename +","+info.DynamicAssembly;
                }
                Type dynamicType = Type.GetType(typename);
                if(dynamicType == null)
                {
                    throw new SystemException("Could not find class for "+typename+". Could server not be sending right classname in "+info.DynamicKey+" or is the model located in a different assembly? Use DynamicAssembly attribute of ResourceInfo to specify where the dynamic model is defined.");
                }else{ 
                    type = dynamicType;
                }
            }
            // The resolved type needs a public parameterless constructor, and the cast fails if it
            // is not a EvmevoModel.
            return (EvmevoModel)Activator.CreateInstance(type); 
        }

        /// <summary>
        /// inherit is false, so a subclass does not pick up its base's ResourceInfo; when present,
        /// the first attribute is used.
        /// </summary>
        public static ResourceInfo GetResourceInfoForType(Type t)
        {
            object[] attributes = t.GetCustomAttributes (typeof(ResourceInfo), false);
            if (attributes.Count () == 0)
                return null;
            return attributes[0] as ResourceInfo;
        }

        /// <summary>
        /// listType is the element type. Elements that are not models go through
        /// ReadPrimitiveValue, so a list of lists or of dictionaries throws there.
        /// </summary>
        public static object ReadArray(Type listType, JsonData array)
        {
            dynamic list = Activator.CreateInstance(typeof(List<>).MakeGenericType (listType));
            if( typeof(EvmevoModel).IsAssignableFrom(listType) )
            {
                foreach(JsonData o in array)
                {
                    dynamic model = ReadEvmevoModel(listType, o);	
                    list.Add(model);
                }
            }
            else
            {				
                foreach(JsonData el in array)
                {
                    dynamic values = ReadPrimitiveValue(listType, el);
                    list.Add(values);
                }
            }
            return list;
        }

        /// <summary>
        /// dictType is the full closed dictionary type and the value type is its second argument.
        /// Keys are the JSON member names, assigned as strings, so the dictionary's key type must
        /// accept a string.
        /// </summary>
        public static object ReadDictionary(Type dictType, JsonData data)
        {
            dynamic val = Activator.CreateInstance(dictType);
            Type objType = dictType.GetGenericArguments () [1];
            if( typeof(EvmevoModel).IsAssignableFrom(objType) )
            {
                foreach(var key in data.Keys)
                {
                    dynamic model = ReadEvmevoModel(objType, data[key]);	
                    val[key] = model;
                }
            }
            else
            {				
                foreach(string key in data.Keys)
                {
                    dynamic values = ReadPrimitiveValue(objType, data[key]);
                    val [key] = values;
                }
            }
            return val;
        }

        /// <summary>
        /// A null obj returns null rather than the instance. Properties without DeserializeFrom, or
        /// whose path is missing in obj, keep their current values, which lets this update an
        /// existing model in place.
        /// </summary>
        public static EvmevoModel UpdateEvmevoModel(EvmevoModel instance, JsonData obj, string blob = null)
        {
            if (obj == null)
            {
                return null;
            }
            var properties  =  instance.GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            foreach (var property in properties)
            {
                // case where raw response json should be set on instance
                if (!String.IsNullOrWhiteSpace(blob) && property.GetCustomAttributes(typeof(RawResponse), true).Length > 0)
                {
                    property.SetValue(instance, blob, null);
                    continue;
                }
                
                var deserialize = property.GetCustomAttributes(typeof(DeserializeFrom), true);
                if(deserialize.Length == 0)
                {
                    continue;
                }
                var attrib = deserialize[0] as DeserializeFrom;                
                JsonData value = obj;
                // Empty path components are skipped and keep the current node. For the path a, b
                // over {"a":{"b":5}}, value ends as 5; over {"a":{}} the property is skipped.
                foreach (var key in attrib.KeyPathComponents)
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        if (value == null || !value.Keys.Contains(key))
                        {
                            value = null;
                            break;
                        }

                        value = value[key];
                    }
                }

                if (value == null)
                {
                    continue;
                }

                // The attribute's Convert hook runs before the property type is examined, so it
                // can reshape the node that the branches below receive.
                value = attrib.Convert(value);

                var ptype = property.PropertyType;
                // Properties typed as interfaces such as IList<> or IDictionary<,> match none of
                // the collection branches and reach ReadPrimitiveValue, which throws.
                if( typeof(EvmevoModel).IsAssignableFrom(ptype) )
                {
                    var model = ReadEvmevoModel(ptype, value);
                    property.SetValue(instance, model, null);
                }
                else if(ptype.IsGenericType && ptype.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var valueType = ptype.GetGenericArguments()[0];                    
                    property.SetValue(instance, ReadArray(valueType, value), null);
                }
                else if(ptype.IsGenericType && typeof(Dictionary<,>).IsAssignableFrom(ptype.GetGenericTypeDefinition())) 
                {					
                    property.SetValue(instance, ReadDictionary(ptype, value), null);
                }
                else
                {
                    property.SetValue(instance, ReadPrimitiveValue(ptype, value), null);
                }
            }
            return instance;
        }

        /// <summary>
        /// blob is used only to fill RawResponse properties on this one instance; nested models get
        /// none.
        /// </summary>
        public static EvmevoModel ReadEvmevoModel(Type t, JsonData obj, string blob = null)
        {
            var instance = CreateInstance(t, obj);
            return UpdateEvmevoModel(instance, obj, blob);
        }

        public static Object ReadPrimitiveValue(Type type, JsonData pvalue)
        {            
            // A Nullable<T> property is read as its underlying T, so int? is handled like int.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                type = type.GetGenericArguments()[0];
            }

            if (type == typeof(DateTime))
            {
                return DateTime.Parse((String)pvalue);
            }

            if( type == typeof(String) )
            {
                return (String)pvalue;
            }

            if( type == typeof(Int32) )
            {
                return (Int32)pvalue;
            }
            if( type == typeof(Int64) )
            {
                // LitJson keeps numbers that fit in 32 bits as int and its casts do not convert
                // between kinds, so the Int32 cast is tried first and the Int64 cast is used when
                // that throws.
                try{
                    return (Int64)(Int32)pvalue;
                }catch(Exception)
                {
                    return (Int64)pvalue;
                }
            }

            if( type == typeof(Boolean) )
            {
                return (Boolean)pvalue;
            }

            if( type == typeof(decimal))
            {
                // Fractional JSON numbers arrive as doubles; integral ones go through the Int64
                // cast.
                if (pvalue.IsDouble)
                {
                    return (decimal)(double)pvalue;
                }
                return (decimal)(Int64)pvalue;
            }

            if( type == typeof(double))
            {
                // Integer-kind nodes are read through their own casts and widened, so 3 in JSON
                // becomes 3.0.
                if (pvalue.IsInt)
                {
                    return (double)(Int32)pvalue;
                }
                if (pvalue.IsLong)
                {
                    return (double)(Int64)pvalue;
                }
                return (double)pvalue;
            }

            // Enum values can arrive as a name, matched case-insensitively, or as their numeric
            // value; any other JSON kind falls through to the exception.
            if (type.IsEnum && pvalue.IsString)
            {
                return Enum.Parse(type, (string)pvalue, true);
            }

            if (type.IsEnum && pvalue.IsInt)
            {
                return Enum.ToObject(type, (int)pvalue);
            }

            throw new ArgumentException("Unsupported Primitive Type in Json decoder: "+type.ToString());
        }
    }
}
