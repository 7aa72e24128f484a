/*
 * Attribute that maps a model class to a REST resource. It holds the resource URL, the endpoint
 * whose URI becomes the host, and name/path pairs that say how to fill URL parameters from
 * properties of an instance.
 */
using System;
using System.Collections.Generic;
using RenveDex.Managers;
using RenveDex.Models.Serialization;

namespace RenveDex.Models.Attributes
{
    /// <summary>
    /// Annotate our data model with this and this teaches
    /// the rest client how to communcate with the server.
    /// </summary>
    /// 
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ResourceInfo : System.Attribute
    {
        /// <summary>
        /// DynamicKey defaults to "klass"; the other properties are set as named arguments on the
        /// attribute.
        /// </summary>
        public ResourceInfo(string resourceUrl)
        {
            ResourceURL = resourceUrl;
            DynamicKey = "klass";
        }

        /// <summary>
        /// Evaluated on every access, so it reflects whatever EndpointManager returns at that
        /// moment.
        /// </summary>
        public Uri ResourceHost => EndpointManager.Instance.GetUri(ServiceEndpoint);
        public Endpoint ServiceEndpoint { get; set; }
        public string RemoteType { get; set; }
        public string ResourceURL { get; set; }
        public string[] URLParameterBindings { get; set; }
        public bool IsDynamic { get; set; }
        public string DynamicKey { get; set; }
        public string DynamicAssembly { get; set; }

        /// <summary>
        /// URLParameterBindings is read as name, path, name, path, and each path is resolved on
        /// instance. For { "groupId", "Group.Id" } the result maps groupId to instance.Group.Id. An
        /// odd-length array throws IndexOutOfRangeException at its last name, and a repeated name
        /// keeps the later value.
        /// </summary>
        public IDictionary<string, object> ExpandParameterBindings(object instance)
        {
            var urlParamBindingPattern = new Dictionary<string, object>();
            if (URLParameterBindings == null)
            {
                return urlParamBindingPattern;
            }
            for (int i = 0; i < URLParameterBindings.Length; i += 2)
            {
                urlParamBindingPattern[URLParameterBindings[i]] =
                    ReflectOnPath(instance, URLParameterBindings[i + 1]);
            }
            return urlParamBindingPattern;
        }

        /// <summary>
        /// Walks public properties one dot-separated segment at a time. A missing property, or a
        /// null value at any step including the last, throws ArgumentException naming the segment
        /// and the path.
        /// </summary>
        private static object ReflectOnPath(object o, string path)
        {
            object val = o;
            var components = path.Split('.');

            foreach (var elem in components)
            {
                if (val.GetType().GetProperty(elem) == null)
                {
                    throw new ArgumentException(
                        "Bad url parameter binding. No such property: " + elem + " in path: " + path
                    );
                }
                val = val.GetType().GetProperty(elem).GetValue(val, null);
                if (val == null)
                {
                    throw new ArgumentException(
                        "Bad url parameter binding. Null valued component: " + elem + " in path: " + path
                    );
                }
            }
            return val;
        }
    }
}
