/*
 * Wires a CefSharp browser, either WinForms or WPF, into the hybrid app and reports how its load
 * goes. Outside hybrid mode Init returns at once, and nothing is attached to the browser. In
 * hybrid mode Init enables file-URL access and installs keyboard, lifespan, menu and request
 * handlers. It also registers JavaScript callbacks, choosing them by whether the browser is the
 * app bridge or a meeting browser. For the app bridge, Reload stamps a begin time, OnFrameLoadEnd
 * stamps a did-load time and reports success or failure, and the home-loaded event reports time to
 * the home view; every metric carries this instance's navigation GUID. After each frame load,
 * script injection and a probe of the bridge run on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.ViewModels;
using CefSharp;
using CefSharp.WinForms;

namespace RenveDex.CefHandler
{
    /// <summary>
    /// One instance per browser. The browser's event subscriptions point back here, so Cleanup
    /// detaches them when the browser is torn down.
    /// </summary>
    public class BrowserHandler
    {
        private readonly IWebBrowser _browser;
        private readonly IPreKeyHandler preKeyHandler;
        /// <summary>
        /// A new GUID for each handler instance. SendMetrics adds it to every event, so all metrics
        /// from one browser can be grouped.
        /// </summary>
        private readonly string navigationId;
        /// <summary>
        /// DateTime.MinValue means no load is being timed. Durations are computed only while the
        /// begin time is later than this.
        /// </summary>
        private DateTime _expressBeginLoadTime = DateTime.MinValue;
        private DateTime _expressDidLoadTime = DateTime.MinValue;

        /// <summary>
        /// Properties are assigned before Init runs, because Init branches on IsAppBridge.
        /// </summary>
        public BrowserHandler(IWebBrowser browser, string browserID, bool isAppBridge, IPreKeyHandler preKeyHandler)
        {
            this._browser = browser;
            this.navigationId = Guid.NewGuid().ToString();
            this.BrowserID = browserID;
            this.IsAppBridge = isAppBridge;
            this.preKeyHandler = preKeyHandler;
            this.Init(preKeyHandler);
        }

        public bool IsAppBridge { get; private set; }
        public string BrowserID { get; private set; }

        private void Init(IPreKeyHandler preKeyHandler)
        {
            // Non-hybrid mode leaves the browser's settings, handlers and events untouched.
            if (!UserManager.Instance.IsHybridMode)
                return;

            // WinForms browsers get a CEF KeyboardHandler, and WPF browsers get a PreviewKeyDown
            // hook. Both routes end in the same IPreKeyHandler methods.
            var chromiumBrowser = _browser as ChromiumWebBrowser;
            if (chromiumBrowser != null)
            {
                // Lets pages loaded from file URLs read other file URLs and reach any origin.
                chromiumBrowser.BrowserSettings.FileAccessFromFileUrls = CefState.Enabled;
                chromiumBrowser.BrowserSettings.UniversalAccessFromFileUrls = CefState.Enabled;
                _browser.KeyboardHandler = new KeyboardHandler(preKeyHandler);
            }
            else
            {
                var wpfBrowser = _browser as CefSharp.Wpf.ChromiumWebBrowser;

                if (wpfBrowser != null)
                {
                    wpfBrowser.BrowserSettings.FileAccessFromFileUrls = CefState.Enabled;
                    wpfBrowser.BrowserSettings.UniversalAccessFromFileUrls = CefState.Enabled;
                    wpfBrowser.PreviewKeyDown += WpfBrowser_PreviewKeyDown;
                }
            }
            // These subscriptions and handlers are common to both kinds of browser.
            _browser.LoadError += OnLoadError;
            _browser.LoadingStateChanged += BrowserLoadingStateChanged;
            _browser.LifeSpanHandler = new LifespanHandler();
            _browser.MenuHandler = new CustomMenuHandler();
            _browser.FrameLoadEnd += OnFrameLoadEnd;
            
            JsCallbackHelper.RegisterBrowserSharedCallbacks(_browser);
            
            // The request handler and the callback set differ by role. Only the app bridge emits
            // ExpressWebviewCreated.
            if (IsAppBridge)
            {
                _browser.RequestHandler = new MainBrowserRequestHandler();
                JsCallbackHelper.RegisterMainBrowserCallbacks(_browser);
                this.SendMetrics(MetricsManagerEventType.ExpressWebviewCreated);
            }
            else
            {
                _browser.RequestHandler = new MeetingBrowserRequestHandler();
                JsCallbackHelper.RegisterMeetingBrowserCallbacks(_browser);
            }
        }

        /// <summary>
        /// Passing true reloads while bypassing the cache. For the app bridge this also starts a
        /// new timing cycle.
        /// </summary>
        public void Reload()
        {
            LogManager.Instance.LogInfo("BrowserHandler:: bypass cache to reload view");
            _browser.Reload(true);
            if (this.IsAppBridge)
            {
                // A one-shot subscription. It is removed either by OnExpressHomeLoadedEvent or by
                // SendExpressFailToLoadMetric, whichever comes first.
                EventManager.Instance.Register<BrowserHomeLoadedEvent>(this, (BrowserHomeLoadedEvent evt) =>
                {
                    this.OnExpressHomeLoadedEvent(evt);                    
                });
                // The reset clears any did-load stamp left from an earlier load, so the new cycle
                // starts clean.
                this.ResetExpressLoadTime();
                this._expressBeginLoadTime = DateTime.UtcNow;
                this.SendMetrics(MetricsManagerEventType.ExpressWebviewDidStartLoadExpress);
            }
        }

        /// <summary>
        /// Reports two durations measured from the same moment. Example: begin at 0 ms, frame load
        /// at 800 ms and home view at 1200 ms give 1200 and 400. Timings are reset afterwards.
        /// </summary>
        private void OnExpressHomeLoadedEvent(BrowserHomeLoadedEvent evt)
        {
            if (this.IsAppBridge)
            {
                EventManager.Instance.Unregister<BrowserHomeLoadedEvent>(this);
                if (this._expressBeginLoadTime > DateTime.MinValue)
                {
                    var beginLoadToShowHomeView = (DateTime.UtcNow - this._expressBeginLoadTime).TotalMilliseconds;
                    var didLoadToShowHomeView = (DateTime.UtcNow - this._expressDidLoadTime).TotalMilliseconds;
                    this.SendMetrics(MetricsManagerEventType.ExpressWebviewDidShowHomeView, null, new List<KeyValuePair<string, double>> {
                        new KeyValuePair<string, double>("TimeFromBeginLoadToShowHomeView", beginLoadToShowHomeView),
                        new KeyValuePair<string, double>("TimeFromDidLoadToShowHomeView", didLoadToShowHomeView)
                    });
                }
                this.ResetExpressLoadTime();
            }
        }

        /// <summary>
        /// Unregistering first stops a later home-loaded event from reporting success after this
        /// failure. The elapsed time is read before the reset clears the begin stamp.
        /// </summary>
        private void SendExpressFailToLoadMetric(string error)
        {
            EventManager.Instance.Unregister<BrowserHomeLoadedEvent>(this);
            var timeFromBeginLoadToFail = (DateTime.UtcNow - this._expressBeginLoadTime).TotalMilliseconds;
            this.ResetExpressLoadTime();
            this.SendMetrics(MetricsManagerEventType.ExpressWebviewDidFailToLoadExpress, new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("FailErrorDescription", error) }, new List<KeyValuePair<string, double>> { new KeyValuePair<string, double>("TimeFromBeginLoadToFail", timeFromBeginLoadToFail) });
        }

        private void ResetExpressLoadTime()
        {
            this._expressBeginLoadTime = DateTime.MinValue;
            this._expressDidLoadTime = DateTime.MinValue;
        }

        /// <summary>
        /// A null attribute list is replaced with a new one. Otherwise the caller's list itself
        /// gets the NavigationID entry appended. The metrics list is passed through as given, null
        /// included.
        /// </summary>
        private void SendMetrics(MetricsManagerEventType eventType, List<KeyValuePair<string, string>> attributes = null, List<KeyValuePair<string, double>> metrics = null)
        {
            attributes = attributes ?? new List<KeyValuePair<string, string>>();
            attributes.Add(new KeyValuePair<string, string>("NavigationID", this.navigationId));
            MetricsManager.Instance.SendCustomEvent(eventType, attributes, metrics);
        }

        private void BrowserLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            LogManager.Instance.LogInfo("BrowserLoadingStateChanged:: Browser loading state updated to ", e.IsLoading.ToString());
        }

        /// <summary>
        /// WPF path: the checks run in the same order as in KeyboardHandler, so Ctrl+Shift+Alt goes
        /// to HandleCtrlShift. The WPF key is converted to a Win32 virtual-key code so the shared
        /// constants match. Shift alone, or no modifier, is never handled.
        /// </summary>
        private void WpfBrowser_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var modifiers = e.KeyboardDevice.Modifiers;
            bool isControl = (modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control;
            bool isShift = (modifiers & System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.Shift;
            bool isAlt = (modifiers & System.Windows.Input.ModifierKeys.Alt) == System.Windows.Input.ModifierKeys.Alt;
            if (isControl && isShift)
            {
                e.Handled = preKeyHandler.HandleCtrlShift(System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.Key));
            }
            else if (isControl && isAlt)
            {
                e.Handled = preKeyHandler.HandleCtrlAlt(System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.Key));
            }
            else if (isControl)
            {
                e.Handled = preKeyHandler.HandleCtrl(System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.Key));
            }
            else if (isAlt)
            {
                e.Handled = preKeyHandler.HandleAlt(System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.Key));
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Focus is skipped until CEF has created the underlying browser.
        /// </summary>
        public void Focus()
        {
            if (_browser != null && _browser.IsBrowserInitialized)
            {
                _browser.Focus();
            }
        }

        /// <summary>
        /// Detaches FrameLoadEnd, LoadingStateChanged and the WPF key hook.
        /// </summary>
        public void Cleanup()
        {
            _browser.FrameLoadEnd -= OnFrameLoadEnd;
            _browser.LoadingStateChanged -= BrowserLoadingStateChanged;
            var wpfBrowser = _browser as CefSharp.Wpf.ChromiumWebBrowser;
            if (wpfBrowser != null)
            {
                wpfBrowser.PreviewKeyDown -= WpfBrowser_PreviewKeyDown;
            }
        }

        /// <summary>
        /// For the app bridge, a status below 200 or above 300 counts as failure. For example, 404
        /// fails while 200 passes. A failure returns before injection, so no
        /// BrowserFrameLoadEndEvent is sent.
        /// </summary>
        private void OnFrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            LogManager.Instance.LogInfo(string.Format("OnFrameLoadEnd:: HttpStatusCode = {0}, IsAppBridge = {1}", e.HttpStatusCode, IsAppBridge));
            if (this.IsAppBridge)
            {
                this._expressDidLoadTime = DateTime.UtcNow;
                if (e.HttpStatusCode < 200 || e.HttpStatusCode > 300)
                {
                    var error = "OnFrameLoadEnd:: hybrid app bridge has error, http status code = " + e.HttpStatusCode;
                    LogManager.Instance.LogError(error);
                    //cancel status code -3 (ERR_ABORTED, https://src.chromium.org/svn/trunk/src/net/base/net_error_list.h) 
                    //to avoid showing the error view when loading the express iframe intendedly changes the location to the chime app
                    if (e.HttpStatusCode != -3)
                    {
                        this.SendExpressFailToLoadMetric(error);
                        EventManager.Instance.Send(new HybridAppLoadingErrorEvent { IsBridgeMissing = true });
                    }
                    return;
                }
                else
                {
                    // ExpressWebviewDidLoadExpress is sent only while Reload has a timing cycle
                    // running.
                    if (this._expressBeginLoadTime > DateTime.MinValue)
                    {
                        var timeFromBeginLoadToLoad = (DateTime.UtcNow - this._expressBeginLoadTime).TotalMilliseconds;
                        this.SendMetrics(MetricsManagerEventType.ExpressWebviewDidLoadExpress, null, new List<KeyValuePair<string, double>> { new KeyValuePair<string, double>("TimeFromBeginLoadToLoad", timeFromBeginLoadToLoad) });
                    }
                }
            }

            // Injection runs before the event is sent, so listeners of BrowserFrameLoadEndEvent
            // see the injected scripts.
            UIRunner.Instance.BeginInvoke(() =>
            {
                //Inject javascript code into native client
                JSInjectionHelper.OnBrowserReady(this.BrowserID, _browser, this.IsAppBridge);
                
                // Raise event after finishing injection
                EventManager.Instance.Send<BrowserFrameLoadEndEvent>(new BrowserFrameLoadEndEvent(this.BrowserID));
                if (IsAppBridge)
                {
                    LogManager.Instance.LogInfo("OnFrameLoadEnd:: testing hybrid app bridge");
                    // Probes the bridge by sending an Unknown-type push message with an empty
                    // payload. A successful result means the page answered.
                    JSInjectionHelper.EvaluateSendPushmessage(MessageType.Unknown, string.Empty)
                        .ContinueWith(jsResponse => 
                        {
                            if((jsResponse != null) && jsResponse.Result.Success)
                            {
                                LogManager.Instance.LogInfo("OnFrameLoadEnd:: Hybrid app bridge exists");
                                // ContinueWith may run off the UI thread, so Focus is marshalled
                                // back to it.
                                UIRunner.Instance.BeginInvoke(() => 
                                {
                                    Focus();
                                });
                            }
                            else
                            {
                                var error = "OnFrameLoadEnd:: Hybrid app bridge does not exist";
                                LogManager.Instance.LogError(error);
                                EventManager.Instance.Send(new HybridAppLoadingErrorEvent { IsBridgeMissing = true });
                                this.SendExpressFailToLoadMetric(error);
                            }
                        });
                }
            });
        }

        /// <summary>
        /// Meeting browsers only log load errors. The app bridge sends HybridAppLoadingErrorEvent
        /// without IsBridgeMissing, unlike the frame-level failures above.
        /// </summary>
        private void OnLoadError(object sender, LoadErrorEventArgs e)
        {
            //cancel error code -3 (ERR_ABORTED, https://src.chromium.org/svn/trunk/src/net/base/net_error_list.h) 
            //to avoid showing the error view when loading the express iframe intendedly changes the location to the chime app
            LogManager.Instance.LogError(string.Format("BrowserHandler::OnLoadError:: Hybrid app loading status, code: {0} - error: {1} - Failed URL: {2}",
                e.ErrorCode, e.ErrorText, e.FailedUrl));
            if (IsAppBridge && e.ErrorCode != CefErrorCode.Aborted)
            {  
                EventManager.Instance.Send(new HybridAppLoadingErrorEvent());
            }
        }
    }
}
