/*
 * Declares conversion between EvmevoModel objects and wire strings, plus a LitJson JsonWriter
 * adapter. RawFromWire takes the target Type at runtime, whereas FromWire and ListFromWire need it
 * at compile time.
 */
using RenveDex.Models;
using RenveDex.Models.Attributes;
using LitJson;
using System;
using System.Collections.Generic;

namespace RenveDex.Models.Serialization
{
    public interface IEvmevoJsonSerializationAdapter
    {
        void Write(EvmevoModel m, JsonWriter writer);
    }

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
