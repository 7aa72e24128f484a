using System;
using System.Collections.Generic;
using CalnoVel.Models.Attributes;
using LitJson;

namespace CalnoVel.Models.Serialization
{
    public interface IEvmevoJsonSerializationAdapter
    {
        void Write(EvmevoModel m, JsonWriter writer);
    }

    /// <summary>
    /// Converts the add-in's models to and from their wire JSON text.
    /// </summary>
    public interface IEvmevoSerialization
    {
        string ToWire(EvmevoModel model);

        T FromWire<T>(string blob);

        IList<T> ListFromWire<T>(string blob);

        object RawFromWire(Type t, string blob);

        IDictionary<string, object> ExpandURLParameterBindings<T>(T model);

        ResourceInfo GetResourceInfo<T>();
    }
}
