using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RenveDex.Behaviors;
using RenveDex.Controls;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Screen;

namespace RenveDex.ViewModels
{
    public class ScreenClientViewModel : BaseViewModel, IDisposable
    {
        RosterViewModel _rosterVM = null;
        public RosterViewModel RosterVM
        {
            get
            {
                return _rosterVM;
            }
            set
            {
                _rosterVM = value;
            }
        }

        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);
        private const int DEFWIDTH = 800;
        private const int DEFHEIGHT = 450;

        private bool disposed = false;
        private WindowState winState = System.Windows.WindowState.Normal;

        private bool presenting = false;
        private double height = DEFHEIGHT;
        private bool isRequestingControl;
        private bool isControlling;
        private Object requestingControlLock = new Object();
        private readonly Object controllingLock = new Object();
        private double width = DEFWIDTH;
        private string presenter = string.Empty;
        private bool rendering = false;
        private WindowStyle winStyle = System.Windows.WindowStyle.SingleBorderWindow;
        private ResizeMode resizeMode = System.Windows.ResizeMode.CanResize;
        private WriteableBitmap _image;
        private Action<double, double> imageSizeAction;
        private bool showPaused = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public ScreenClientViewModel()
        {
            ExitFullScreenCommand = new DelegateCommand(ExitFullScreen);
            IncreaseScaleCommand = new DelegateCommand(OnIncreaseScale);
            DecreaseScaleCommand = new DelegateCommand(OnDecreaseScale);
            // Runs after ScreenWindowBehavior on closing, so viewing is stopped once.
            WindowClosingCommand = new DelegateCommand(OnCloseScreenView, () => RosterVM != null && RosterVM.IsViewing);
        }

        /// <summary>
        /// Set initial properties
        /// </summary>
        /// <param name="rosterVM">Presenter roster view model</param>
        /// <param name="presenting">Is me presenting</param>
        public virtual void SetProperties(RosterViewModel rosterVM, bool presenting)
        {
            this.presenting = presenting;
            RosterVM = rosterVM;
            // Stays empty when nobody is presenting. The rosterVM passed in must not be null.
            Presenter = RosterVM.SomeonePresenting == null ? string.Empty : RosterVM.SomeonePresenting.FullName;
            // The roster ends the session it shows here; control requests end with it.
            RenveDex.Managers.EventManager.Instance.Register<StopScreenSessionReceiverEvent>(this, arg =>
            {
                this.IsControlling = false;
                this.IsRequestingControl = false;
                RenveDex.Managers.EventManager.Instance.Unregister<StopScreenSessionReceiverEvent>(this);
            });
        }

        /// <summary>
        /// Visible when I am requesting control
        /// </summary>
        public bool IsRequestingControl
        {
            get
            {
                return isRequestingControl;
            }
            set
            {
                // Both properties use their own lock object, so the two flags are updated under
                // separate locks.
                SetValueAndRaiseEvent<bool>(ref isRequestingControl, value, () => IsRequestingControl, requestingControlLock);
                isRequestingControl = value;
            }
        }

        /// <summary>
        /// Visible when I am controlling another screen
        /// </summary>
        public bool IsControlling
        {
            get
            {
                return isControlling;
            }
            set
            {
                SetValueAndRaiseEvent<bool>(ref isControlling, value, () => IsControlling, controllingLock);
                isControlling = value;
                // The zoom border's remoting flag follows RosterVM.IsControlled when a roster is
                // set, and only falls back to this view's own flag when there is none.
                if (PanAndZoomBorder.zoomborder != null)
                {
                    if (RosterVM != null)
                    {
                        PanAndZoomBorder.zoomborder.IsRemoting = RosterVM.IsControlled;
                    }
                    else
                    {
                        PanAndZoomBorder.zoomborder.IsRemoting = isControlling;
                    }
                }
            }
        }

        /// <summary>
        /// View height
        /// </summary>
        public double ViewerHeight
        {
            get
            {
                return height;
            }
            set
            {
                SetValueAndRaiseEvent<double>(ref height, value, () => ViewerHeight);
            }
        }

        /// <summary>
        /// View width
        /// </summary>
        public double ViewerWidth
        {
            get
            {
                return width;
            }
            set
            {
                SetValueAndRaiseEvent<double>(ref width, value, () => ViewerWidth);
            }
        }

        /// <summary>
        /// Current presenter's name
        /// </summary>
        public string Presenter
        {
            get
            {
                return presenter;
            }
            set
            {
                SetValueAndRaiseEvent<string>(ref presenter, value, () => Presenter);
            }
        }

        /// <summary>
        /// True when view is being rendered
        /// </summary>
        public bool Rendering
        {
            get
            {
                return rendering;
            }
            set
            {
                SetValueAndRaiseEvent<bool>(ref rendering, value, () => Rendering);
            }
        }

        /// <summary>
        /// Which full screen state is view window in
        /// </summary>
        public WindowState WinState
        {
            get
            {
                return winState;
            }
            // The value passed in is never stored and no change is raised for WinState. Setting it
            // only updates the style, resize mode and view size.
            set
            {
                if (value == WindowState.Maximized)
                {
                    // Full screen takes the primary screen's size, whichever monitor the window is
                    // on.
                    this.ViewerWidth = SystemParameters.PrimaryScreenWidth;
                    this.ViewerHeight = SystemParameters.PrimaryScreenHeight;
                    this.WinStyle = System.Windows.WindowStyle.None;
                    this.ResizeMode = System.Windows.ResizeMode.NoResize;
                }
                else
                {
                    this.WinStyle = System.Windows.WindowStyle.SingleBorderWindow;
                    this.ResizeMode = System.Windows.ResizeMode.CanResize;
                    // Leaving full screen always restores the default 800 x 450 view, not the size
                    // the window had before.
                    this.ViewerWidth = DEFWIDTH;
                    this.ViewerHeight = DEFHEIGHT;
                }
            }
        }

        public WindowStyle WinStyle
        {
            get
            {
                return winStyle;
            }
            set
            {
                SetValueAndRaiseEvent<WindowStyle>(ref winStyle, value, () => WinStyle);
            }
        }

        public ResizeMode ResizeMode
        {
            get
            {
                return resizeMode;
            }
            set
            {
                SetValueAndRaiseEvent<ResizeMode>(ref resizeMode, value, () => ResizeMode);
            }
        }

        private void ExitFullScreen()
        {
            WinState = System.Windows.WindowState.Normal;
        }

        public ICommand ExitFullScreenCommand { get; private set; }

        public ICommand WindowClosingCommand { get; private set; }

        public ICommand IncreaseScaleCommand { get; private set; }

        private void OnIncreaseScale()
        {
            if (PanAndZoomBorder.zoomborder != null)
            {
                PanAndZoomBorder.zoomborder.IncreaseScale();
            }
        }

        public ICommand DecreaseScaleCommand { get; private set; }

        private void OnDecreaseScale()
        {
            if (PanAndZoomBorder.zoomborder != null)
            {
                PanAndZoomBorder.zoomborder.DecreaseScale();
            }
        }

        /// <summary>
        /// Cancels requesting control of another screen
        /// </summary>
        public ICommand CancelRequestControlClicked
        {
            // A new command object is created on each read, so bindings that read this more than
            // once get different instances.
            get
            {
                return new DelegateCommand(CancelRequestControl, CanExecute);
            }
        }

        /// <summary>
        /// Cancels controlling a remote screen
        /// </summary>
        public ICommand CancelControlClicked
        {
            get
            {
                return new DelegateCommand(CancelControl, CanExecute);
            }
        }

        /// <summary>
        /// Helper to call roster VM methods
        /// </summary>
        private void CancelRequestControl()
        {
            // This clears both the requesting and controlling flags. CancelControl below leaves
            // those flags for the roster to update.
            RosterVM.CancelRequestControl();
            this.IsControlling = false;
            this.IsRequestingControl = false;
        }

        /// <summary>
        /// Helper to call roster VM methods
        /// </summary>
        private void CancelControl()
        {
            RosterVM.CancelControl();
        }

        private bool CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Handles window events from the ScreenWindowBehavior class
        /// </summary>
        /// <param name="wEvent">Event type</param>
        /// <param name="arg">Event parameters</param>
        public void handleWindowEvent(ScreenWindowBehavior.ScreenWindowBehaviorEvent wEvent, Object arg)
        {
            switch (wEvent)
            {
                case ScreenWindowBehavior.ScreenWindowBehaviorEvent.EventWindowClosing:
                    // Closing the window and the close command clear the same state. This path
                    // assumes RosterVM is set, while OnCloseScreenView checks it for null.
                    RosterVM.IsViewing = false;
                    this.IsControlling = false;
                    this.IsRequestingControl = false;
                    // This view stops receiving stop-session events once its window closes.
                    RenveDex.Managers.EventManager.Instance.Unregister<StopScreenSessionReceiverEvent>(this);
                    break;

                case ScreenWindowBehavior.ScreenWindowBehaviorEvent.EventWindowResized:
                    // The argument is expected to be a double array of width and height. The
                    // fields are written directly, so no change is raised for ViewerWidth or
                    // ViewerHeight.
                    double[] s = (double[])arg;
                    width = s[0];
                    height = s[1];
                    break;
            }
        }

        /// <summary>
        /// Command to close the view from UI
        /// </summary>
        public ICommand CloseScreenViewCommand
        {
            get
            {
                return new DelegateCommand(OnCloseScreenView);
            }
        }

        /// <summary>
        /// Helper to ensure state is correct after closing view
        /// </summary>
        private void OnCloseScreenView()
        {
            if (RosterVM != null)
            {
                RosterVM.IsViewing = false;
            }
            this.IsControlling = false;
            this.IsRequestingControl = false;
            RenveDex.Managers.EventManager.Instance.Unregister<StopScreenSessionReceiverEvent>(this);
        }

        public void ResetScreenShareImage()
        {
            LogManager.Instance.LogInfo("scvm:: reset screen share image");
            this.Image = null;
        }

        /// <summary>
        /// The image currently being displayed. If showing a large image, image number of bytes
        /// are copied to this image each iteration. Image changes according to client rendered resolution.
        /// </summary>
        public WriteableBitmap Image
        {
            get
            {
                return _image;
            }
            set
            {
                if(_image != null)
                {
                    _image = null;
                }

                _image = value;
                RaisePropertyChanged(() => Image);
            }
        }
        /// <summary>
        /// Clean up entire state
        /// </summary>
        public void Cleanup()
        {
            // The fields are reset directly, with no change notifications, so bound views keep
            // their old values until the next set. WinState and ResizeMode are not touched here.
            imageSizeAction = null;
            this.ResetScreenShareImage();
            isRequestingControl = false;
            presenting = false;
            isControlling = false;
            height = DEFHEIGHT;
            width = DEFWIDTH;
            presenter = string.Empty;
            rendering = false;
            winStyle = System.Windows.WindowStyle.SingleBorderWindow;
            showPaused = false;
        }

        /// <summary>
        /// Action to execute upon when image size is updated
        /// </summary>
        /// <param name="imageSizeAction">image size update action handler</param>
        public void setImageSizeAction(Action<double, double> imageSizeAction)
        {
            this.imageSizeAction = imageSizeAction;
        }

        /// <summary>
        /// Constructs the Image object sent to client for display
        /// </summary>
        /// <param name="w">width of inbound image</param>
        /// <param name="h">height of inbound image</param>
        private void initImage(int w, int h)
        {
            // The bitmap uses 96 DPI, so one image pixel maps to one device-independent unit. The
            // listener is told the new size after Image has been replaced.
            Image = new WriteableBitmap(w, h, 96, 96, PixelFormats.Pbgra32, null);
            if (imageSizeAction != null)
            {
                imageSizeAction(w, h);
            }
        }

        /// <summary>
        /// Helper method returns with, height from this object's Image or else 0,0
        /// </summary>
        /// <param name="pixelWidth">image width</param>
        /// <param name="pixelHeight">image height</param>
        public void GetImagePixelWidthAndHeight(out int pixelWidth, out int pixelHeight)
        {
            // A local copy is taken so both sizes come from one bitmap, even if Image is replaced
            // in between. With no image, both sizes are 0.
            WriteableBitmap _image = this.Image;
            if (_image != null)
            {
                pixelWidth = _image.PixelWidth;
                pixelHeight = _image.PixelHeight;
            }
            else
            {
                pixelWidth = 0;
                pixelHeight = 0;
                LogManager.Instance.LogError("Scvm:: GetImagePixelWidthAndHeight, no image");
            }
        }

        public bool ShowPaused
        {
            get
            {
                return this.showPaused;
            }
            set
            {
                SetValueAndRaiseEvent<bool>(ref this.showPaused, value, () => ShowPaused);
            }
        }

        /// <summary>
        /// This event fires when an image is available from a remote client. On the UI thread the bitmap is
        /// recreated when the image size changes, and the image bytes are copied into its back buffer.
        /// </summary>
        public void RenderImage(IntPtr screenClientImage)
        {
            // Frames that arrive while paused are dropped, not queued, so the view keeps showing
            // the last frame drawn until pausing is turned off.
            if(ShowPaused)
            {
                return; // user said dont draw
            }
            // A null pointer leaves sci at its default values, so width and height are zero and
            // nothing is drawn.
            ScreenClientImage sci = new ScreenClientImage();
            if (screenClientImage != IntPtr.Zero)
            {
                sci = (ScreenClientImage)Marshal.PtrToStructure(screenClientImage, typeof(ScreenClientImage));
            }
            Rendering = true;
            IntPtr pBackBuffer = IntPtr.Zero;

            // The bitmap is read before the UI hop; the size check inside compares it against the
            // incoming frame and swaps in a new one if they differ.
            WriteableBitmap bmp = this.Image;
            UIRunner.Instance.Invoke(() =>
            {
                if (sci.width <= 0 || sci.height <= 0)
                {
                    return;
                }
                // The bitmap is rebuilt on the first frame and on every change in resolution, so
                // the back buffer always matches the copy size computed below.
                if ((bmp == null)
                   || (bmp.PixelWidth != sci.width)
                   || (bmp.PixelHeight != sci.height))
                {
                    LogManager.Instance.LogInfo("Render w: " + sci.width + "h: " + sci.height);
                    initImage(sci.width, sci.height);
                    bmp = this.Image;
                }

                bmp.Lock();
                try
                {
                    pBackBuffer = bmp.BackBuffer;
                    if (pBackBuffer != IntPtr.Zero)
                    {
                        // Four bytes per pixel matches Pbgra32 with no row padding. For example,
                        // 1280 x 720 gives 3,686,400 bytes. sci.buf must hold at least this many
                        // bytes.
                        int writes = sci.width * sci.height * 4;
                        CopyMemory(pBackBuffer, sci.buf, writes);
                    }

                    // The whole frame is marked dirty, because every frame overwrites the full
                    // buffer.
                    bmp.AddDirtyRect(new Int32Rect(0, 0, sci.width, sci.height));

                }
                catch (Exception e)
                {
                    LogManager.Instance.LogError(string.Format("ScreenClient::RenderCallback - there was an exception copying image data: {0}", e.Message));
                }
                finally
                {
                    // Unlock runs even when the copy throws, so the bitmap is not left locked for
                    // the rest of the session.
                    bmp.Unlock();
                }
            });
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unmanaged release and close
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the roster's viewing flag is released here; events and the image are left as
            // they are. Calling Dispose again does nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    if (RosterVM != null)
                    {
                        RosterVM.IsViewing = false;
                    }
                }
                disposed = true;
            }
        }

    }
}
