using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// Image viewer for an image attachment of the hosted web app, downloaded from its web address.
    /// </summary>
    public class ExpressImageViewerViewModel : WindowsImageViewerViewModel
    {
        public ExpressImageViewerViewModel(IAttachment attachment) : base(attachment)
        {
        }

        protected override void SendDownloadRequest()
        {
            _client = RestRequestManager.Instance.DownloadFile(ExpressSaveAttachmentViewModel.GetDownloadUri(_attachment), FilePath,
                (received, total, secondsLeft) =>
                {
                    if (total > 0)
                    {
                        OnProgressChanged((int)(received * 100 / total));
                    }
                },
                ok => OnDownloadCompleted(),
                (cancelled, e) => OnDownloadFailed(e != null ? e.Message : string.Empty));
        }
    }
}
