using LitJson;

namespace RenveDex.Models.Serialization
{
    /// <summary>
    /// Writes one property of a referenced model in its place, e.g. a profile as its Id.
    /// </summary>
    public class EvmevoModelReferencePropertyValueSerializationAdapter : IEvmevoJsonSerializationAdapter
    {
        private readonly string _propertyName;

        public EvmevoModelReferencePropertyValueSerializationAdapter(string propertyName)
        {
            _propertyName = propertyName;
        }

        public void Write(EvmevoModel m, JsonWriter writer)
        {
            var property = m == null ? null : m.GetType().GetProperty(_propertyName);
            EvmevoJsonSerializer.WriteValue(property == null ? null : property.GetValue(m, null), writer);
        }
    }
}
