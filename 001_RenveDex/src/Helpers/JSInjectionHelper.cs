/*
 * Runs JavaScript in CefSharp browsers kept in a static map from browser ID to browser, which
 * OnBrowserReady fills and RemoveBrowser and RemoveAllBrowsers empty. One browser can be marked
 * default. The public EvaluateScriptAsync sends to it when one is set and otherwise queues the
 * script; marking a default drains that queue in order. The private EvaluateScriptAsync looks the
 * browser up by ID and retries after a fixed delay when the browser is missing, gives no response
 * or reports a failed script. The Evaluate* wrappers only build a script, escaping string
 * arguments as single-quoted JavaScript literals, and choose either the default or a given
 * browser.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CefSharp;

using RenveDex.Managers;
using RenveDex.Models;
using Newtonsoft.Json;


namespace RenveDex.Helpers
{
    public class JSInjectionHelper
    {
        /// <summary>
        /// Returned whenever no script could be run or it was only queued. Success is false, and
        /// the same instance is handed to every such caller.
        /// </summary>
        private static readonly JavascriptResponse _defaultResponse = new JavascriptResponse()
        {
            Message = "Default script response",
            Success = false
        };

        /// <summary>
        /// Maps browser ID to browser. Every per-browser method looks its browser up here, and a
        /// missing ID is treated as no browser.
        /// </summary>
        private static readonly Dictionary<string, IWebBrowser> _activeBrowsers = new Dictionary<string, IWebBrowser>();
        /// <summary>
        /// Holds scripts meant for the default browser that arrive before one is set, in arrival
        /// order. OnBrowserReady drains it when a default is registered.
        /// </summary>
        private static readonly ConcurrentQueue<string> _pendingDefaultBrowserMessages = new ConcurrentQueue<string>();
        /// <summary>
        /// Null until a browser is registered as default; the lock guards its write and
        /// IsBrowserReady's read. RemoveBrowser does not clear it, so after the default browser is
        /// removed IsBrowserReady still returns true and scripts go to the retry path instead of
        /// the queue.
        /// </summary>
        private static string _defaultBrowserID = null;
        private static System.Threading.ReaderWriterLockSlim _browserLock = new System.Threading.ReaderWriterLockSlim();

        /// <summary>
        /// Together with ShouldRetry's check, this allows at most four attempts per call, with a
        /// five-second wait after each of the first three failures: about fifteen seconds before
        /// giving up.
        /// </summary>
        private static int _retryCount = 3;
        private static readonly TimeSpan _delay = TimeSpan.FromSeconds(5);

        /// <summary>
        /// True once any browser has been registered as default.
        /// </summary>
        public static bool IsBrowserReady()
        {
            _browserLock.EnterReadLock();
            bool isReady = _defaultBrowserID != null;
            _browserLock.ExitReadLock();
            return isReady;
        }

        /// <summary>
        /// Sends each queued script to the default browser one at a time, awaiting each, so order
        /// is kept. A script whose browser lookup fails holds the rest back for its full retry
        /// time. Failures are logged and the loop moves on. Because the method is async void,
        /// OnBrowserReady returns before the queue is drained.
        /// </summary>
        private static async void SendPendingDefaultBrowserMessages()
        {
            if (_pendingDefaultBrowserMessages.IsEmpty)
            {
                return;
            }

            LogManager.Instance.LogInfo("JSInjectionHelper::SendPendingDefaultBrowserMessages:: Sending pending messages... Count: ", _pendingDefaultBrowserMessages.Count);

            // Looping on IsEmpty with TryDequeue also sends scripts added while draining, and a
            // failed TryDequeue just loops again.
            while (!_pendingDefaultBrowserMessages.IsEmpty)
            {
                string pendingScript;

                if (_pendingDefaultBrowserMessages.TryDequeue(out pendingScript))
                {
                    try
                    {
                        await EvaluateScriptAsync(pendingScript, _defaultBrowserID);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.LogError("JSInjectionHelper::SendPendingDefaultBrowserMessages:: Failed to send a pending script: ", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Counts are 1-based. Values 1 to 3 wait _delay and allow another attempt; 4 logs and
        /// stops.
        /// </summary>
        private static async Task<bool> ShouldRetry(int currentRetry, string log)
        {
            if (currentRetry > _retryCount)
            {
                LogManager.Instance.LogError("JSInjectionHelper::EvaluateScriptAsync is running out of retry, ", log);
                return false;
            }

            // wait for the next retry
            await Task.Delay(_delay);
            return true;
        }

        /// <summary>
        /// Returns the first successful response. Once retries run out, it returns the last failed
        /// response if the script ran, or the default response if no browser was found or no
        /// response came back. The browser is looked up again on every attempt, so one registered
        /// during a wait is picked up.
        /// </summary>
        private static async Task<JavascriptResponse> EvaluateScriptAsync(string js, string browserID)
        {
            int currentRetry = 0;
            JavascriptResponse response;

            while (true)
            {
                IWebBrowser webBrowser;

                // A null GetBrowser() covers a browser that is registered but whose underlying
                // browser does not exist yet. An empty ID, an unknown ID and this case all share
                // one retry counter.
                if (string.IsNullOrEmpty(browserID) || !_activeBrowsers.TryGetValue(browserID, out webBrowser) || webBrowser.GetBrowser() == null)
                {
                    // retry a few times
                    if (await ShouldRetry(++currentRetry, "unable to retrieve the browser with an ID " + browserID))
                    {
                        continue;
                    }
                    return _defaultResponse;
                }

                LogManager.Instance.LogInfo("JSInjectionHelper::EvaluateScriptAsync Evaluating script on browser ", browserID);

                response = await webBrowser.GetMainFrame().EvaluateScriptAsync(js);

                if (response == null)
                {
                    if (await ShouldRetry(++currentRetry, "no response received, returning the default response..."))
                    {
                        continue;
                    }
                    return _defaultResponse;
                }

                // Return result. If the JS was executed successfully then the Message will be null. If the JS threw an
                // exception then the Message will be set.
                if (response.Success)
                {
                    break;
                }

                // A script that ran but failed is retried as well, so a script with side effects
                // may run up to four times.
                if (!await ShouldRetry(++currentRetry, "failed to execute the script, returned message" + response.Message))
                {
                    break;
                }
            }

            return response;
        }

        /// <summary>
        /// Registering an ID that is already present replaces the stored browser. Only default
        /// registrations set the default ID and flush the queue.
        /// </summary>
        public static void OnBrowserReady(string browserID, IWebBrowser browser, bool isDefault)
        {
            if (string.IsNullOrEmpty(browserID))
            {
                LogManager.Instance.LogError("JSInjectionHelper::OnBrowserReady:: Invalid browser ID, scripts will not be able to be sent through the instantiated browser...");
                return;
            }

            LogManager.Instance.LogInfo("JSInjectionHelper::OnBrowserReady:: browser ID = ", browserID);
            _activeBrowsers[browserID] = browser;

            if (isDefault)
            {
                // Save the default browser ID
                _browserLock.EnterWriteLock();
                // The ID is set before the queue is drained, so scripts arriving from now on
                // bypass the queue and go straight to the browser; they may run before the queued
                // ones finish.
                _defaultBrowserID = browserID;
                _browserLock.ExitWriteLock();

                // Send all pending messages
                SendPendingDefaultBrowserMessages();
            }
        }

        /// <summary>
        /// Copies the browsers and clears the map before disposal, so lookups fail at once even
        /// while disposal is still pending on the UI dispatcher. The default ID and the pending
        /// queue are left unchanged.
        /// </summary>
        public static void RemoveAllBrowsers(bool useUIRunner = true)
        {
            var browsers = _activeBrowsers.Values.ToList();
            if (browsers.Count == 0)
            {
                LogManager.Instance.LogInfo("JSInjectionHelper:: no browsers to be disposed");
                return;
            }
            _activeBrowsers.Clear();
            LogManager.Instance.LogInfo("JSInjectionHelper:: about to remove all browsers");
            if (useUIRunner)
            {
                // BeginInvoke returns without waiting; disposal happens when the dispatcher runs
                // the action.
                UIRunner.Instance.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _DisposeBrowser(browsers)));
            }
            else
            {
                _DisposeBrowser(browsers);
            }
        }

        /// <summary>
        /// Each browser's keyboard handler is cleared before the browser is disposed. No exception
        /// is caught here, so a throw from one browser ends the loop for those after it.
        /// </summary>
        private static void _DisposeBrowser(List<IWebBrowser> browsers)
        {
            foreach (var b in browsers)
            {
                b.KeyboardHandler = null;
                LogManager.Instance.LogInfo("JSInjectionHelper:: successfully set browser KeyboardHandler to null, ", b.Address);
                b.Dispose();
                LogManager.Instance.LogInfo("JSInjectionHelper:: successfully disposed browser = ", b.Address);
            }
        }


        /// <summary>
        /// The entry is removed from the map before disposal is dispatched, so the ID is gone for
        /// lookups even if disposal runs later or fails. A null stored browser is only removed from
        /// the map.
        /// </summary>
        public static void RemoveBrowser(string browserID, bool disposeBrowserOnUIThread = true)
        {
            IWebBrowser browser;
            LogManager.Instance.LogInfo("JSInjectionHelper::RemoveBrowser:: Request to remove the browser ", browserID, " from active browsers...");
            if (string.IsNullOrEmpty(browserID) || !_activeBrowsers.TryGetValue(browserID, out browser))
            {
                LogManager.Instance.LogWarning("JSInjectionHelper::RemoveBrowser:: Browser not included in the dictionary; browser ID: ", browserID);
                return;
            }

            _activeBrowsers.Remove(browserID);

            if (browser != null)
            {
                if (disposeBrowserOnUIThread)
                {
                    LogManager.Instance.LogInfo("JSInjectionHelper:: dispatch dispose browser = ", browserID);
                    UIRunner.Instance.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => DisposeBrowser(browserID, browser)));
                }
                else
                {
                    DisposeBrowser(browserID, browser);
                }
            }

            // The default ID is only logged here, not cleared.
            if (browserID == _defaultBrowserID)
            {
                LogManager.Instance.LogWarning("Removed the default browser; subsequent scripts on the default browser will no longer be executed.");
            }
        }

        /// <summary>
        /// Catches and logs any disposal error, so a failure in the dispatched action does not
        /// propagate.
        /// </summary>
        private static void DisposeBrowser(string browserID, IWebBrowser browser)
        {
            try
            {
                LogManager.Instance.LogInfo("JSInjectionHelper:: start to dispose browser = ", browserID);
                browser.Dispose();
                LogManager.Instance.LogInfo("JSInjectionHelper:: successfully dispose browser = ", browserID);
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("JSInjectionHelper:: failed to dispose browser = ", browserID, " error = ", e.Message);
            }
        }

        /// <summary>
        /// Targets only the default browser. With no default set, the script is queued when
        /// enqueueIfNoBrowser is true and dropped otherwise. In both cases the default unsuccessful
        /// response comes back immediately rather than waiting for a later run.
        /// </summary>
        public static async Task<JavascriptResponse> EvaluateScriptAsync(string script, bool enqueueIfNoBrowser = true)
        {
            JavascriptResponse response = null;

            if (IsBrowserReady())
            {
                response = await EvaluateScriptAsync(script, _defaultBrowserID);
            }
            // The browser may be created and initialized but the JS might not be injected yet (e.g. local meeting page or message notification
            // page). In these cases queue the message up
            else
            {
                if (enqueueIfNoBrowser)
                {
                    _pendingDefaultBrowserMessages.Enqueue(script);
                    LogManager.Instance.LogInfo("JSInjectionHelper::EvaluateScriptAsync:: The browser is not ready yet; delay executing the script");
                }

                response = _defaultResponse;
            }

            return response;
        }

        /// <summary>
        /// Passes false, so a refresh requested before a default browser exists is dropped rather
        /// than queued.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateTokenRefreshScriptAsync()
        {
            return EvaluateScriptAsync("window.common.tokenHelper.refreshToken()", false);
        }

        public static Task<JavascriptResponse> EvaluateShowConversationScriptAsync(string conversationId)
        {
            // JsonConvert.ToString with a single-quote delimiter turns the ID into a quoted
            // JavaScript literal, escaping quotes and backslashes; for example a'b becomes 'a\'b'.
            string script = "window.express.navigationHelper.showConversation(" + JsonConvert.ToString(conversationId, '\'') + ");";
            return EvaluateScriptAsync(script);
        }

        /// <summary>
        /// A null or empty list returns the default response without running anything. Otherwise
        /// the IDs are serialized to a JSON array and that text is passed as a single-quoted
        /// string, so the page receives a string such as '["x","y"]' rather than an array.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateShowCreateConversationScript(List<string> profileIds)
        {
            if (profileIds == null || profileIds.Count == 0)
            {
                return Task.FromResult(_defaultResponse);
            }

            var jsonProfileIds = JsonConvert.SerializeObject(profileIds);
            var script = string.Format("window.express.navigationHelper.createConversation({0});", JsonConvert.ToString(jsonProfileIds, '\''));
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateShowRoomScriptAsync(string roomId)
        {
            var script = string.Format("window.express.navigationHelper.showRoom({0});", JsonConvert.ToString(roomId, '\'') );
            return EvaluateScriptAsync(script);
        }

        /// <summary>
        /// Uses the given browser rather than the default, so nothing is queued: a missing browser
        /// goes through the retry loop and then yields the default response.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateShowMeetingRoomScript(string roomId, string browserID)
        {
            var script = string.Format("window.express.navigationHelper.showMeetingRoom({0});", JsonConvert.ToString(roomId, '\''));
            return EvaluateScriptAsync(script, browserID);
        }

        /// <summary>
        /// Like EvaluateShowMeetingRoomScript, this method and the next one target a named browser
        /// and are never queued.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateFocusMeetingRoomScript(string browserID)
        {
            return EvaluateScriptAsync("window.focusMeetingRoom();", browserID);
        }

        public static Task<JavascriptResponse> EvaluateUnfocusMeetingRoomScript(string browserID)
        {
            return EvaluateScriptAsync("window.blurMeetingRoom();", browserID);
        }

        public static Task<JavascriptResponse> EvaluateNetworkChangeScript(bool isAvailable)
        {
            // The state is passed as the strings 'true' or 'false', not as JavaScript booleans.
            string script = isAvailable ? "window.setNativeReachability('true')" : "window.setNativeReachability('false')";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateShowContactsScript()
        {
            string script = "window.showContacts()";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateShowAboutAppScript(string appVersion)
        {
            string script = "window.showAboutBox(" + JsonConvert.ToString(appVersion, '\'') + ")";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateShowRoomsScript()
        {
            string script = "window.express.navigationHelper.showAllRooms()";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateShowCreateRoomScript()
        {
            string script = "window.express.navigationHelper.showCreateNewRoom()";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateShowCreateConversationScript()
        {
            string script = "window.showCreateConversation()";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateShowInviteContactScript()
        {
            string script = "window.showInviteContact()";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateShowJoinMeetingScript()
        {
            string script = "window.showJoinMeeting()";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateShowStartMeetingScript()
        {
            string script = "window.showStartMeeting()";
            return EvaluateScriptAsync(script);
        }
        public static Task<JavascriptResponse> EvaluateShowScheduleMeetingScript()
        {
            string script = "window.showScheduleMeeting()";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateSelectNextRoomOrConversationScript()
        {
            string script = "window.selectNextRoomOrConversation()";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateSelectPreviousRoomOrConversationScript()
        {
            string script = "window.selectPreviousRoomOrConversation()";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateFocusSearchScript()
        {
            string script = "window.focusSearch()";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateHideRoomOrConversationScript()
        {
            string script = "window.hideRoomOrConversation()";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateSetRoomOrConversationFocus(bool focus)
        {
            // bool.ToString gives True or False, so the value is lowercased to form a JavaScript
            // boolean. The if guard skips the call when the page has not defined the function.
            String script = "if (window.setRoomOrConversationFocus) { window.setRoomOrConversationFocus(" + focus.ToString().ToLowerInvariant() + ") }";
            return EvaluateScriptAsync(script);
        }

        /// <summary>
        /// Sends the same script as the parameterless EvaluateShowCreateConversationScript.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateShowCreateNewConversationScript()
        {
            string script = "window.showCreateConversation()";
            return EvaluateScriptAsync(script);
        }

        /// <summary>
        /// Sends the same script as EvaluateShowCreateRoomScript.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateShowCreateNewRoomScript()
        {
            string script = "window.express.navigationHelper.showCreateNewRoom()";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateZoomInScript()
        {
            string script = "window.zoomIn()";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateZoomOutScript()
        {
            string script = "window.zoomOut()";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateResetFontSizeScript()
        {
            string script = "window.actualSize()";
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateSendPushmessage(MessageType messageType, string message)
        {
            // The message is escaped as a single-quoted literal, while the enum's name is written
            // between quotes as it is.
            string script = string.Format("window.onReceiveMessage({0}, '{1}')", JsonConvert.ToString(message, '\''), messageType.ToString());
            return EvaluateScriptAsync(script);
        }

        public static Task<JavascriptResponse> EvaluateShowPrivacySettingScript()
        {
            string script = "window.express.navigationHelper.showPrivacySetting();";
            return EvaluateScriptAsync(script);
        }

        /// <summary>
        /// Serializes the statistics to JSON and passes that text as a single-quoted string.
        /// Because the method is async void, errors cannot reach the caller and are only logged. If
        /// no default browser is set, the script is queued and the failure log still fires.
        /// </summary>
        public static async void EvaluateOnProcessStatisticsUpdateScript(string processName, uint processId, double percentCPU
            , ulong privateBytes, bool onACall)
        {
            try
            {
                var stats = new ExpressProcessStatistics()
                {
                    Name = processName,
                    Id = processId,
                    PercentCPU = percentCPU,
                    PrivateBytes = privateBytes,
                    OnACall = onACall,
                };

                var jsonProcessStats = JsonConvert.SerializeObject(stats);
                var response = await EvaluateScriptAsync(string.Format("window.express.processStatisticsHelper.onProcessStatisticsUpdate({0});", JsonConvert.ToString(jsonProcessStats, '\'')), true);
                if (!response.Success)
                {
                    LogManager.Instance.LogError("Failed to execute the script onProcessStatisticsUpdate, JS method not found or returned an error, message = ", response.Message);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError("Failed to send process stats ", processName, " : ", ex.Message, " - ", ex.StackTrace);
            }
        }

        /// <summary>
        /// The ID lookup happens on the calling thread, while the initialization check and the
        /// reload run later on the UI dispatcher. Reload(true) tells the browser to ignore its
        /// cache.
        /// </summary>
        public static void ReloadBrowser(string browserID)
        {
            IWebBrowser browser;
            if (string.IsNullOrEmpty(browserID) || !_activeBrowsers.TryGetValue(browserID, out browser))
            {
                LogManager.Instance.LogWarning("JSInjectionHelper::ReloadBrowser, browser id is empty");
                return;
            }

            if (browser == null)
            {
                LogManager.Instance.LogWarning("JSInjectionHelper::ReloadBrowser, browser is null");
                return;
            }

            UIRunner.Instance.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                if (!browser.IsBrowserInitialized)
                {
                    LogManager.Instance.LogWarning("JSInjectionHelper::ReloadBrowser, the browser is not initialized");
                    return;
                }

                browser.Reload(true);
            }));
        }

        /// <summary>
        /// Acts only on the default browser; commands other than Copy, Paste and Cut do nothing.
        /// </summary>
        public static void DefaultBrowserCommand(BrowserCommand command)
        {
            IWebBrowser browser;
            if (string.IsNullOrEmpty(_defaultBrowserID) || !_activeBrowsers.TryGetValue(_defaultBrowserID, out browser))
            {
                LogManager.Instance.LogWarning("JSInjectionHelper::DefaultBrowserCommand, default browser id is empty, command = ", command);
                return;
            }

            switch (command)
            {
                case BrowserCommand.Copy:
                    browser.Copy();
                    break;

                case BrowserCommand.Paste:
                    browser.Paste();
                    break;

                case BrowserCommand.Cut:
                    browser.Cut();
                    break;
            }
        }

        /// <summary>
        /// Runs directly on the calling thread; an empty or unknown ID only logs a warning.
        /// </summary>
        public static void ShowDevTool(string browserID)
        {
            IWebBrowser browser;
            if (string.IsNullOrEmpty(browserID) || !_activeBrowsers.TryGetValue(browserID, out browser))
            {
                LogManager.Instance.LogWarning("JSInjectionHelper::ShowDevTool, browser is null");
                return;
            }

            browser.ShowDevTools();
        }

        /// <summary>
        /// Uses the same lookup as ShowDevTool and also calls the browser on the calling thread.
        /// </summary>
        public static void FocusBrowser(string browserID)
        {
            IWebBrowser browser;
            if (string.IsNullOrEmpty(browserID) || !_activeBrowsers.TryGetValue(browserID, out browser))
            {
                LogManager.Instance.LogWarning("JSInjectionHelper::FocusBrowser, browser is null");
                return;
            }

            browser.Focus();
        }
    }
}
