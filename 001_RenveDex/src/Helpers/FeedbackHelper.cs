/*
 * Sends user feedback through a chat client. When isAttached is set, the client log is first
 * written to a temp .gz file. A signed-in client is used when there is one. Otherwise a
 * short-lived anonymous client is built from AnonymousChatURI, and it is disposed on a background
 * thread after the ok or err callback runs. Both callbacks delete the temp file. Only the ok
 * callback shows the thank-you dialog (unless suppressPrompt is set) and passes the reference id
 * to onSuccess.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using RenveDex.Chat;
using RenveDex.ChimeServices;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Properties;

namespace RenveDex.Helpers
{
	internal class FeedbackHelper
	{
		public static void SendFeedBack(string comments = null, bool isAttached = false, string callId = null, string callRating = null, string email = null, bool loggedIn = true,  Action<string> onSuccess = null, bool suppressPrompt = false)
		{
			string tempFileName = string.Empty;
			if (isAttached)
			{
				try
				{
					var name = Path.GetTempFileName();
					// The attachment path is the temp file's name with a .gz extension. This path
					// is the one that is written, sent and later deleted.
					tempFileName = Path.ChangeExtension(name, "gz");

					File.WriteAllBytes(tempFileName, LogHelper.CollectClientLog());
				}
				catch (Exception ex)
				{
					LogManager.Instance.LogError(String.Format("Could not write to temp file. Error {0}", ex.Message));
                    if (!suppressPrompt)
                    {
					DialogHelper.Instance.ShowDialogEx(null, Resources.FeedbackHelper_CouldNotWriteToTempFile, Resources.FeedbackHelper_CouldNotWriteToTempFile, null, new string[] { Resources.OkButton }, DialogHelper.ErrorIcon, null);
                }
					// If the log cannot be written, nothing is sent at all, not even the comments.
					return;
				}
			}
			IChatClient client = null;
            ChimeServicesClient csc = null;
            if (loggedIn)
            {
                // If no chat client is available, client stays null and the method ends without
                // sending.
                ChimeClientManager.Instance.TryGetChatClient(out client); 
            }
            else
            {
                try
                {
                    // The anonymous session is set up with only the messaging REST URL, which is
                    // enough for ChimeServicesClient to expose a ChatClient.
                    var session = new IdentitySession();
                    session.ServiceConfig = new ServiceConfig();
                    session.ServiceConfig.MessagingConfig = new MessagingConfig();
                    session.ServiceConfig.MessagingConfig.RestUrl = ConfigManager.AppSettings.AnonymousChatURI;
                    csc = new ChimeServicesClient(session.ServiceConfigJson, false);
                    client = csc.ChatClient;
                }
                catch (ApplicationException ex)
                {
                    LogManager.Instance.LogError(String.Format("Error creating chat client. {0}", ex.Message));
                }
            }

			if (client != null)
			{
				client.SendCustomerFeedback(comments, tempFileName,
					ok: (String reference_id) =>
					{
						LogManager.Instance.LogInfo(String.Format("Successfully sent feedback - reference id {0}", reference_id));
						DeleteFile(tempFileName);
						StringBuilder sb = new StringBuilder();
						sb.AppendLine(Resources.FeedbackThanksForSendingLogs);
						sb.AppendLine(String.Format(Resources.FeedbackHelper_ReferenceId, reference_id));
                        if (!suppressPrompt)
                        {
						DialogHelper.Instance.ShowDialogEx(null, Resources.SendLogs, Resources.FeedbackSuccessfullySent, sb.ToString(), new string[] { Resources.OkButton }, DialogHelper.InfoIcon, null);
						}
						if (onSuccess != null)
						{
							onSuccess(reference_id);
						}
                        if (!loggedIn)
                        {
                            DestroyServiceClient(csc);
                        }
						return;
					},
                    err: (String error, int code) =>
					{
						LogManager.Instance.LogError(String.Format("Failed to send feedback"));
						DeleteFile(tempFileName);
                        if (!loggedIn)
                        {
                            DestroyServiceClient(csc);
                        }
                        return;
					}, audioQualityRating: uint.TryParse(callRating, out uint rating) ? rating : 0);
			}
		}

        private static void DestroyServiceClient(ChimeServicesClient client)
        {
            // The dispose runs on a new thread, so the feedback callback returns without waiting
            // for it.
            new Thread(() =>
            {
                if (client != null)
                {
                    client.Dispose();
                    LogManager.Instance.LogInfo("FeedbackHelper, chime service client destroyed.");
                }
            }).Start();
        }

		/// <summary>
		/// A failed delete is only logged, so a callback never throws because of cleanup.
		/// </summary>
		private static void DeleteFile(string fileName)
		{
			try
			{
				File.Delete(fileName);
			}
			catch (Exception ex)
			{
				LogManager.Instance.LogError(String.Format("Could not delete temporary file {0}. Exception message: {1}", fileName, ex.Message));
			}
		}
	}
}
