/*
 * Attribute placed at most once on a model class to say where its remote resource lives and how to
 * fill in the resource URL. ResourceHost resolves ServiceEndpoint through EndpointManager on every
 * read, and ExpandParameterBindings walks property paths on a model instance to produce URL
 * segment values.
 */
using System;

namespace CalnoVel.Models.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ResourceInfo : Attribute
    {
        public ResourceInfo(String resourceUrl)
        {
            this.ResourceURL = resourceUrl;
            this.DynamicKey = "klass";
        }

        public Uri ResourceHost
        {
            get
            {
                return Managers.EndpointManager.Instance.GetUri(ServiceEndpoint);
            }
        }
        public RenveDex.Managers.Endpoint ServiceEndpoint { get; set;}
        public string RemoteType { get; set; }
        public string ResourceURL { get; set; }

        public string[] URLParameterBindings { get; set; }

        public bool IsDynamic { get; set; }

        //"klass" is a key for User Profile remote type.
        public string DynamicKey { get; set; }

        //"EvmevoModel" is an assembly name for User Profile remote type.
        public string DynamicAssembly { get; set; }

        public System.Collections.Generic.IDictionary<String, Object> ExpandParameterBindings(
            Object instance)
        {
            var ret = new System.Collections.Generic.Dictionary<String, Object>();

            if (URLParameterBindings == null)
                return ret;

            // URLParameterBindings is a flat array of name and path pairs and must have an even
            // length: {"id", "Profile.Id"} yields ret["id"] = instance.Profile.Id. A repeated name
            // keeps the later value.
            for (int i = 0; i < URLParameterBindings.Length; i += 2)
            {
                ret[URLParameterBindings[i]] =
                    ReflectOnPath(instance, URLParameterBindings[i + 1]);
            }

            return ret;
        }

        /// <summary>
        /// Follows each dot-separated public property in turn; a missing property or a null value
        /// at any step throws ArgumentException naming the component and the whole path, so a
        /// binding never yields null.
        /// </summary>
        private static Object ReflectOnPath(Object o, String path)
        {
            Object currentObject = o;

            String[] components = path.Split('.');
            foreach (var component in components)
            {
                var prop = currentObject.GetType().GetProperty(component);
                if (prop == null)
                {
                    throw new ArgumentException("Bad url parameter binding. No such property: " + component + " in path: " + path);
                }

                currentObject = currentObject.GetType().GetProperty(component).GetValue(currentObject, null);

                if (currentObject == null)
                {
                    throw new ArgumentException("Bad url parameter binding. Null valued component: " + component + " in path: " + path);
                }
            }

            return currentObject;
        }
    }
}
