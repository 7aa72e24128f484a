/*
 * Property attributes that name the JSON key a value is written to, with an optional adapter that
 * converts the value. SerializeRefPropertyTo always supplies an adapter that works on a named
 * property of a referenced model.
 */
using System;

namespace RenveDex.Models.Serialization
{
    public class SerializeRefPropertyTo : SerializeTo
    {
        /// <summary>
        /// Built once in the constructor, so every GetAdapter call returns this same instance.
        /// </summary>
        private IEvmevoJsonSerializationAdapter _adapter;

        public SerializeRefPropertyTo(string propName, string to) : base(to)
        {
            _adapter = new EvmevoModelReferencePropertyValueSerializationAdapter(propName);
        }

        public override IEvmevoJsonSerializationAdapter GetAdapter()
        {
            return this._adapter;
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class SerializeTo : Attribute
    {
        public string To { get; set; }

        public bool Required { get; set; }

        public Type Adapter { get; set; }
        
        public object[] AdapterArgs { get; set; }

        public SerializeTo(string to)
        {
            this.To = to;
            this.Required = true;
        }

        /// <summary>
        /// Without an Adapter type this returns null. Otherwise it creates a new adapter on each
        /// call, passing AdapterArgs to the matching constructor, and the cast fails if the type
        /// does not implement the adapter interface.
        /// </summary>
        public virtual IEvmevoJsonSerializationAdapter GetAdapter()
        {
            if (this.Adapter == null)
            {
                return null;
            }

            return (IEvmevoJsonSerializationAdapter)Activator.CreateInstance(this.Adapter, this.AdapterArgs);
        }
    }
}
