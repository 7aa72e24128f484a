using System;
using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// Saves a document attachment of the hosted web app, which comes as a web address instead of
    /// a chat-client message.
    /// </summary>
    public class ExpressSaveAttachmentViewModel : SaveAttachmentViewModel
    {
        public ExpressSaveAttachmentViewModel(IAttachment attachment) : base(attachment)
        {
        }

        protected override void SendDownloadRequest()
        {
            _client = RestRequestManager.Instance.DownloadFile(GetDownloadUri(_attachment), FilePath,
                OnProgressChanged,
                ok => OnDownloadCompleted(),
                (cancelled, e) =>
                {
                    if (!cancelled)
                    {
                        OnDownloadFailed(e != null ? e.Message : string.Empty);
                    }
                });
        }

        /// <summary>
        /// An attachment address relative to the service is joined to the relay address, as chat
        /// links are.
        /// </summary>
        internal static Uri GetDownloadUri(IAttachment attachment)
        {
            Uri uri;
            if (!Uri.TryCreate(attachment.Url, UriKind.Absolute, out uri))
            {
                uri = new Uri(ConfigManager.AppSettings.relay_url + attachment.Url, UriKind.Absolute);
            }
            return uri;
        }
    }
}
