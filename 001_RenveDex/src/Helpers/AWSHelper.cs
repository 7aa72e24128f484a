/*
 * Uploads a local file to an S3 bucket and reports success as a boolean instead of throwing.
 * UploadToS3 gets a client from CreateS3Client, which attaches proxy credentials only when
 * ProxyHelper reports them available, and hands it to a TransferUtility. Both client paths target
 * the US East 1 region.
 */
using System;
using Amazon;
using Amazon.Runtime;

using Amazon.S3;
using Amazon.S3.Transfer;
using RenveDex.Managers;

namespace RenveDex.Helpers
{
    class AWSHelper
    {
        /// <summary>
        /// Read once when the class is first used, so later configuration changes are not picked
        /// up.
        /// </summary>
        private static string existingBucketName = ConfigManager.AppSettings.AWSBucketName;

        public static bool UploadToS3(string keyName, string filePath)
        {
            try
            {
                LogManager.Instance.LogInfo("About to upload Dump to S3.");
                
                var transUtility = new TransferUtility(CreateS3Client());
                transUtility.Upload(filePath, existingBucketName, keyName);

                LogManager.Instance.LogInfo("Dump uploaded to S3");
                return true;
            }
            catch (Exception exception)
            {
                // Any exception from client creation or upload ends here and becomes false, so
                // callers must check the result.
                LogManager.Instance.LogError(
                    "******Encountered an exception while uploading crash to S3*******");
                LogManager.Instance.LogError(exception.Message + exception.InnerException ?? string.Empty);

                return false;
            }
        }

        private static AmazonS3Client CreateS3Client()
        {
          
                if (ProxyHelper.ProxyAuthAvailable())
                {
                    var config = new AmazonS3Config();
                    config.RegionEndpoint = RegionEndpoint.USEast1; //S3 Bucket region
                    config.ProxyCredentials = new System.Net.NetworkCredential(ProxyHelper.ProxyUserName, ProxyHelper.ProxyPassword);
                    return new AmazonS3Client(config);
                }

                return new AmazonS3Client(RegionEndpoint.USEast1);
           
        }
    }
}
