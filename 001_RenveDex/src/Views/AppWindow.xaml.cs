using MahApps.Metro.Controls;
using System.Windows;
using RenveDex.Managers;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Events;
using System.Windows.Input;
using RenveDex.Helpers;
using System.Windows.Controls;
using RenveDex.CefHandler;
using RenveDex.ViewModels;
using CefSharp.Wpf;

namespace RenveDex.Views {
    /// <summary>
    /// Interaction logic for AppWindow.xaml
    /// </summary>
    public partial class AppWindow : MetroWindow {
        private BrowserHandler mainBrowserHandler;

        public AppWindow() {
            InitializeComponent();

            // The content is chosen once the view model is set: the web app in hybrid mode, the
            // native main view otherwise (it takes the window's view model as its DataContext).
            DataContextChanged += (s, e) => {
                if (!(e.NewValue is AppWindowViewModel) || mainContent.Content != null)
                    return;
                if (UserManager.Instance.IsHybridMode)
                    CreateMainWebView(ConfigManager.AppSettings.ExpressUrl);
                else
                    mainContent.Content = new NativeMainView();
            };
            EventManager.Instance.Register<ReLoadMainWebViewEvent>(this, (evt) => {
                UIRunner.Instance.BeginInvoke(() => mainBrowserHandler?.Reload());
            });
            // Sent from the browser's thread after its render process crashed.
            EventManager.Instance.Register<ReCreateMainWebViewEvent>(this, (evt) => {
                UIRunner.Instance.BeginInvoke(() => {
                    if (mainBrowserHandler != null)
                        CreateMainWebView(evt.Address);
                });
            });

            Closed += (s, e) => EventManager.Instance.UnregisterAll(this);

            //Register an event to open context menu
            EventManager.Instance.Register<OpenWindowsContextMenuEvent>(this, (evt) => {
                OpenContextMenu();
            });
        }


        /// <summary>
        /// Puts a new main web view, joined to the app bridge under the view model's browser ID, in
        /// place of the old one, which is removed from the active browsers and disposed.
        /// </summary>
        private void CreateMainWebView(string address) {
            var vm = DataContext as AppWindowViewModel;
            if (vm == null)
                return;
            if (mainBrowserHandler != null) {
                mainBrowserHandler.Cleanup();
                JSInjectionHelper.RemoveBrowser(vm.HostedBrowserID);
            }
            var browser = new ChromiumWebBrowser();
            mainBrowserHandler = new BrowserHandler(browser, vm.HostedBrowserID, true, new MainBrowserPreKeyHandler());
            browser.Address = address;
            mainContent.Content = browser;
        }

        /// <summary>
        /// Method to open application context menu with keyboard shortcuts
        /// </summary>
        private void OpenContextMenu() {

            // Focus and input run on the UI thread, since the event may be raised from another
            // thread.
            UIRunner.Instance.BeginInvoke(() => {
                mnuFile.Focus();
                WindowsInput.InputSimulator iSim = new WindowsInput.InputSimulator();
                // Alt+Space is the system shortcut for the window menu, so the keystroke is sent
                // to whatever window has focus; mnuFile is focused first so this window receives
                // it.
                iSim.Keyboard.ModifiedKeyStroke(WindowsInput.Native.VirtualKeyCode.MENU, WindowsInput.Native.VirtualKeyCode.SPACE);
            });
        }
    }

}
