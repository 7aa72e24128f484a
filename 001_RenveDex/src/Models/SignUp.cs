/*
 * Sign-up form sent to /signups: every property is serialize-only, so none of these fields is read
 * back from a response. PhoneNumber is sent under the key work_phone.
 */
namespace RenveDex.Models
{
    using System;
    using Attributes;
    using Serialization;

    [ResourceInfo("/signups", RemoteType="signup")]
    public class SignUp: EvmevoModel
    {
        [SerializeTo("email")]
        public String Email { get; set; }

        [SerializeTo("first_name")]
        public String FirstName { get; set; }

        [SerializeTo("last_name")]
        public String LastName { get; set; }

        [SerializeTo("company_name")]
        public String CompanyName { get; set; }

        [SerializeTo("work_phone")]
        public String PhoneNumber { get; set; }

        [SerializeTo("terms")]
        public String Terms { get; set; }

        [SerializeTo("password")]
        public String Password { get; set; }
    }
}
