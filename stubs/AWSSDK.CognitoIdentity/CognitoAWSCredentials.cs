// Stand-in for the identity-pool credentials of the AWS SDK (AWSSDK.CognitoIdentity): only the members this project
// calls. Signing in to an identity pool is a sign-in, so none takes place here: the credentials are anonymous and
// sign nothing.
using Amazon;
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : AnonymousAWSCredentials
    {
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
        }
    }
}
