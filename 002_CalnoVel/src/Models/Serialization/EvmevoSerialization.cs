/*
 * Routes models to and from JSON text and supplies the per-type routing data the REST repository
 * needs. It delegates the actual work to EvmevoJsonSerializer and EvmevoJsonDeserializer and adds
 * a null check on resource info.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CalnoVel.Models.Attributes;

namespace CalnoVel.Models.Serialization
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class EvmevoSerialization : IEvmevoSerialization
    {

        /// <summary>
        /// Shared instance through which the repository reaches all serialization.
        /// </summary>
        public static IEvmevoSerialization Instance = new EvmevoSerialization();

        public string ToWire(EvmevoModel model)
        {
            return EvmevoJsonSerializer.Serialize(model);
        }

        public T FromWire<T>(string json)
        {
            return (T)RawFromWire(typeof(T), json);
        }

        /// <summary>
        /// Passes the element type, not a list type, so the deserializer must return something
        /// implementing IList&lt;T&gt;; otherwise the cast throws InvalidCastException.
        /// </summary>
        public IList<T> ListFromWire<T>(string json)
        {
            // ReSharper disable SuspiciousTypeConversion.Global
            return (IList<T>)RawFromWire(typeof(T), json);
            // ReSharper restore SuspiciousTypeConversion.Global
        }

        public object RawFromWire(Type t, string json)
        {
            return EvmevoJsonDeserializer.Deserialize(t, json);
        }

        /// <summary>
        /// Uses the compile-time T, not the model's runtime type, to choose the bindings.
        /// </summary>
        public IDictionary<string, object> ExpandURLParameterBindings<T>(T model)
        {
            var resourceInfo = GetResourceInfo<T>();
            return resourceInfo.ExpandParameterBindings(model);
        }

        /// <summary>
        /// Throws ArgumentException when the type has no resource info, so any repository call on
        /// such a type fails before a request is built.
        /// </summary>
        public ResourceInfo GetResourceInfo<T>()
        {
            var resourceInfo = EvmevoJsonDeserializer.GetResourceInfoForType(typeof(T));

            if (resourceInfo == null)
            {
                throw new ArgumentException("This model is unusable by EvmevoJsonRepository. No resource info on class: " + typeof(T));
            }

            return resourceInfo;
        }
    }
}
