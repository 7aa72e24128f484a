/*
 * A WCF service contract, so another process can call either operation over a ServiceModel
 * channel: joining a meeting by PIN or passing an argument array.
 */
using System.ServiceModel;

namespace RenveDex.Helpers
{
    [ServiceContract]
    public interface IIPCHelper
    {
        [OperationContract]
        void JoinMeetingByPIN(string value, string meetingDisplayName);

        [OperationContract]
        void HandleArguments(string[] args);
    }
}
