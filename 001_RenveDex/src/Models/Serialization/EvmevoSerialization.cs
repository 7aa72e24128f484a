/*
 * Implements the serialization interface by forwarding to the shared Evmevo JSON serializer and
 * deserializer. It also reads the ResourceInfo attached to a model type, which is used to fill URL
 * placeholders from model properties.
 */
using System;
using System.Collections.Generic;

using LitJson;



using System.Linq.Expressions;
using RenveDex.Models.Attributes;

namespace RenveDex.Models.Serialization {
    internal class EvmevoSerialization : IEvmevoSerialization
    {
        /// <summary>
        /// Shared instance held in a public, writable static field.
        /// </summary>
        public static IEvmevoSerialization Instance = new EvmevoSerialization();

        public EvmevoSerialization () {

        }

        public string ToWire(EvmevoModel model) {
            return EvmevoJsonSerializer.Serialize(model);
        }

        public T FromWire<T>(string json) {
            return (T)this.RawFromWire(typeof(T), json);
        }

        public IList<T> ListFromWire<T>(string json) {
            return (IList<T>)this.RawFromWire(typeof(T), json);
        }

        public object RawFromWire(Type t, string json) {
            return EvmevoJsonDeserializer.Deserialize(t, json);
        }

        /// <summary>
        /// Reads the ResourceInfo for T, so it throws ArgumentException for any model type that has
        /// none.
        /// </summary>
        public IDictionary<string, object> ExpandURLParameterBindings<T>(T model) {
            var info = this.GetResourceInfo<T>();
            return info.ExpandParameterBindings(model);
        }

        /// <summary>
        /// A type with no resource info makes the lookup return null, and this turns that into an
        /// ArgumentException naming the type.
        /// </summary>
        public ResourceInfo GetResourceInfo<T>(){

            var info = EvmevoJsonDeserializer.GetResourceInfoForType(typeof(T));

            if (info == null) {
                throw new ArgumentException("This model is unusable by EvmevoJsonRepository. No resource info on class: " + typeof(T));
            }

            return info;
        }

    }
}
