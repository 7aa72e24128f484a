/*
 * Attributes that mark model properties with the JSON key they are read from or written to.
 * Deserialize attributes give a slash-separated key path and can convert the raw JsonData first.
 * Serialize attributes can name an adapter type that is created on demand, or hold one fixed
 * adapter.
 */
using System;
using CalnoVel.Models.Attributes;

namespace CalnoVel.Models.Serialization
{
    /// <summary>
    /// This attribute will effect the deserializer, telling it where in 
    /// the json data to place the data. 
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class DeserializeFrom : Attribute
    {
        /// <summary>
        /// Required defaults to true; it can be turned off with a named argument on the attribute.
        /// </summary>
        public DeserializeFrom(string from)
        {
            From = from;
            Required = true;
        }

        public string From { get; set; }

        public bool Required { get; set; }

        /// <summary>
        /// Splits on "/" into nested keys, so "profile/name" gives ["profile", "name"]; empty
        /// segments are kept.
        /// </summary>
        public string[] KeyPathComponents => From.Split(new[] { "/" }, StringSplitOptions.None);

        /// <summary>
        /// The base class passes data through unchanged; subclasses override this to reshape the
        /// value before it is assigned.
        /// </summary>
        public virtual LitJson.JsonData Convert(LitJson.JsonData data)
        {
            return data;
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class StringDeserializeFrom : DeserializeFrom
    {
        public StringDeserializeFrom(string from) : base(from)
        {
        }

        /// <summary>
        /// Non-string values are turned into their text form, so the number 42 becomes the string
        /// "42"; strings are returned unchanged.
        /// </summary>
        public override LitJson.JsonData Convert(LitJson.JsonData data)
        {
            if (!data.IsString)
            {
                return data.ToString();
            }
            return data;
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class StringListDeserializeFrom : DeserializeFrom
    {
        public StringListDeserializeFrom(string from) : base(from)
        {
        }
        /// <summary>
        /// Non-array input is returned unchanged; for an array, elements are rewritten in place, so
        /// the passed JsonData itself is modified.
        /// </summary>
        public override LitJson.JsonData Convert(LitJson.JsonData data)
        {
            if (data.IsArray)
            {
                for (var i = 0; i < data.Count; i++)
                {
                    var sub = data[i];
                    if (!data.IsString)
                    {
                        data[i] = sub.ToString();
                    }
                }
            }
            return data;
        }
    }

    /// <summary>
    /// Describes where to serialize a property from, as well as the serializer to use. 
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class SerializeTo : Attribute
    {
        public SerializeTo(string to)
        {
            To = to;
            Required = true;
        }

        public string To { get; set; }

        public bool Required { get; set; }

        public Type Adapter { get; set; }

        public object[] AdapterArgs { get; set; }

        /// <summary>
        /// Creates a new adapter on every call using AdapterArgs as constructor arguments, and
        /// returns null when no Adapter type is set.
        /// </summary>
        public virtual IEvmevoJsonSerializationAdapter GetAdapter()
        {
            if (Adapter == null)
            {
                return null;
            }
            var a = (IEvmevoJsonSerializationAdapter)Activator.CreateInstance(Adapter, AdapterArgs);
            return a;
        }
    }

    public class SerializeRefPropertyTo : SerializeTo
    {
        private IEvmevoJsonSerializationAdapter _adapter;
        /// <summary>
        /// Builds one adapter for the given property name here and returns that same instance on
        /// every GetAdapter call.
        /// </summary>
        public SerializeRefPropertyTo(string propName, string to) : base(to)
        {
            _adapter = new EvmevoModelReferencePropertyValueSerializationAdapter(propName);
        }
   
        public override IEvmevoJsonSerializationAdapter GetAdapter()
        {
            return _adapter;
        }
    }
}
