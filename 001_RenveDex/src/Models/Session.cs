/*
 * Holds the signed-in profile and sorts a failed sign-in by the IEvmevoRepositoryError it
 * produced. The deactivated, not-registered and suspended checks each need two things at once: an
 * unprocessable-entity error, and their own code filed under the base key. A matching code under
 * any other key, or on another kind of error, does not count. The email-verification, email-lookup
 * and limited-device checks leave the decision to the error object itself.
 */
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// The signed-in session and its profile; the static checks classify a failed sign-in by the
    /// code the server put under errors.base.
    /// </summary>
    [ResourceInfo("/sessions", ServiceEndpoint = Endpoint.ID, RemoteType = "session")]
    public class Session : EvmevoModel
    {
        /// <summary>
        /// The three account codes below are matched only under this key.
        /// </summary>
        private const string BaseKey = "base";
        private const int AccountDeactivatedCode = 3002;
        private const int AccountNotRegisteredCode = 3003;
        private const int AccountSuspendedCode = 3004;

        [DeserializeFrom("profile")]
        public Profile Profile { get; set; }

        public static bool IsEmailNeedsVerificationError(IEvmevoRepositoryError error)
        {
            return error.IsEmailNeedsVerificationError();
        }

        public static string EmailIdToVerify(IEvmevoRepositoryError error)
        {
            return error.EmailIdToVerify();
        }

        /// <summary>
        /// Example: an unprocessable-entity error carrying AccountDeactivatedCode under a field key
        /// other than base returns false here.
        /// </summary>
        public static bool IsAccountDeactiviatedError(IEvmevoRepositoryError error)
        {
            return error.IsUnprocessableEntityError() && error.HasErrorCodeForKey(AccountDeactivatedCode, BaseKey);
        }

        public static bool IsAccountNotRegisteredError(IEvmevoRepositoryError error)
        {
            return error.IsUnprocessableEntityError() && error.HasErrorCodeForKey(AccountNotRegisteredCode, BaseKey);
        }

        public static bool IsAccountSuspendedError(IEvmevoRepositoryError error)
        {
            return error.IsUnprocessableEntityError() && error.HasErrorCodeForKey(AccountSuspendedCode, BaseKey);
        }

        public static bool IsLimitedLoginDevices(IEvmevoRepositoryError error)
        {
            return error.IsLimitedLoginDevices();
        }
    }
}
