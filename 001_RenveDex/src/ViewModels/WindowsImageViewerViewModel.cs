/*
 * Downloads a chat image attachment into a temporary file as soon as it is constructed, then loads
 * its bytes into memory for display and removes the temp file. The chat client drives the download
 * through three callbacks: progress updates the percentage and byte text, completion fills
 * ImageByte and PreviewBytes, and failure shows an error dialog and closes the viewer. The user
 * can later save the in-memory bytes to the download folder, which opens the saved file and closes
 * the viewer. Closing and Dispose both delete the temp file if it still exists.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RenveDex.Chat;
using RenveDex.Controls;
using RenveDex.Converters;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    public class WindowsImageViewerViewModel : BaseViewModel, IDisposable
    {
        private string _imageName = string.Empty;
        private bool _isDownloading;
        private string _progressDescription = string.Empty;
        private int _progress;
        /// <summary>
        /// Released and cleared in Dispose.
        /// </summary>
        protected IDisposable _client;
        /// <summary>
        /// The minimum sizes serve both as the window minimums exposed below and as the threshold
        /// for UniformizeSize.
        /// </summary>
        private const int IMAGE_MIN_HEIGHT = 300;
        private const int IMAGE_MIN_WIDTH = 400;
        protected readonly IAttachment _attachment;
        private BitmapImage _imageSource;
        /// <summary>
        /// Handed back to the chat client from every progress callback.
        /// </summary>
        private bool _shouldCancel;

        /// <summary>
        /// The download starts inside the constructor, so progress callbacks can arrive as soon as
        /// the object exists.
        /// </summary>
        public WindowsImageViewerViewModel(IAttachment attachment)
        {
            _attachment = attachment;
            DownloadImage();
        }

        public string ImageName
        {
            get { return _imageName; }
            set { SetValueAndRaiseEvent(ref _imageName, value, () => ImageName); }
        }

        public bool IsDownloading
        {
            get { return _isDownloading; }
            set { SetValueAndRaiseEvent(ref _isDownloading, value, () => IsDownloading); }
        }

        public string ProgressDescription
        {
            get { return _progressDescription; }
            set { SetValueAndRaiseEvent(ref _progressDescription, value, () => ProgressDescription); }
        }

        public int Progress
        {
            get { return _progress; }
            set { SetValueAndRaiseEvent(ref _progress, value, () => Progress); }
        }

        public BitmapImage ImageSource
        {
            get { return _imageSource; }
            // UniformizeSize is re-announced with every new image so the view re-reads it.
            set
            {
                SetValueAndRaiseEvent(ref _imageSource, value, () => ImageSource);
                RaisePropertyChanged(() => UniformizeSize);
            }
        }

        public bool UniformizeSize { get; private set; }

        /// <summary>
        /// These setters do not raise change notification. OnDownloadCompleted raises it explicitly
        /// once the bytes are ready.
        /// </summary>
        public byte[] ImageByte { get; set; }

        public byte[] PreviewBytes { get; set; }

        public string FilePath { get; set; }

        public double MinWidth => IMAGE_MIN_WIDTH;

        public double MinHeight => IMAGE_MIN_HEIGHT;

        public ICommand CloseCommand
        {
            get { return new DelegateCommand(OnCloseWindowsImageViewer); }
        }

        public ICommand DownloadImageCommand
        {
            get { return new DelegateCommand(OnDownloadImage); }
        }

        /// <summary>
        /// An image counts as large when either side exceeds its minimum. For example, 500x200
        /// gives true because 500 &gt; 400, while 400x300 gives false. A null image gives false.
        /// </summary>
        public ICommand EvaluateSizeCommand
        {
            get
            {
                return new DelegateCommandWithParam<ImageSource>(img =>
                {
                    UniformizeSize = img != null && (img.Width > IMAGE_MIN_WIDTH || img.Height > IMAGE_MIN_HEIGHT);
                    RaisePropertyChanged(() => UniformizeSize);
                });
            }
        }

        /// <summary>
        /// Saves from the in-memory bytes, not the temp file, which has already been deleted by
        /// then. A missing buffer or a missing download folder ends in the error dialog.
        /// </summary>
        private void OnDownloadImage()
        {
            var cachedImageByte = ImageByte;
            if (cachedImageByte != null)
            {
                var downloadFolderPath = FileHelper.GetDownloadFolder();
                var folderExist = Directory.Exists(downloadFolderPath);
                if (folderExist)
                {
                    var validFileName = FileHelper.GetValidFileName(_imageName);
                    // The attachment name is first made valid as a file name, then the full path
                    // is sanitized.
                    var filePath = FileHelper.GetSanitizedFileName(Path.Combine(FileHelper.GetDownloadFolder(), validFileName));
                    try
                    {
                        File.WriteAllBytes(filePath, cachedImageByte);
                    }
                    catch (Exception e)
                    {
                        HandleDownloadError(e.Message);
                        return;
                    }
                    // The file is opened and the viewer closed only after the write succeeded. A
                    // failed write returns early and leaves the viewer open.
                    FileHelper.OpenFile(filePath);
                    OnCloseWindowsImageViewer();
                }
                else
                {
                    HandleDownloadError($"{downloadFolderPath} doesn't exist");
                }
            }
            else
            {
                HandleDownloadError("image doesn't exist");
            }
        }

        private void DownloadImage()
        {
            ImageName = _attachment.FileName;
            try
            {
                // Path.GetTempFileName creates an empty file and returns its path, which becomes
                // the download target. If that throws, the error dialog is shown and no download
                // is requested.
                FilePath = Path.GetTempFileName();
            }
            catch (IOException ioe)
            {
                HandleDownloadError(ioe.Message);
                return;
            }

            IsDownloading = true;
            SendDownloadRequest();
        }

        private void HandleDownloadError(string error)
        {
            LogManager.Instance.LogError($"Error downloading file... {error}");
            DialogHelper.Instance.ShowDialogEx(null, "Attachment Download Failed", "There was an error downloading the file attachment.", null, new string[] { "OK" }, DialogHelper.ErrorIcon);
        }

        private void OnCloseWindowsImageViewer()
        {
            DeleteFile();
            WindowManager.Instance.CloseWindow(typeof(WindowsImageViewerViewModel));
        }

        private void DeleteFile()
        {
            var file = FilePath;
            if (File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.LogError("Failed to delete temp image file " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Converts the percentage into bytes for display. For example, 25% of a 2000-byte
        /// attachment gives 25 * 2000 / 100 = 500. The property updates are posted through UIRunner
        /// instead of being set on the calling thread.
        /// </summary>
        protected bool OnProgressChanged(int percentProgress)
        {
            if (percentProgress >= 0)
            {
                int size = _attachment.Size;
                int progressBytes = (percentProgress * size / 100);
                UIRunner.Instance.BeginInvoke(() =>
                {
                    Progress = percentProgress;
                    ProgressDescription = string.Format(Resources.SaveAttachmentViewModel_SaveAttachmentViewModel__0__of__1____Starting,
                                                            BytesToStringConverter.Convert(progressBytes),
                                                            BytesToStringConverter.Convert(size));
                });
            }
            else
            {
                // Negative values are logged and skipped, but the cancel flag is still returned.
                LogManager.Instance.LogInfo("Received a negative progress of ", percentProgress, "; ignoring it...");
            }

            return _shouldCancel;
        }

        protected void OnDownloadCompleted()
        {
            try
            {
                // If reading fails, the dialog is shown, ImageByte keeps its previous value, and
                // cleanup below still runs.
                ImageByte = File.ReadAllBytes(FilePath);
            }
            catch (Exception e)
            {
                HandleDownloadError(e.Message);
            }

            // The temp file is no longer needed once its bytes are in memory.
            DeleteFile();
            UIRunner.Instance.BeginInvoke(() =>
            {
                IsDownloading = false;
                PreviewBytes = _attachment.ThumbnailBits;
                RaisePropertyChanged(() => ImageByte);
                RaisePropertyChanged(() => PreviewBytes);
            });
        }

        /// <summary>
        /// The error code is not used. The dialog is shown, and closing also deletes the temp file.
        /// </summary>
        protected void OnDownloadFailed(string error, int code = -1)
        {
            HandleDownloadError(error);
            OnCloseWindowsImageViewer();
        }

        /// <summary>
        /// Virtual, so a derived viewer can request the download another way. Room attachments and
        /// conversation attachments use different client calls with the same callbacks. If no chat
        /// client is available, the method returns without sending any request.
        /// </summary>
        protected virtual void SendDownloadRequest()
        {
            IChatClient client;
            if (!ChimeClientManager.Instance.TryGetChatClient(out client))
                return;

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
        /// Disposes the held client only once, since the field is cleared afterwards, then removes
        /// any temp file left behind.
        /// </summary>
        public void Dispose()
        {
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }

            DeleteFile();
        }
    }
}
