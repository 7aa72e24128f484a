using System;
using System.Collections;
using System.Reflection;
using LitJson;
using RenveDex.Helpers;

namespace RenveDex.Models.Serialization
{
    /// <summary>
    /// Writes a model as the JSON the server takes: only properties marked with SerializeTo, under
    /// their wire names, through the attribute's adapter when it has one.
    /// </summary>
    public class EvmevoJsonSerializer
    {
        public static string Serialize(EvmevoModel model)
        {
            var writer = new JsonWriter();
            WriteModel(model, writer);
            return writer.ToString();
        }

        public static void WriteModel(EvmevoModel model, JsonWriter writer)
        {
            if (model == null)
            {
                writer.Write((string)null);
                return;
            }
            writer.WriteObjectStart();
            var properties = model.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            foreach (var property in properties)
            {
                var attributes = property.GetCustomAttributes(typeof(SerializeTo), true);
                if (attributes.Length == 0)
                {
                    continue;
                }
                var attrib = (SerializeTo)attributes[0];
                var value = property.GetValue(model, null);
                // An optional property without a value is left out; a required one is sent as null.
                if (value == null && !attrib.Required)
                {
                    continue;
                }
                writer.WritePropertyName(attrib.To);
                var adapter = attrib.GetAdapter();
                if (adapter == null)
                {
                    WriteValue(value, writer);
                }
                else if (value is IEnumerable && !(value is string))
                {
                    // A list of models goes out as the list of what the adapter writes for each.
                    writer.WriteArrayStart();
                    foreach (var item in (IEnumerable)value)
                    {
                        adapter.Write(item as EvmevoModel, writer);
                    }
                    writer.WriteArrayEnd();
                }
                else
                {
                    adapter.Write(value as EvmevoModel, writer);
                }
            }
            writer.WriteObjectEnd();
        }

        /// <summary>
        /// Writes a value in the form EvmevoJsonDeserializer reads back: enums by name, dates as
        /// ISO 8601 text.
        /// </summary>
        public static void WriteValue(object value, JsonWriter writer)
        {
            if (value == null) writer.Write((string)null);
            else if (value is EvmevoModel) WriteModel((EvmevoModel)value, writer);
            else if (value is string) writer.Write((string)value);
            else if (value is bool) writer.Write((bool)value);
            else if (value is int || value is short || value is byte) writer.Write(Convert.ToInt32(value));
            else if (value is long) writer.Write((long)value);
            else if (value is decimal) writer.Write((decimal)value);
            else if (value is double || value is float) writer.Write(Convert.ToDouble(value));
            else if (value is DateTime) writer.Write(DateHelper.ConvertDateTimeToISO8601((DateTime)value));
            else if (value is Enum) writer.Write(value.ToString());
            else if (value is IDictionary)
            {
                writer.WriteObjectStart();
                var dictionary = (IDictionary)value;
                foreach (DictionaryEntry entry in dictionary)
                {
                    writer.WritePropertyName(entry.Key.ToString());
                    WriteValue(entry.Value, writer);
                }
                writer.WriteObjectEnd();
            }
            else if (value is IEnumerable)
            {
                writer.WriteArrayStart();
                foreach (var item in (IEnumerable)value)
                {
                    WriteValue(item, writer);
                }
                writer.WriteArrayEnd();
            }
            else writer.Write(value.ToString());
        }
    }
}
