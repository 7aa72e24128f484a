using System;

namespace RenveDex.Models.Attributes
{
    /// <summary>
    /// Applied once per model class, and the class is not inherited by derived models through this
    /// usage.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ResourceInfoAttribute : Attribute
    {
        public ResourceInfoAttribute(string resourceUrl)
        {
            this.ResourceUrl = resourceUrl;
        }

        public string ResourceUrl { get; private set; }

        /// <summary>
        /// Flat pairs of URL placeholder then model property path, e.g. { "id", "EmailId" } fills
        /// {id} from EmailId.
        /// </summary>
        public string[] URLParameterBindings { get; set; }

        //endpoint is the key in the settings.conf for a specific service URL (eg. API, CONTACT)
        public string ServiceEndpoint { get; set; }

        public string BaseURL { get; set; } //can be used to specifiy the base URL pattern if a default is not good enough (eg. /api/v3)

        /// <summary>
        /// Placeholders written as {name} in ResourceUrl are filled in through
        /// URLParameterBindings.
        /// </summary>
        public string RemoteType { get; set; } //name of the element in a returned JSON
    }
}
