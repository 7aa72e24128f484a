using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RenveDex.Controls;
using RenveDex.Converters;

using RenveDex.Managers;
using RenveDex.ViewModels;

namespace RenveDex.Helpers
{
	/// <summary>
	/// Builds and shows modal notification dialogs and the file picker. The shared instance can be
	/// swapped through SetMock.
	/// </summary>
	internal class DialogHelper : IDialogHelper
	{
		#region Singleton

		private static IDialogHelper _instance;
		private static readonly object lockObj = new object();

		public static IDialogHelper Instance
		{
			get
			{
				// Double-checked lock so concurrent first calls share one instance. SetMock and
				// ResetMock write without the lock.
				if( null == _instance )
				{
					lock( lockObj )
					{
						if( null == _instance )
						{
							_instance = new DialogHelper();
						}
					}
				}

				return _instance;
			}
		}
		#endregion


		public static readonly ImageSource ErrorIcon = new BitmapImage( new Uri( "pack://application:,,,/Chime;component/Images/error_icon.png", UriKind.RelativeOrAbsolute ) );
		public static readonly ImageSource InfoIcon = new BitmapImage( new Uri( "pack://application:,,,/Chime;component/Images/info_icon.png", UriKind.RelativeOrAbsolute ) );
		public static readonly ImageSource QuestionIcon = new BitmapImage( new Uri( "pack://application:,,,/Chime;component/Images/question_icon.png", UriKind.RelativeOrAbsolute ) );
		public static readonly ImageSource WarningIcon = new BitmapImage( new Uri( "pack://application:,,,/Chime;component/Images/warning_icon.png", UriKind.RelativeOrAbsolute ) );
		/// <summary>
		/// Empty image for callers that need a non-null icon with nothing shown.
		/// </summary>
		public static readonly ImageSource DummyIcon = new BitmapImage();
		private static readonly IconToImageSourceConverter converter = new IconToImageSourceConverter();

		private ImageSource ConvertIconToImageSource( System.Drawing.Icon icon )
		{
			return (ImageSource)converter.Convert( icon, null, null, null );
		}

		public static void SetMock( IDialogHelper mock )
		{
			_instance = mock;
		}

		public static void ResetMock()
		{
			_instance = null;
		}

		public void ShowDialog( string caption, string description, MessageBoxButton button, Action<MessageBoxResult> action )
		{
			var dialogMessage = new GalaSoft.MvvmLight.Messaging.DialogMessage( description, action )
			{
				Button = button,
				Caption = caption,
			};
			Managers.EventManager.Instance.Send( dialogMessage );
		}

		public void ShowDialogEx( BaseViewModel ownerVm, string title, string header, string maintext, string[] buttons, System.Drawing.Icon icon, Action<int> callback = null, Action<NotificationDialog> dialogCallback = null, int? defaultButtonIndex = null, double buttonWidth = double.NaN, bool topmost = false )
		{
			ShowDialogEx( ownerVm, title, header, maintext, buttons, ConvertIconToImageSource( icon ), callback, dialogCallback, defaultButtonIndex, buttonWidth, topmost );
		}

		/// <summary>
		/// Runs on the UI thread through UIRunner. ShowDialog is modal, so the closure blocks until
		/// the dialog closes.
		/// </summary>
		public void ShowDialogEx( BaseViewModel ownerVm, string title, string header, string maintext, string[] buttons, ImageSource icon, Action<int> callback = null, Action<NotificationDialog> dialogCallback = null, int? defaultButtonIndex = null, double buttonWidth = double.NaN, bool topmost = false )
		{
			UIRunner.Instance.Invoke( System.Windows.Threading.DispatcherPriority.Normal, () =>
			{
				var dialog = new NotificationDialog();
				// A single button becomes the default when none is given, so Enter dismisses it.
				if( !defaultButtonIndex.HasValue && buttons.Length == 1 )
				{
					defaultButtonIndex = 0;
				}

				var ownerTypeName = null != ownerVm ? ownerVm.GetType() : null;
				var ownerWindow = WindowManager.Instance.GetProperOwnerWindow( ownerTypeName );
				dialog.DataContext = new EvmevoCustomDialogContext( () =>
				 {
					 // Guarded because the close action can run after the window is already
					 // closed.
					 if( dialog.IsVisible )
						 dialog.Close();
				 } )
				{
					Title = title,
					Header = header,
					Icon = icon,
					Content = maintext,
					Topmost = topmost,
					Buttons = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(buttons, (name, idx) => { return new EvmevoButton() { Name = name, Index = idx, IsDefault = idx == defaultButtonIndex, Width = buttonWidth }; } ))
				};

				dialog.Closed += ( sender, args ) =>
				{
					if (callback != null)
					{
						// Reads the clicked index from the dialog's own context on close; callback
						// is skipped when null.
						var ctx = (sender as NotificationDialog)?.DataContext as EvmevoCustomDialogContext;
						callback(ctx.ClickedButtonIndex);
					}
				};

				// Lets the caller adjust the dialog before it is owned and shown.
				dialogCallback?.Invoke( dialog );

				try
				{
					if( null != ownerWindow )
					{
						// The owner is activated first so the modal dialog appears in front of it.
						if( !ownerWindow.IsActive )
						{
							ownerWindow.Activate();
						}
						dialog.Owner = ownerWindow;
					}

					dialog.ShowDialog();
				}
				catch( InvalidOperationException ex )
				{
					LogManager.Instance.LogError( $"Exception in ShowDialog for {ownerVm} ({title}:{header}): {ex}" );
				}
			} );
		}

		/// <summary>
		/// Returns null when the user cancels or closes the picker.
		/// </summary>
		public string ShowFileDialog()
		{
			string fileName = null;

			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.FileName = "";
			dlg.DefaultExt = "*.*";
			dlg.Filter = "All Files|*.*|All Picture Files|*.jpg;*.jpeg;*.jpe;*.png;*.bmp;*.tiff;*.gif";

			bool? result = dlg.ShowDialog();
			if( result == true )
			{
				fileName = dlg.FileName;
			}

			return fileName;
		}

		/// <summary>
		/// Builds the same dialog as ShowDialogEx without showing it, and runs on the caller's
		/// thread. Showing it and closing it through closeWindow are left to the caller.
		/// </summary>
		public NotificationDialog PopulateDialog( NotificationDialog dialog, BaseViewModel ownerVm, string title, string header, string maintext, string[] buttons, ImageSource icon, Action<int> callback, Action closeWindow, Action<NotificationDialog> dialogCallback = null, int? defaultButtonIndex = null, double buttonWidth = double.NaN, bool topmost = false )
		{
			if( !defaultButtonIndex.HasValue && buttons.Length == 1 )
			{
				defaultButtonIndex = 0;
			}

			var ownerTypeName = null != ownerVm ? ownerVm.GetType() : null;
			dialog.Owner = WindowManager.Instance.GetProperOwnerWindow( ownerTypeName );
			dialog.DataContext = new EvmevoCustomDialogContext( closeWindow )
			{
				BaseViewModelType = ownerTypeName,
				Title = title,
				Header = header,
				Icon = icon,
				Content = maintext,
				Topmost = topmost,
				Buttons = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(buttons, (name, idx) => { return new EvmevoButton() { Name = name, Index = idx, IsDefault = idx == defaultButtonIndex, Width = buttonWidth }; } ))
			};

			dialog.Closed += ( sender, args ) =>
			{
				if (callback != null)
				{
					var ctx = (sender as NotificationDialog)?.DataContext as EvmevoCustomDialogContext;
					callback(ctx.ClickedButtonIndex);
				}
			};


			dialogCallback?.Invoke( dialog );

			return dialog;
		}
	}
}
