/*
 * Drives the in-call video window from the video client's callbacks. UpdateVideoState keeps one
 * tile per remote profile, keyed by profile id, plus a separate self tile. RenderImage copies each
 * raw frame into the matching tile's WriteableBitmap on the UI thread. Layout properties work out
 * tile sizes from the view size and MemberCount, and setters raise notifications for every
 * property derived from them. Callbacks return early until Init has set RosterVM, and PauseAll
 * turns a flag on that makes RenderImage drop frames.
 */
using RenveDex.Helpers;
using RenveDex.Managers;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using COMTypes = System.Runtime.InteropServices.ComTypes;
using Interop = System.Runtime.InteropServices;
using Drawing = System.Drawing;
using System.Linq;
using System.Collections.Generic;
using RenveDex.Models;
using RenveDex.Video;
using System.Threading;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// Serves as the binding target for the video window and as the receiver of video client
    /// callbacks (LogMessage, UpdateVideoState, RenderImage).
    /// </summary>
    public class VideoClientViewModel : BaseViewModel, IDisposable
    {
        #region Variables

        /// <summary>
        /// Kernel32's RtlMoveMemory copies Length bytes from Source to Destination; RenderVideo
        /// uses it to move raw frame bytes into a bitmap back buffer.
        /// </summary>
        [Interop.DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);

        private bool _inFullScreenMode;
        /// <summary>
        /// RenderImage drops frames whose display id is above this value.
        /// </summary>
        public const int MaxVideoCountSupported = 16;
        private const int MaxFeaturedVideos = 1;
        private const int MinTileWidth = 160;  // width pixels.
        private const int MaxTileRes = 32767;  // max pixels due to limitations of WPF.
        private bool disposed;
        private bool _isGroupCall;
        /// <summary>
        /// Remote tiles only, looked up by ProfileID; the self tile lives in _myVideoImage and is
        /// never stored here.
        /// </summary>
        private readonly KeyedObservableCollection<string, VideoImageViewModel> _videoImages;
        private RosterViewModel _rosterVM;
        private bool _isViewingScreen;
        private string title;
        private bool _isTopmost;
        private int _memberCount;
        private VideoImageViewModel _myVideoImage;
        private bool _ispoppedOut;
        private bool rendering = false;
        private string currentUserName = UserManager.Instance.GetUser() == null ? string.Empty : UserManager.Instance.GetUser().FullName;
        private string currentUserDisplayName = UserManager.Instance.GetUser() == null ? string.Empty : UserManager.Instance.GetUser().DisplayName;
        /// <summary>
        /// AddToFeaturedVideos keeps at most one entry here; InFeaturedMode is true whenever it is
        /// not empty.
        /// </summary>
        private readonly ObservableCollection<VideoImageViewModel> _featuredVideos = new ObservableCollection<VideoImageViewModel>();
        private int videoViewHeight = 480;
        private int videoViewWidth = 640;
        /// <summary>
        /// Set by PauseAll and cleared by UnPauseAll; while true, RenderImage returns before doing
        /// any work.
        /// </summary>
        private bool pause_all = false;
        #endregion

        #region Accessors, also raise event.

        #region RosterVM
        public RosterViewModel RosterVM
        {
            get
            {
                return _rosterVM;
            }

            set
            {
                SetValueAndRaiseEvent(ref _rosterVM, value, () => RosterVM);
            }
        }
        #endregion

        #region IsViewingScreen
        public bool IsViewingScreen
        {
            get
            {
                return _isViewingScreen;
            }

            set
            {
                // IsTopSelfVideoTile and IsTopGridHeight read _isViewingScreen, so they are raised
                // along with it.
                SetValueAndRaiseEvent(ref _isViewingScreen, value, () => IsViewingScreen);
                this.RaisePropertyChanged(() => this.IsTopSelfVideoTile);
                this.RaisePropertyChanged(() => this.IsTopGridHeight);
            }
        }
        #endregion

        #region InFeaturedMode
        public bool InFeaturedMode
        {
            get
            {
                // Computed from the collection, so AddToFeaturedVideos and
                // RemoveFromFeaturedVideos raise it by hand after they change the list.
                return _featuredVideos.Count > 0;
            }
        }
        #endregion

        #region InFullScreenMode
        public bool InFullScreenMode
        {
            get
            {
                return _inFullScreenMode;
            }
            set
            {
                // Unlike most setters here, this one raises the event even when the value has not
                // changed.
                _inFullScreenMode = value;
                RaisePropertyChanged(() => InFullScreenMode);
            }
        }
        #endregion

        #region IsGroupCall
        public bool IsGroupCall
        {
            get
            {
                return _isGroupCall;
            }
            set
            {
                SetValueAndRaiseEvent(ref _isGroupCall, value, () => IsGroupCall);
            }
        }
        #endregion
        #endregion

        #region Constructor
        public VideoClientViewModel()
        {
            // The key selector makes ProfileID the lookup key, so TryGetItem(profile_id, …) finds
            // a remote tile.
            _videoImages = new KeyedObservableCollection<string, VideoImageViewModel>(v => v.ProfileID);
        }
        #endregion

        #region Title, IsTopmost, is raise event.

        #region Title, IsTopmost, is raise event.

        /// <summary>
        /// Must run before the callbacks can do anything, because UpdateVideoState and RenderImage
        /// return early while RosterVM is null.
        /// </summary>
        public virtual void Init(RosterViewModel rosterVM)
        {
            RosterVM = rosterVM;
            Meeting ib = rosterVM.CurrentMeeting;

            // With no current meeting the title becomes " - Video"; otherwise it is the meeting
            // Summary followed by " - Video".
            Title = string.Format("{0} - Video", ib != null ? ib.Summary : "");

            IsTopmost = UserManager.Instance.GetVideoAlwaysInFront();
        }
        #endregion

        #region Title
        public string Title
        {
            get { return title; }
            set
            {
                SetValueAndRaiseEvent(ref title, value, () => Title);
            }
        }
        #endregion

        #region IsTopmost
        public bool IsTopmost
        {
            get
            {
                return _isTopmost;
            }
            set
            {
                SetValueAndRaiseEvent(ref _isTopmost, value, () => IsTopmost);
            }
        }
        #endregion

        #endregion

        #region Calculate video tile height and width.

        #region VideoViewHeight
        public int VideoViewHeight
        {
            get
            {
                return this.videoViewHeight;
            }

            set
            {
                // Skipping unchanged values avoids raising the dependent layout notifications
                // again each time the view reports its size.
                if (value == this.videoViewHeight)
                {
                    return;
                }

                this.videoViewHeight = value;

                // If IsHeightGreaterThanWidth declared as a method, it does not update itself automatically during window opening.
                this.RaisePropertyChanged(() => this.IsHeightGreaterThanWidth);

                this.RaisePropertyChanged(() => this.MaxTileWidth);
                this.RaisePropertyChanged(() => this.MaxTileHeight);
            }
        }
        #endregion

        #region VideoViewWidth
        public int VideoViewWidth
        {
            get
            {
                return this.videoViewWidth;
            }

            set
            {
                if (value == this.videoViewWidth)
                {
                    return;
                }

                this.videoViewWidth = value;

                // If IsHeightGreaterThanWidth declared as a method, it does not update itself automatically during window opening.
                this.RaisePropertyChanged(() => this.IsHeightGreaterThanWidth);

                this.RaisePropertyChanged(() => this.MaxTileWidth);
                this.RaisePropertyChanged(() => this.MaxTileHeight);
            }
        }
        #endregion

        #region IsHeightGreaterThanWidth
        public bool IsHeightGreaterThanWidth => this.videoViewWidth < this.videoViewHeight;
        #endregion

        #region MaxTileWidth
        /// <summary>
        /// Uses integer division before conversion to double: a width of 640 with 3 members gives
        /// 213. A member count below 1 returns the full width, which avoids dividing by zero.
        /// </summary>
        public double MaxTileWidth =>
            this._memberCount < 1 ? this.videoViewWidth : this.videoViewWidth / this._memberCount;
        #endregion

        #region MaxTileHeight
        // Calculate the max height.
        public double MaxTileHeight =>
            this._memberCount < 1 ? this.videoViewHeight : this.videoViewHeight / this._memberCount;
        #endregion

        #region MinNonFeaturedTilesWidth
        public double MinNonFeaturedTilesWidth
        {
            get
            {
                // Every tile except one is non-featured, so 4 members need 3 × 160 = 480 pixels.
                int nonFeaturedVideoTiles = this._memberCount - 1;
                return MinTileWidth * nonFeaturedVideoTiles;
            }

        }
        #endregion

        #region HasMoreThanHalfAttendees 
        /// <summary>
        /// True above 8 members, which is half of MaxVideoCountSupported.
        /// </summary>
        public bool HasMoreThanHalfAttendees
        {
            get
            {
                return this._memberCount > 8;
            }
        }
        #endregion
        #endregion

        #region Manage videos.
        #region MemberCount
        public int MemberCount
        {
            get
            {
                return _memberCount;
            }

            set
            {
                // MaxTileWidth, MaxTileHeight, HasMoreThanHalfAttendees, MinNonFeaturedTilesWidth,
                // IsTopSelfVideoTile and IsTopGridHeight all read _memberCount, which is why each
                // one is raised below.
                if (value == _memberCount)
                {
                    return;
                }

                _memberCount = value;

                this.RaisePropertyChanged(() => this.MemberCount);
                this.RaisePropertyChanged(() => this.MaxTileWidth);
                this.RaisePropertyChanged(() => this.MaxTileHeight);
                this.RaisePropertyChanged(() => this.IsHeightGreaterThanWidth);
                this.RaisePropertyChanged(() => this.HasMoreThanHalfAttendees);
                this.RaisePropertyChanged(() => this.MinNonFeaturedTilesWidth);
                this.RaisePropertyChanged(() => this.IsTopSelfVideoTile);
                this.RaisePropertyChanged(() => this.IsTopGridHeight);
            }
        }
        #endregion

        #region MyVideoImage
        public VideoImageViewModel MyVideoImage
        {
            get
            {
                return _myVideoImage;
            }

            set
            {
                _myVideoImage = value;
                RaisePropertyChanged(() => MyVideoImage);
            }
        }
        #endregion

        #region IsPoppedOut
        public bool IsPoppedOut
        {
            get
            {
                return _ispoppedOut;
            }
            set
            {
                // Skipping an unchanged value keeps EnsureWindowActivated from showing or hiding
                // the window again.
                if (value == _ispoppedOut)
                {
                    return;
                }

                _ispoppedOut = value;
                RaisePropertyChanged(() => IsPoppedOut);
                EnsureWindowActivated();
            }
        }
        #endregion

        #region VideoImages
        public ObservableCollection<VideoImageViewModel> VideoImages
        {
            get
            {
                return _videoImages;
            }
        }
        #endregion

        #region SelfVideoHeight
        public int SelfVideoHeight
        {
            get
            {
                // Returns 90 when the client reports HD video, and 120 when it does not or when
                // RosterVM or VideoClient is null.
                return (RosterVM?.VideoClient?.IsHdVideoEnabled() ?? false) ? 90 : 120;
            }
        }
        #endregion

        #region FeaturedVideos
        public ObservableCollection<VideoImageViewModel> FeaturedVideos
        {
            get
            {
                return _featuredVideos;
            }
        }
        #endregion
        #endregion

        #region Private methods

        #region RenderVideo
        /// <summary>
        /// Copies one raw frame into the tile's bitmap. A zero data pointer clears the tile's image
        /// instead.
        /// </summary>
        private void RenderVideo(VideoImageViewModel videoVM, IntPtr data, int width, int height, double dpi = 96)
        {
            if (videoVM == null)
            {
                return;
            }

            if (data == IntPtr.Zero)
            {
                videoVM.Image = null;
                return;
            }

            IntPtr pBackBuffer = IntPtr.Zero;
            var tmpVideoImage = videoVM.Image;
            // The bitmap is reused while the frame size stays the same; a size change allocates a
            // new Pbgra32 bitmap and assigns it to the tile.
            if (
                tmpVideoImage == null ||
                tmpVideoImage.Width != width ||
                tmpVideoImage.Height != height)
            {
                tmpVideoImage = new WriteableBitmap(
                    width, height,
                    dpi, dpi, // X, Y DPI,
                    PixelFormats.Pbgra32, null);

                videoVM.Image = tmpVideoImage;
            }

            // The byte count comes from the bitmap, not the caller: Pbgra32 has 32 bits, so 4
            // bytes per pixel, and a 640×480 frame copies 1,228,800 bytes. The source must hold at
            // least that many bytes.
            int len = tmpVideoImage.PixelWidth * tmpVideoImage.PixelHeight * (tmpVideoImage.Format.BitsPerPixel / 8);
            // Lock gives write access to BackBuffer; the dirty rect marks the whole frame for
            // redraw, and Unlock in finally releases it even when the copy throws.
            tmpVideoImage.Lock();
            try
            {
                pBackBuffer = tmpVideoImage.BackBuffer;

                if (pBackBuffer != IntPtr.Zero && data != IntPtr.Zero)
                {
                    CopyMemory(pBackBuffer, data, len);
                }

                tmpVideoImage.AddDirtyRect(new Int32Rect(0, 0, tmpVideoImage.PixelWidth, tmpVideoImage.PixelHeight));
            }
            catch (Exception exception)
            {
                LogManager.Instance.LogError(String.Format("VideoClient::RenderCallback - there was an exception copying image data: {0}", exception.Message));
            }
            finally
            {
                tmpVideoImage.Unlock();
            }
        }
        #endregion

        #region UpdateVideoState
        /// <summary>
        /// Creates or finds the tile for a track and copies the track's video id and pause type
        /// onto it; display id 0 means the self video.
        /// </summary>
        private void UpdateVideoState(video_client_track_info_t track_def, Profile profile = null)
        {
            bool selfVideo = track_def.display_id == 0;

            VideoImageViewModel currentVideoImage = null;

            if (selfVideo)
            {
                // The self tile is created once and then reused for every later self track.
                if (_myVideoImage == null)
                {
                    MyVideoImage = new VideoImageViewModel(track_def.profile_id, true);
                }

                currentVideoImage = _myVideoImage;
            }
            else if (!_videoImages.TryGetItem(track_def.profile_id, out currentVideoImage))
            {
                // A profile seen for the first time gets a new remote tile added to the keyed
                // collection.
                currentVideoImage = new VideoImageViewModel(track_def.profile_id, false);
                _videoImages.Add(currentVideoImage);
            }

            currentVideoImage.VideoId = track_def.video_id;
            currentVideoImage.PauseType = track_def.pause_type;
            // Names are only set when a matching participant profile was found, so a tile can
            // exist without a name.
            if (profile != null)
            {
                currentVideoImage.DisplayName = profile.DisplayName;
                currentVideoImage.UserName = profile.FullName;
            }
        }
        #endregion

        #region EnsureWindowActivated
        /// <summary>
        /// Shows the video window when popped out and hides it otherwise.
        /// </summary>
        private void EnsureWindowActivated()
        {
            if (_ispoppedOut)
            {
                WindowManager.Instance.ShowWindow(typeof(VideoClientViewModel), this, null, 100, HorizontalPosition.Right, 25, false, true, false);

                // Runs on the UI thread and activates and focuses the window registered under
                // RosterViewModel, but only if it is visible.
                UIRunner.Instance.Invoke(() =>
                {
                    Window videoClientWindow;
                    if (WindowManager.Instance.ActiveWindows.TryGetValue(typeof(RosterViewModel), out videoClientWindow))
                    {
                        if (videoClientWindow.IsVisible)
                        {
                            videoClientWindow.Activate();
                            videoClientWindow.Focus();
                        }
                    }
                });
            }
            else
            {
                WindowManager.Instance.HideWindow(typeof(VideoClientViewModel));
            }
        }
        #endregion

        #region RemoveVideo
        /// <summary>
        /// Track id 0 only clears the self image and keeps the self tile. Other ids drop the remote
        /// tile entirely, unfeaturing it first so it does not stay in _featuredVideos.
        /// </summary>
        private void RemoveVideo(string tileID, int trackID)
        {
            if (trackID == 0)
            {
                if (_myVideoImage != null)
                {
                    _myVideoImage.Image = null;
                }
            }
            else
            {
                VideoImageViewModel video;
                if (_videoImages.TryGetItem(tileID, out video))
                {
                    if (video.IsFeatured)
                    {
                        RemoveFromFeaturedVideos(tileID);
                    }

                    _videoImages.Remove(video);

                    video.Image = null;
                }
            }
        }
        #endregion

        #region AddToFeaturedVideos

        #region AddToFeaturedVideos
        /// <summary>
        /// Adds the new tile first and then evicts the oldest one: with A featured, featuring B
        /// gives [A, B], and A is then removed, which leaves [B].
        /// </summary>
        private void AddToFeaturedVideos(VideoImageViewModel featuredVideo)
        {
            // A null tile, or a tile that is already featured, is ignored, so the same tile never
            // appears twice.
            if (featuredVideo == null || featuredVideo.IsFeatured)
            {
                return;
            }

            _featuredVideos.Add(featuredVideo);
            featuredVideo.IsFeatured = true;

            if (_featuredVideos.Count > 1)
            {
                var firstVideo = _featuredVideos.First();
                RemoveFromFeaturedVideos(firstVideo.ProfileID);
            }

            RaisePropertyChanged(() => InFeaturedMode);
        }
        #endregion

        #region RemoveFromFeaturedVideos
        /// <summary>
        /// Looks the tile up by ProfileID; an id that is not featured changes nothing but still
        /// raises InFeaturedMode.
        /// </summary>
        private void RemoveFromFeaturedVideos(string tileID)
        {
            VideoImageViewModel video = _featuredVideos.FirstOrDefault(v => v.ProfileID == tileID);
            if (video != null)
            {
                _featuredVideos.Remove(video);
                video.IsFeatured = false;
            }

            RaisePropertyChanged(() => InFeaturedMode);
        }
        #endregion

        #region UpdateFeaturedState
        /// <summary>
        /// With one member or fewer there is nothing to feature against, so featured tiles are
        /// cleared.
        /// </summary>
        private void UpdateFeaturedState()
        {
            if (_memberCount <= 1)
            {
                if (_featuredVideos.Count > 0)
                {
                    for (var i = 0; i < _featuredVideos.Count; i++)
                    {
                        RemoveFromFeaturedVideos(_featuredVideos[i].ProfileID);
                    }
                }
            }
        }
        #endregion

        #endregion

        #endregion

        #region INotifyPropertyChanged Members

        #region Rendering, IsTopSelfVideoTile, IsTopGridHeight
        public bool Rendering
        {
            get { return rendering; }
            set { SetValueAndRaiseEvent(ref rendering, value, () => Rendering); }
        }

        /// <summary>
        /// For example, one member with no screen share gives true, two members give false either
        /// way, and three members give true only while a screen is being viewed.
        /// </summary>
        public bool IsTopSelfVideoTile => (_memberCount <= 1 && !_isViewingScreen) || (_memberCount > 2 && _isViewingScreen);

        public bool IsTopGridHeight => _memberCount >= 2 && !_isViewingScreen;

        #endregion

        /// <summary>
        /// Clears the Rendering flag that RenderImage sets before it dispatches each frame.
        /// </summary>
        public void RenderSpinner()
        {
            Rendering = false;
        }

        #endregion

        #region Commands

        #region StopMyVideoCommand, StartMyVideoCommand
        /// <summary>
        /// Each getter returns a new command instance; the action only flips IsViewingVideo on the
        /// roster and does nothing without one.
        /// </summary>
        public ICommand StopMyVideoCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    if (_rosterVM != null)
                    {
                        _rosterVM.IsViewingVideo = false;
                    }
                });
            }
        }

        public ICommand StartMyVideoCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    if (_rosterVM != null)
                    {
                        // Without a camera, the roster's device dialog is shown instead of
                        // starting video.
                        if (_rosterVM.CameraExists())
                        {
                            _rosterVM.IsViewingVideo = true;
                        }
                        else
                        {
                            _rosterVM.ShowNoVideoDevicesInitFailedDialog();
                        }
                    }
                });
            }
        }
        #endregion

        #region PauseVideoCommand, UnPauseVideoCommand
        public ICommand PauseVideoCommand
        {
            get
            {
                return new DelegateCommandWithParam<VideoImageViewModel>(vm =>
                {
                    var callManager = RosterVM?.VideoClient;
                    // Asks the video client to pause this tile's stream locally; nothing happens
                    // when there is no roster or VideoClient.
                    callManager?.SetPause(vm.VideoId, video_client_pause_type_t.VIDEO_CLIENT_LOCAL_PAUSED_BY_USER);
                });
            }
        }

        /// <summary>
        /// AddToFeaturedVideos replaces any tile that is already featured.
        /// </summary>
        public ICommand FeatureVideoCommand
        {
            get
            {
                return new DelegateCommandWithParam<VideoImageViewModel>(video =>
                {
                    if (!video.IsFeatured)
                    {
                        AddToFeaturedVideos(video);
                    }
                });
            }
        }

        public ICommand UnFeatureVideoCommand
        {
            get
            {
                return new DelegateCommandWithParam<VideoImageViewModel>(video =>
                {
                    if (video.IsFeatured)
                    {
                        RemoveFromFeaturedVideos(video.ProfileID);
                    }
                });
            }
        }

        /// <summary>
        /// Clears the pause on this tile's stream through the video client.
        /// </summary>
        public ICommand PlayVideoCommand
        {
            get
            {
                return new DelegateCommandWithParam<VideoImageViewModel>(vm =>
                {
                    var callManager = RosterVM?.VideoClient;
                    callManager?.SetPause(vm.VideoId, video_client_pause_type_t.VIDEO_CLIENT_NO_PAUSE);
                });
            }
        }
        #endregion

        #region UndockVideoViewCommand, DockVideoViewCommand
        /// <summary>
        /// Setting IsPoppedOut shows the window through EnsureWindowActivated; the command does
        /// nothing before Init.
        /// </summary>
        public ICommand UndockVideoViewCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    if (_rosterVM == null)
                    {
                        return;
                    }

                    IsPoppedOut = true;
                });
            }
        }

        public ICommand DockVideoViewCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    if (_rosterVM == null)
                    {
                        return;
                    }

                    IsPoppedOut = false;
                });
            }
        }

        /// <summary>
        /// Minimizes only when a window is registered for this view model type.
        /// </summary>
        public ICommand MinimizeVideoViewCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    Window videoClientWindow;
                    if (WindowManager.Instance.ActiveWindows.TryGetValue(typeof(VideoClientViewModel), out videoClientWindow))
                    {
                        videoClientWindow.WindowState = WindowState.Minimized;
                    }
                });
            }
        }

        /// <summary>
        /// Cancels the window's close so the window stays registered, then runs the normal close
        /// logic, which stops video through the roster.
        /// </summary>
        public ICommand CloseVideoSideBarCommand
        {
            get
            {
                return new DelegateCommandWithParam<CancelEventArgs>(e =>
                {
                    e.Cancel = true; // keep the window available
                    CloseVideoViewCommand.Execute(null);
                });
            }
        }
        #endregion

        #endregion

        #region video_client_callback_methods_t

        #region LogMessage
        /// <summary>
        /// Adds a "VideoClient::" prefix and maps the client's levels to log levels: debug, trace
        /// and info go to info, warning goes to warning, and error and fatal go to error. Any other
        /// level is dropped.
        /// </summary>
        public void LogMessage(VideoClient.video_client_loglevel_t level, String message, IntPtr ctx)
        {
            message = String.Format("VideoClient::{0}", message);

            switch (level)
            {
                case VideoClient.video_client_loglevel_t.VIDEO_CLIENT_LOG_LEVEL_DEBUG:
                case VideoClient.video_client_loglevel_t.VIDEO_CLIENT_LOG_LEVEL_TRACE:
                case VideoClient.video_client_loglevel_t.VIDEO_CLIENT_LOG_LEVEL_INFO:
                    LogManager.Instance.LogInfo(message, false);
                    break;
                case VideoClient.video_client_loglevel_t.VIDEO_CLIENT_LOG_LEVEL_WARNING:
                    LogManager.Instance.LogWarning(message);
                    break;
                case VideoClient.video_client_loglevel_t.VIDEO_CLIENT_LOG_LEVEL_ERROR:
                case VideoClient.video_client_loglevel_t.VIDEO_CLIENT_LOG_LEVEL_FATAL:
                    LogManager.Instance.LogError(message);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Pause/UnPauseAll
        /// <summary>
        /// Marks every tile, self included, as remotely paused, and sets the flag that makes
        /// RenderImage skip all frames.
        /// </summary>
        public void PauseAll()
        {
            pause_all = true;
            if (_myVideoImage != null)
            {
                _myVideoImage.PauseType = video_client_pause_type_t.VIDEO_CLIENT_REMOTE_PAUSED_BY_USER;
            }

            foreach (var videoImage in _videoImages)
            {
                videoImage.PauseType = video_client_pause_type_t.VIDEO_CLIENT_REMOTE_PAUSED_BY_USER;
            }
        }

        /// <summary>
        /// Clears the flag and resets every tile's pause type to no pause.
        /// </summary>
        public void UnPauseAll()
        {
            pause_all = false;
            if (_myVideoImage != null)
            {
                _myVideoImage.PauseType = video_client_pause_type_t.VIDEO_CLIENT_NO_PAUSE;
            }

            foreach (var videoImage in _videoImages)
            {
                videoImage.PauseType = video_client_pause_type_t.VIDEO_CLIENT_NO_PAUSE;
            }
        }
        #endregion

        #region UpdateVideoState
        /// <summary>
        /// Callback entry for track changes. The profile is looked up on the calling thread, and
        /// the tile change is queued to the UI thread with BeginInvoke.
        /// </summary>
        public void UpdateVideoState(video_client_track_info_t track_def, bool shouldReset)
        {
            RosterViewModel rvm = RosterVM;
            if (rvm == null)
            {
                return;
            }

            // Without a meeting, call or participation list, the update is dropped.
            Meeting ib = rvm.CurrentMeeting;
            if (ib == null || ib.Call == null || ib.Call.Participations == null)
            {
                return;
            }

            try
            {
                var participant = ib.Call.Participations.FirstOrDefault(p => p.Profile != null && p.Profile.Id == track_def.profile_id);
                Profile profile = participant == null ? null : participant.Profile;

                UIRunner.Instance.BeginInvoke(() =>
                {
                    // A reset removes the tile for this display id; otherwise the tile is created
                    // or updated.
                    if (shouldReset)
                    {
                        RemoveVideo(track_def.profile_id, track_def.display_id);
                    }
                    else
                    {
                        UpdateVideoState(track_def, profile);
                    }

                    // Counts remote tiles plus the self preview when the roster shows it, so 3
                    // remote tiles with a preview give 4.
                    MemberCount = _videoImages.Count + (rvm.NeedShowPreviewForMyVideo ? 1 : 0);

                    // Runs after MemberCount so that dropping to one member clears featured mode.
                    UpdateFeaturedState();
                });
            }
            catch (Exception exception)
            {
                LogManager.Instance.LogError("An error occurred while updating the video state: ", exception.Message);
            }
        }
        #endregion

        #region RenderImage
        /// <summary>
        /// Callback for each decoded frame; the len argument plays no part in the copy, which
        /// RenderVideo sizes from the bitmap.
        /// </summary>
        public void RenderImage(video_client_track_info_t track_def, IntPtr image_data, uint len, int width, int height)
        {
            if (pause_all==true)
            {
                LogManager.Instance.LogInfo("All videos have been paused, skip rendering... pause_type: ", track_def.pause_type, false);
                return;
            }

            // Display id 0 is the self video; ids above MaxVideoCountSupported are ignored.
            int trackId = track_def.display_id;

            bool pause = track_def.pause_type != video_client_pause_type_t.VIDEO_CLIENT_NO_PAUSE;

            RosterViewModel rvm = RosterVM;
            if (rvm == null ||
                rvm.CurrentMeeting == null ||
                trackId > MaxVideoCountSupported)
            {
                return;
            }
            
            // Paused tracks are skipped before any UI work, so their tile keeps its last frame.
            if (pause)
            {
                LogManager.Instance.LogInfo("Video paused, skip rendering... pause_type: ", track_def.pause_type, false);
                return;
            }

            Rendering = true;


            // Copies the frame on the UI thread at Render priority, waiting up to 250 ms.
            UIRunner.Instance.Invoke(DispatcherPriority.Render, TimeSpan.FromMilliseconds(250), () =>
            {
                try
                {
                    // A self frame can arrive before any state update, so the self tile is created
                    // on demand; a remote frame with no tile is dropped.
                    if (trackId == 0)
                    {
                        if (_myVideoImage == null)
                        {
                            UpdateVideoState(track_def);
                        }
                        RenderVideo(_myVideoImage, image_data, width, height);
                    }
                    else
                    {
                        VideoImageViewModel videoVM = null;
                        if (_videoImages.TryGetItem(track_def.profile_id, out videoVM))
                        {
                            RenderVideo(videoVM, image_data, width, height);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.LogError("Error occurred while updating the video tile: ", ex.Message);
                }
            });
        }
        #endregion

        #endregion Methods

        #region Commands

        #region IsViewingVideo Command
        public ICommand ExitFullScreenCommand
        {
            get
            {
                return new DelegateCommandWithParam<Window>(win =>
                {
                    // Only a maximized window is restored to normal; any other state is left as it
                    // is.
                    if (win.WindowState == WindowState.Maximized)
                    {
                        win.WindowState = WindowState.Normal;
                    }
                });
            }
        }
        #endregion

        #region CloseVideoViewCommand
        public ICommand CloseVideoViewCommand
        {
            get
            {
                return new DelegateCommand(OnCloseVideoView);
            }
        }

        /// <summary>
        /// Marks the close as manual on the roster before stopping video there.
        /// </summary>
        private void OnCloseVideoView()
        {
            if (_rosterVM != null)
            {
                _rosterVM.IsVideoWindowManuallyClosed = true;
                _rosterVM.StopViewingVideo(false);
            }
        }
        #endregion

        #endregion

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sets only the disposed flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }
        #endregion
    }
}
