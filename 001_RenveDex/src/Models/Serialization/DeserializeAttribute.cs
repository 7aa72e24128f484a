/*
 * Attributes that mark properties for JSON deserialization: each names a slash-separated key path
 * and can rewrite the LitJson value through its virtual Convert before the value is assigned. The
 * subclasses coerce values to strings, and RawResponse is a marker attribute with no data.
 */
using System;

using LitJson;

namespace RenveDex.Models.Serialization
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class DeserializeFrom : Attribute
    {
        public string From { get; set; }

        public bool Required { get; set; }

        /// <summary>
        /// Required defaults to true, so a property is required unless the attribute usage sets
        /// Required = false.
        /// </summary>
        public DeserializeFrom(string from)
        {
            this.From = from;
            this.Required = true;
        }

        /// <summary>
        /// Splitting keeps empty entries, so "a/b" gives ["a", "b"] and "/" gives ["", ""].
        /// </summary>
        public string[] KeyPathComponents {
            get {
                return this.From.Split (new string[] {"/"}, StringSplitOptions.None);
            }
        }

        /// <summary>
        /// The base conversion returns the value unchanged; subclasses override it to coerce types.
        /// </summary>
        virtual public JsonData Convert(JsonData data){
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
        /// A non-string value is replaced by a new JsonData built from its ToString() text; a
        /// string value is returned as the same instance.
        /// </summary>
        public override JsonData Convert(JsonData data){
            if (!data.IsString) {
                return data.ToString ();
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
        /// Input that is not an array is returned unchanged; an array is edited in place and the
        /// same instance is returned.
        /// </summary>
        public override JsonData Convert(JsonData data){
            if (data.IsArray) {
                for (var i = 0; i < data.Count; i++) {
                    var d = data [i];
                    if(!data.IsString) {
                        data [i] = d.ToString ();
                    }
                } 
            }
            return data;
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class RawResponse : Attribute
    {
        public RawResponse(){
        }
    }
}
