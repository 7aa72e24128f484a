/*
 * Models the user's identity session at the ID endpoint. The token is placed in the query string,
 * and the response's Session object fills the device, profile, service config, id and session
 * token. The object can also be turned into JSON through SessionJson and rebuilt from it by
 * GetSession.
 */
using System.Security.Authentication;

using Newtonsoft.Json;

using RenveDex.Models;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;
using RenveDex.Managers;

namespace RenveDex.Models
{
    /// <summary>
    /// Handles specifically the users's identity session
    /// </summary>
    [ResourceInfo("/sessions?Token={token}", URLParameterBindings = new string[] { "token", "Token" }, ServiceEndpoint = Endpoint.ID)]
    public class IdentitySession : EvmevoModel
    {
        // Kept out of SessionJson. Its only use here is to fill {token} in the URL.
        [JsonIgnore]
        public string Token { get; set; }

        // Written under a top-level Device key, but read from the nested Session object.
        [SerializeTo("Device")]
        [DeserializeFrom("/Session/Device")]
        public WindowsDevice Device { get; set; }

        [DeserializeFrom("/Session/Profile")]
        public Profile Profile { get; set; }

        [DeserializeFrom("/Session/ServiceConfig")]
        public ServiceConfig ServiceConfig { get; set; }

        // This is an alias over the base Id, so reading /Session/SessionId also sets Id.
        [DeserializeFrom("/Session/SessionId")]
        public string SessionId 
        { 
            get { return Id; } 
            set { Id = value; }
        }

        // Because of JsonIgnore, SessionJson omits this value, so a session rebuilt by GetSession
        // has SessionToken null.
        [JsonIgnore]
        [DeserializeFrom("/Session/SessionToken")]
        public string SessionToken { get; set; }

        [JsonIgnore]
        public string ServiceConfigJson
        {
            get
            {
                // Wraps the config in an anonymous object so the JSON gets a top-level key, for
                // example {"ServiceConfig":{...}}.
                dynamic serviceConfig = new { ServiceConfig = ServiceConfig };
                return JsonConvert.SerializeObject(serviceConfig);
            }
        }

        [JsonIgnore]
        public string SessionJson 
        {
            get 
            { 
                // Serializes every property not marked JsonIgnore, so Token, SessionToken and the
                // two JSON helper properties are left out.
                return JsonConvert.SerializeObject(this);
            }
        }

        public static IdentitySession GetSession(string sessionJson)
        {
            return JsonConvert.DeserializeObject<IdentitySession>(sessionJson);
        }
    }

    /// <summary>
    /// Logout request. The {all} query value is copied from the string IsLogoutAllDevices.
    /// </summary>
    [ResourceInfo("/sessions?all={all}", URLParameterBindings = new string[] { "all", "IsLogoutAllDevices" }, ServiceEndpoint = Endpoint.ID)]
    public class DeleteIdentitySession : EvmevoModel 
    {
        public string IsLogoutAllDevices { get; set; }
    }
}
