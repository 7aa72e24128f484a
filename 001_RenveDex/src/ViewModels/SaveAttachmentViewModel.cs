/*
 * Downloads an attachment to a file in the downloads folder and publishes its progress as bindable
 * state; the constructor sets the path and sends the request straight away. SendDownloadRequest
 * hands the chat client three callbacks: progress in percent, completion and failure. All three
 * may arrive off the UI thread, so every property change is marshalled through
 * UIRunner.BeginInvoke. Cancelling goes through Dispose, which stops a running download and
 * deletes the partial file. A failure also deletes the file, shows an error dialog and closes the
 * window.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Input;
using RenveDex.Chat;
using RenveDex.Converters;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// Downloads a document attachment into the Downloads folder as soon as it is created and shows
    /// the progress; the finished file can then be opened. A chat attachment comes through the
    /// chat client.
    /// </summary>
    public class SaveAttachmentViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// The attachment supplies the name, size, conversation and message IDs, and whether the
        /// download is a room or a conversation download.
        /// </summary>
        protected readonly IAttachment _attachment;
        /// <summary>
        /// Protected so a derived class can keep its download client here; Dispose calls
        /// CancelAsync on it when it is a WebClient, then disposes it.
        /// </summary>
        protected IDisposable _client;
        /// <summary>
        /// Set by Dispose and handed back from the chat progress callback, so the client learns at
        /// its next progress report that it should stop.
        /// </summary>
        private bool _shouldCancel;
        private bool _isDownloading;
        private bool _isDownloaded;
        private int _progress;
        private string _progressDescription = string.Empty;

        public SaveAttachmentViewModel(IAttachment attachment)
        {
            _attachment = attachment;
            FileName = attachment.FileName;
            // The attachment name is made valid and combined with the downloads folder, then
            // sanitized; downloading, opening and deleting the partial file all use this path.
            FilePath = FileHelper.GetSanitizedFileName(Path.Combine(FileHelper.GetDownloadFolder(), FileHelper.GetValidFileName(attachment.FileName)));
            ProgressDescription = string.Format(Resources.SaveAttachmentViewModel_SaveAttachmentViewModel__0__of__1____Starting,
                BytesToStringConverter.Convert(0), BytesToStringConverter.Convert(attachment.Size));
            // Set before the request is sent, so a Cancel that arrives during the download finds
            // IsDownloading true and cleans up.
            IsDownloading = true;
            SendDownloadRequest();
        }

        public string FileName { get; private set; }

        public string FilePath { get; private set; }

        public bool IsDownloading
        {
            get { return _isDownloading; }
            set { SetValueAndRaiseEvent(ref _isDownloading, value, () => IsDownloading); }
        }

        public bool IsDownloaded
        {
            get { return _isDownloaded; }
            set { SetValueAndRaiseEvent(ref _isDownloaded, value, () => IsDownloaded); }
        }

        public int Progress
        {
            get { return _progress; }
            set { SetValueAndRaiseEvent(ref _progress, value, () => Progress); }
        }

        public string ProgressDescription
        {
            get { return _progressDescription; }
            set { SetValueAndRaiseEvent(ref _progressDescription, value, () => ProgressDescription); }
        }

        public ICommand OpenFileCommand
        {
            // Open is enabled only once completion has set IsDownloaded; each get builds a new
            // command.
            get { return new DelegateCommand(OnOpenFile, () => IsDownloaded); }
        }

        public ICommand CancelCommand
        {
            // Dispose runs before the window closes, so a running download is cancelled and its
            // partial file deleted first.
            get { return new DelegateCommand(() => { Dispose(); CloseWindow(); }); }
        }

        public ICommand CloseCommand
        {
            get { return new DelegateCommand(CloseWindow); }
        }

        protected virtual void SendDownloadRequest()
        {
            IChatClient client;
            // With no chat client the failure path runs at once: the error dialog appears and the
            // window closes straight from the constructor.
            if (!ChimeClientManager.Instance.TryGetChatClient(out client))
            {
                OnDownloadFailed("no chat client");
                return;
            }
            if (_attachment.IsRoomAttachment)
            {
                client.DownloadRoomAttachment(_attachment.ConversationID, _attachment.MessageID, FilePath, OnProgressChanged, OnDownloadCompleted, OnDownloadFailed);
            }
            else
            {
                client.DownloadConversationAttachment(_attachment.ConversationID, _attachment.MessageID, FilePath, OnProgressChanged, OnDownloadCompleted, OnDownloadFailed);
            }
        }

        /// <summary>
        /// Chat-client progress in percent; returning true asks the client to stop.
        /// </summary>
        protected bool OnProgressChanged(int percentProgress)
        {
            // Negative percentages leave the display unchanged, but the cancel flag is still
            // returned.
            if (percentProgress >= 0)
            {
                int size = _attachment.Size;
                // Widening to long keeps the product from overflowing int. For example, 50% of
                // 100,000,000 bytes is 5,000,000,000 before the division and 50,000,000 after it.
                int progressBytes = (int)((long)percentProgress * size / 100);
                UIRunner.Instance.BeginInvoke(() =>
                {
                    Progress = percentProgress;
                    ProgressDescription = string.Format(Resources.SaveAttachmentViewModel_SaveAttachmentViewModel__0__of__1____Starting,
                        BytesToStringConverter.Convert(progressBytes), BytesToStringConverter.Convert(size));
                });
            }
            // True only after Dispose has cancelled, and that asks the chat client to stop.
            return _shouldCancel;
        }

        /// <summary>
        /// Progress of a web download, with the estimated seconds left.
        /// </summary>
        protected void OnProgressChanged(long receivedBytes, long totalBytes, double secondsLeft)
        {
            // If the total size is unknown or zero, nothing is shown, and the percentage below
            // never divides by zero.
            if (totalBytes <= 0)
            {
                return;
            }
            UIRunner.Instance.BeginInvoke(() =>
            {
                // For example, 512 of 2048 bytes received gives 25.
                Progress = (int)(receivedBytes * 100 / totalBytes);
                ProgressDescription = string.Format(Resources.SaveAttachmentViewModel_SaveAttachmentViewModel__0__of__1____About__2__seconds,
                    BytesToStringConverter.Convert((int)receivedBytes), BytesToStringConverter.Convert((int)totalBytes),
                    double.IsInfinity(secondsLeft) || double.IsNaN(secondsLeft) ? 0 : (int)Math.Ceiling(secondsLeft));
            });
        }

        protected void OnDownloadCompleted()
        {
            LogManager.Instance.LogInfo("SaveAttachmentViewModel:: attachment saved to ", FilePath);
            UIRunner.Instance.BeginInvoke(() =>
            {
                // Progress is forced to 100 whatever the last report was, and the description
                // changes to the file name.
                Progress = 100;
                ProgressDescription = FileName;
                IsDownloading = false;
                IsDownloaded = true;
            });
        }

        /// <summary>
        /// Reports the failure, removes the partial file and closes the window.
        /// </summary>
        protected void OnDownloadFailed(string error, int code = -1)
        {
            LogManager.Instance.LogError("Error downloading file... ", error);
            // The partial file is deleted before the dialog appears.
            DeletePartialFile();
            DialogHelper.Instance.ShowDialogEx(null,
                Resources.SaveAttachmentViewModel_SaveAttachmentViewModel_Attachment_Download_Failed,
                Resources.SaveAttachmentViewModel_SaveAttachmentViewModel_Attachment_Download_Failed,
                Resources.SaveAttachmentViewModel_SaveAttachmentViewModel_There_was_an_error_downloading_the_file_attachment_,
                new[] { Resources.SaveAttachmentViewModel_SaveAttachmentViewModel_OK },
                DialogHelper.ErrorIcon,
                null);
            // The window closes after the failure dialog call returns.
            CloseWindow();
        }

        private void OnOpenFile()
        {
            // The file may have been moved or deleted since the download finished, so a missing
            // file shows the same error as a failed start.
            if (!File.Exists(FilePath))
            {
                ShowOpenFileError();
                return;
            }
            // If the process fails to start, the callback shows the same open-file error dialog.
            ProcessStartHelper.StartProcess(FilePath, "Error open file...", ex => ShowOpenFileError());
        }

        private void ShowOpenFileError()
        {
            DialogHelper.Instance.ShowDialogEx(this,
                Resources.SaveAttachmentViewModel_OnOpenFile_File_Error,
                Resources.SaveAttachmentViewModel_OnOpenFile_File_Error,
                Resources.SaveAttachmentViewModel_OnOpenFile_Unable_to_open_the_file__ + FileName,
                new[] { Resources.SaveAttachmentViewModel_SaveAttachmentViewModel_OK },
                DialogHelper.ErrorIcon,
                null);
        }

        private void DeletePartialFile()
        {
            // A delete failure, for example on a locked file, is only logged, so the failure and
            // cancel paths still go on to close the window.
            try
            {
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError("Failed to delete partial attachment file ", ex.Message);
            }
        }

        private void CloseWindow()
        {
            // Windows are closed by view-model type, not by instance.
            WindowManager.Instance.CloseWindow(typeof(SaveAttachmentViewModel));
        }

        /// <summary>
        /// A download still running is stopped and its partial file removed.
        /// </summary>
        public void Dispose()
        {
            // Only a download still in progress is cancelled and deleted; after completion
            // IsDownloading is false, so the finished file stays.
            if (IsDownloading)
            {
                _shouldCancel = true;
                (_client as WebClient)?.CancelAsync();
                DeletePartialFile();
                // Cleared here so a second Dispose does not delete the file again.
                IsDownloading = false;
            }
            if (_client != null)
            {
                _client.Dispose();
                // Nulled so that repeated Dispose calls skip the client.
                _client = null;
            }
        }
    }
}
