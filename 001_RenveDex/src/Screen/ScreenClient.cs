/*
 * Wraps one native screen-sharing client peer. The constructor creates the peer on the caller's
 * thread and copies its function table into sinterface. Every later operation is posted with
 * BeginInvoke to one static dispatcher thread, so calls return at once, run in posting order, and
 * report success or failure only through the log via CheckResult. Destroy clears peer on that
 * thread, and from then on Stop and CleanUp log an error instead of calling native code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using RenveDex.Helpers;
using RenveDex.Managers;

// ReSharper disable LocalizableElement

namespace RenveDex.Screen
{
    public class ScreenClient : IScreenClient
    {
        /// <summary>
        /// This one thread is shared by all instances, so the native calls of every client are
        /// serialized on it.
        /// </summary>
        public static Helpers.EvmevoDispatcherThread DispatcherThread = new Helpers.EvmevoDispatcherThread("ScreenClientDispatcherThread", ThreadPriority.Normal);
        private const bool SCREEN_CLIENT_DEBUG = true;

        // All methods in this interface are required and must be called from the
        // same  thread that created the screen client.
        private screen_client_interface_t sinterface;

        // opaque object to associated peer
        private IntPtr peer;

        /// <summary>
        /// Kept in a static field so the delegate stays reachable for as long as native code holds
        /// the function pointer made from it.
        /// </summary>
        private static ProxyHelper.proxy_params_for_url_func proxy_cb = ProxyManager.loggingWrapper;

        public static void Init()
        {
            screen_client_worker_initialize();
        }

        public static void Terminate()
        {
            // This disposes the dispatcher thread shared by every ScreenClient instance, not just
            // one client.
            DispatcherThread.Dispose();
        }

        [DllImport("ScreenClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void screen_client_worker_initialize();

        [DllImport("ScreenClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void screen_client_worker_terminate();

        #region Constructor and screen_client functions pointer copying

        /// <summary>
        /// Creates the native peer and writes its address into peer. It returns 0 on success, which
        /// the constructor requires before reading the function table.
        /// </summary>
        [DllImport("ScreenClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int screen_client_worker_init_with_logger_v2(ref IntPtr peer,
                                                                      [MarshalAs(UnmanagedType.LPStr)] string profileId,
                                                                      IntPtr displayName,
                                                                      [MarshalAs(UnmanagedType.LPStr)] string url,
                                                                      [MarshalAs(UnmanagedType.LPStr)] string token,
                                                                      uint fps,
                                                                      IntPtr callback,
                                                                      IntPtr ctx,
                                                                      IntPtr parameters,
                                                                      IntPtr proxy_param_callback,
                                                                      IntPtr log_callback,
                                                                      IntPtr log_callback_ctx,
                                                                      IntPtr inst_client);

        /// <summary>
        /// The screen and log callbacks are only turned into function pointers and are not stored
        /// here. The caller must keep those delegates referenced for as long as the native client
        /// may call them. A nonzero init result throws ApplicationException, so no instance is
        /// returned.
        /// </summary>
        public ScreenClient(string currentUserProfileId,
                            String currentUserProfileDisplayName,
                            string url, string token,
                            uint fps,
                            ScreenClientCallback screenClientCallback,
                            ScreenClientLogCallback loggingDel,
                            IntPtr callbackCtx,
                            IntPtr instrumentation
            )
        {
            // The display name is passed as a UTF-8 buffer in unmanaged memory rather than as
            // LPStr, which would use the ANSI code page. The buffer is freed as soon as the init
            // call returns.
            var displayNameUtf8 = NativeHelper.NativeUtf8FromString(currentUserProfileDisplayName);

            var result = screen_client_worker_init_with_logger_v2(
                ref peer, //returns
                currentUserProfileId,
                displayNameUtf8,
                url,
                token,
                fps,
                Marshal.GetFunctionPointerForDelegate(screenClientCallback),
                callbackCtx,
                IntPtr.Zero,
                Marshal.GetFunctionPointerForDelegate(proxy_cb),  // provide proxy for client
                Marshal.GetFunctionPointerForDelegate(loggingDel),
                callbackCtx,      // log callback ctx, matches what is used as client context in Chime
                instrumentation
                );

            Marshal.FreeHGlobal(displayNameUtf8);

            // The function table is only read from peer after init reports 0, since a failed init
            // leaves no valid peer to read.
            if (result != 0)
            {
                throw new System.ApplicationException("There was an error initializing/creating a screen client.");
            }

            // Instantiate to a structure after peer is initialized properly
            this.sinterface = (screen_client_interface_t)Marshal.PtrToStructure(peer, typeof(screen_client_interface_t));
        }
        #endregion Constructor and screen_client function pointer copying

        private bool IsDisposed { get; set; }

        #region function wrappers
        /// <summary>
        /// Turns a native status code into a log line. A result of 0 logs "&lt;description&gt; OK"
        /// at info level, and any other value logs "&lt;description&gt; FAILED" as an error.
        /// Nothing is thrown and the numeric code is not logged.
        /// </summary>
        private static void CheckResult(int result, string description)
        {
            if (result == 0)
            {
                LogManager.Instance.LogInfo("ScreenClient: ", description, " OK");
            }
            else
            {
                LogManager.Instance.LogError("ScreenClient: " + description + " FAILED");
            }
        }

        public void Start()
        {
            // The call returns before Start runs, so callers can't see its outcome; it shows only
            // in the log.
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    CheckResult(this.sinterface.Start(peer), "Start");
                }));
        }

        public void SelectDefault(SelectionCallback selectionCallback)
        {
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    // The chosen source is reported later through selectionCallback. Only its
                    // function pointer goes to native code, so the caller must keep the delegate
                    // alive until it fires.
                    CheckResult(this.sinterface.SelectDefault(peer, this.GetSelectionCallback(selectionCallback), IntPtr.Zero), "SelectDefault");
                }));
        }

        private delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

        /// <summary>
        /// The pointer stays valid only while the delegate is alive, and this method keeps no
        /// reference to it.
        /// </summary>
        private IntPtr GetSelectionCallback(SelectionCallback selectionCallback)
        {
            return Marshal.GetFunctionPointerForDelegate(selectionCallback);
        }

        [DllImport("User32.dll")]
        private static extern bool EnumThreadWindows(int dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

        [DllImport("User32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// Collects the handles of visible windows owned by any thread of the given process. It
        /// calls EnumThreadWindows, which lists a thread's non-child windows, once per thread.
        /// GetProcessById throws if no process has that id.
        /// </summary>
        private static IEnumerable<IntPtr> EnumerateProcessWindowHandles(int processId)
        {
            var handles = new List<IntPtr>();

            var myProcess = Process.GetProcessById(processId);
            foreach (ProcessThread thread in myProcess.Threads)
            {
                EnumThreadWindows(thread.Id, (hWnd, lParam) =>
                {
                    if (IsWindowVisible(hWnd))
                    {
                        handles.Add(hWnd);
                    }
                    // Returning true lets the enumeration go on through every window of the
                    // thread.
                    return true;
                }, IntPtr.Zero);
            }

            return handles;
        }

        public void SelectWindow(SelectionCallback selectionCallback)
        {
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    CheckResult(this.sinterface.SelectWindow(peer, this.GetSelectionCallback(selectionCallback), IntPtr.Zero), "SelectWindow");
                }));
        }

        public void SelectDesktop(SelectionCallback selectionCallback)
        {
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    CheckResult(this.sinterface.SelectDesktop(peer, this.GetSelectionCallback(selectionCallback), IntPtr.Zero), "SelectDesktop");
                }));
        }

        public void SelectVirtualDesktop(SelectionCallback selectionCallback)
        {
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    CheckResult(this.sinterface.SelectVirtualDesktop(peer, this.GetSelectionCallback(selectionCallback), IntPtr.Zero), "SelectVirtualDesktop");
                }));
        }

        /// <summary>
        /// source is handed to the native Share unchanged, and it runs after any selection calls
        /// posted before it.
        /// </summary>
        public void Share(IntPtr source)
        {
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    CheckResult(this.sinterface.Share(peer, source), "Share");
                }));
        }

        public void Unshare()
        {
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    // The native member is named UnShare while this wrapper is Unshare; the log
                    // text follows the native name.
                    CheckResult(this.sinterface.UnShare(peer), "UnShare");
                }));
        }

        public void View()
        {
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    CheckResult(this.sinterface.View(peer), "View");
                }));
        }

        public void UnView()
        {
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    CheckResult(this.sinterface.UnView(peer), "UnView");
                }));
        }

        public void Stop()
        {
            // peer is checked when the work runs on the dispatcher thread, not when Stop is
            // called. So a Destroy posted earlier makes this log an error instead of calling
            // native code.
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action) (() =>
                {
                    // no op if there is no peer -- i.e: tester hits forward button too quickly
                    if (this.peer != IntPtr.Zero)
                    {
                        CheckResult(this.sinterface.Stop(peer), "Stop");
                    }
                    else
                    {
                        LogManager.Instance.LogError("Trying to Stop screenclient when peer is IntPtr.Zero");
                    }
                }));
        }

        public void CleanUp()
        {
            // As with Stop, a Destroy queued ahead of this call turns it into a logged error
            // rather than a native call.
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (this.peer != IntPtr.Zero)
                {
                    CheckResult(this.sinterface.CleanUp(peer), "CleanUp");
                }
                else
                {
                    LogManager.Instance.LogError("Trying to CleanUp screenclient when peer is IntPtr.Zero");
                }
            }));
        }

        public void Destroy()
        {
            // We want this done on the same thread as Start, View, etc.
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    // The native Destroy result is not passed to CheckResult; only a success line
                    // is logged.
                    if (this.peer != IntPtr.Zero)
                    {
                        this.sinterface.Destroy(peer);
                        LogManager.Instance.LogInfo("Screen Client: Destroy OK");
                    }

                    // peer is cleared even when it was already zero, so a second Destroy does
                    // nothing. The copied sinterface is kept, and it is not used again by Stop or
                    // CleanUp.
                    this.peer = IntPtr.Zero;
                }));
        }

        public void RemoteControlCancelJoin()
        {
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(() => { CheckResult(this.sinterface.RemoteControlCancelJoin(peer), "RemoteControlCancelJoin"); }));
        }

        public void RemoteControlLeave()
        {
            // The remote-control wrappers pass peer without checking it for zero, unlike Stop and
            // CleanUp.
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(() => { CheckResult(this.sinterface.RemoteControlLeave(peer), "RemoteControlLeave"); }));
        }

        public void RemoteControlEnd()
        {
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(() => { CheckResult(this.sinterface.RemoteControlEnd(peer), "RemoteControlEnd"); }));
        }

        public void RemoteControlJoin(RemoteControlJoinRequestCallback joinRequestCallback)
        {
            // As with selection, only the function pointer for joinRequestCallback is passed, so
            // the caller must keep that delegate referenced while a join request can still be
            // answered.
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(() => { CheckResult(this.sinterface.RemoteControlJoinRequest(peer, Marshal.GetFunctionPointerForDelegate(joinRequestCallback), IntPtr.Zero), "RemoteControlJoin"); }));
        }

        public void RemoteControlSetCallbacks(
            RemoteControlHostDisplayDialog displayDialogCallback,
            RemoteControlBeginSession beginSessionCallback,
            RemoteControlAddParticipant addParticipantCallback,
            RemoteControlRemoveParticipant removeParticipantCallback,
            RemoteControlRenderParticipantEvent renderParticipantEventCallback,
            RemoteControlSessionEnded sessionEndedCallback)
        {
            DispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(() => {
                    // All six delegates become function pointers that native code may call later.
                    // The caller must keep every one of them referenced, and this call's return
                    // value is not logged.
                    this.sinterface.RemoteControlSetCallbacks(peer,
                        Marshal.GetFunctionPointerForDelegate(displayDialogCallback),
                        Marshal.GetFunctionPointerForDelegate(beginSessionCallback),
                        Marshal.GetFunctionPointerForDelegate(addParticipantCallback),
                        Marshal.GetFunctionPointerForDelegate(removeParticipantCallback),
                        Marshal.GetFunctionPointerForDelegate(renderParticipantEventCallback),
                        Marshal.GetFunctionPointerForDelegate(sessionEndedCallback),
                        IntPtr.Zero);
                }));
        }

        public void SetTargetBitrate(int bitrate)
        {
            throw new NotImplementedException();
        }

        public void SetFPS(int fps)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
