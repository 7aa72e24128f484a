// Stand-in for the CefSharp WinForms browser control: a plain control with the members this project calls. No
// browser is created and nothing is rendered, so IsBrowserInitialized stays false, GetBrowser() returns null and
// the browser events are never raised.
using System;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public ChromiumWebBrowser(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }
        public bool IsBrowserInitialized => false;
        public BrowserSettings BrowserSettings { get; set; } = new BrowserSettings();
        public IKeyboardHandler KeyboardHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public IBrowser GetBrowser() => null;
    }
}
