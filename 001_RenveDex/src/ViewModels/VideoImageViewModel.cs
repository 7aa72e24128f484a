/*
 * Holds one participant's video frame and pause state for display. IsStreaming, ShowPaused and
 * PausedByBadNetwork are derived from the image and the pause type. For that reason, the Image and
 * PauseType setters also raise change notifications for them.
 */
using System;
using System.Windows.Media.Imaging;
using RenveDex.Video;
using System.Linq.Expressions;

namespace RenveDex.ViewModels
{
	public class VideoImageViewModel : BaseViewModel
	{
		public VideoImageViewModel(String profileID, bool isCurrentUser = false)
		{
			ProfileID = profileID;
			// VideoId starts at 0 and can be changed later through its public setter.
			VideoId = 0;
			IsCurrentUser = isCurrentUser;
		}

		private WriteableBitmap _image;

		public WriteableBitmap Image
		{
			get { return _image; }
			set
			{
				if (_image != null)
				{
					_image = null;
				}
				_image = value;
				RaisePropertyChanged(() => Image);
				RaisePropertyChanged(() => IsStreaming);
			}
		}

		private string _userName;

		public string UserName
		{
			get { return _userName; }
			set { SetValueAndRaiseEvent(ref _userName, value, () => UserName); }
		}

		private string _displayName;

		public string DisplayName
		{
			get { return _displayName; }
			set { SetValueAndRaiseEvent(ref _displayName, value, () => DisplayName); }
		}

		public uint VideoId { get; set; }

		public String ProfileID { get; private set; }

		public bool IsCurrentUser { get; private set; }

		private video_client_pause_type_t _pauseType;

		public bool ShowPaused
		{
			get { return _pauseType != video_client_pause_type_t.VIDEO_CLIENT_NO_PAUSE; }
		}

		public bool PausedByBadNetwork
		{
			get
			{
				// Only the two bad-network pause types count here. Other pause types still set
				// ShowPaused but not this property.
				return (_pauseType == video_client_pause_type_t.VIDEO_CLIENT_LOCAL_PAUSED_BY_BAD_NETWORKING ||
						_pauseType == video_client_pause_type_t.VIDEO_CLIENT_REMOTE_PAUSED_BY_LOCAL_BAD_NETWORK);
			}
		}

		public bool IsStreaming
		{
			// Streaming needs both a frame and no pause, so a frame kept while paused does not
			// count.
			get { return _image != null && _pauseType == video_client_pause_type_t.VIDEO_CLIENT_NO_PAUSE; }
		}

		public video_client_pause_type_t PauseType
		{
			get { return _pauseType; }
			set
			{
				// Returning on an unchanged value avoids raising the four notifications again.
				if (value == _pauseType)
				{
					return;
				}
				_pauseType = value;
				RaisePropertyChanged(() => PauseType);
				RaisePropertyChanged(() => IsStreaming);
				RaisePropertyChanged(() => ShowPaused);
				RaisePropertyChanged(() => PausedByBadNetwork);
			}
		}

		private bool _isFeatured;

		public bool IsFeatured
		{
			get { return _isFeatured; }
			set
			{
				_isFeatured = value;
				RaisePropertyChanged(() => IsFeatured);
			}
		}
	}
}
