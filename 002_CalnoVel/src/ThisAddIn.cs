/*
 * The constructor publishes the instance through Globals and hooks Startup and Shutdown. Startup
 * must have run before anything else: it captures the dispatcher, builds AppVM, and registers the
 * event handlers that the ribbon and login window rely on. Events can be raised on any thread, so
 * handlers that touch windows go through DispatcherInvoke. The credential and dial-in properties
 * read and write the settings store, and Shutdown persists it with Save.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using CalnoVel.Managers;
using CalnoVel.Models;
using CalnoVel.ViewModels;
using CalnoVel.Views;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using RenveDex.Events;
using EventManager = RenveDex.Managers.EventManager;
using Office = Microsoft.Office.Core;

namespace CalnoVel
{
    /// <summary>
    /// The add-in as the host starts it. Startup makes the view model and a WPF dispatcher, listens for
    /// new inspectors and for the add-in's events, and starts metrics; Shutdown undoes it and saves the
    /// settings. The ribbon reaches the add-in's jobs through AppVM.
    /// </summary>
    public class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        /// <summary>
        /// The same instance is handed to the host and invalidated by the event handlers, so the
        /// invalidation reaches the ribbons the host loaded.
        /// </summary>
        private readonly Ribbon ribbon = new Ribbon();
        /// <summary>
        /// Captured in Startup on the host's thread. DispatcherInvoke before Startup would find it
        /// null.
        /// </summary>
        private Dispatcher dispatcher;
        /// <summary>
        /// Keeps the Inspectors object referenced while the handler is attached, so Shutdown
        /// detaches from the same object.
        /// </summary>
        private Inspectors inspectors;

        public ThisAddIn()
        {
            // Set in the constructor, so the ribbon's AppVM lookup can reach this instance.
            Globals.ThisAddIn = this;
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
        }

        public AppViewModel AppVM { get; private set; }

        /// <summary>
        /// This property and the two below only pass through to Settings. Changes are written to
        /// disk when Shutdown calls Save.
        /// </summary>
        public string Username
        {
            get { return Properties.Settings.Default.UserName; }
            set { Properties.Settings.Default.UserName = value; }
        }

        public string Password
        {
            get { return Properties.Settings.Default.Password; }
            set { Properties.Settings.Default.Password = value; }
        }

        public string DialInInfoJson
        {
            get { return Properties.Settings.Default.DialInInfo; }
            set { Properties.Settings.Default.DialInInfo = value; }
        }

        /// <summary>
        /// Kept where the REST layer's proxy lookup reads them.
        /// </summary>
        public string ProxyUserName
        {
            get { return RenveDex.Helpers.ProtectedStorageHelper.ProxyUserName; }
            set { RenveDex.Helpers.ProtectedStorageHelper.ProxyUserName = value; }
        }

        public string ProxyPassword
        {
            get { return RenveDex.Helpers.ProtectedStorageHelper.ProxyPassword; }
            set { RenveDex.Helpers.ProtectedStorageHelper.ProxyPassword = value; }
        }

        /// <summary>
        /// Runs the action on the add-in's UI thread and returns when it has finished.
        /// </summary>
        public void DispatcherInvoke(Action action)
        {
            // Dispatcher.Invoke is synchronous. Called from the UI thread itself, it runs the
            // action directly.
            dispatcher.Invoke(action);
        }

        protected override Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            // The host asks for the ribbon through this override, and it receives the field
            // instance.
            return ribbon;
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            dispatcher = Dispatcher.CurrentDispatcher;
            // The add-in has no App.xaml: its windows find their shared resources here.
            if (System.Windows.Application.Current == null)
            {
                // The constructor registers itself as Application.Current, so the object need not
                // be kept. OnExplicitShutdown stops the WPF application from ending when its last
                // window closes.
                new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
            }
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary
            {
                Source = new Uri("/CalnoVel;component/Resources/Fonts.xaml", UriKind.Relative)
            });

            // AppVM is built before the handlers are registered and the inspector events are
            // hooked, because both use it.
            AppVM = new AppViewModel();

            inspectors = Application.Inspectors;
            inspectors.NewInspector += Inspectors_NewInspector;

            var eventManager = EventManager.Instance;
            // The message box is shown on the UI thread because ErrorEvent can be sent from any
            // thread.
            eventManager.Register<ErrorEvent>(this, evt => DispatcherInvoke(() => System.Windows.MessageBox.Show(evt.Message)));
            eventManager.Register<SetRibbonButtonEvent>(this, evt => ribbon.Invalidate());
            eventManager.Register<LoginCompletedEvent>(this, evt =>
            {
                // A failed sign-in leaves the ribbon as it is.
                if (evt.IsSuccess)
                {
                    ribbon.Invalidate();
                }
            });
            eventManager.Register<CloseLoginViewEvent>(this, evt => ForLoginView(view => view.Close()));
            eventManager.Register<RefreshLoginWindowEvent>(this, evt => ForLoginView(view => view.NavigateFirstPage()));
            eventManager.Register<ResetLoginWindowEvent>(this, evt => ForLoginView(view => view.NavigateFirstPage()));
            eventManager.Register<ShowLoginWindowEvent>(this, evt => ForLoginView(view => view.Activate()));

            // Metrics start last and are disposed in Shutdown.
            MetricsManager.Instance.Start();
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            // Undoes the Startup registrations. Settings are saved last.
            inspectors.NewInspector -= Inspectors_NewInspector;
            EventManager.Instance.UnregisterAll(this);
            MetricsManager.Instance.Dispose();
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// An appointment that the desktop app opened carries its meeting request in Mileage.
        /// </summary>
        private void Inspectors_NewInspector(Inspector inspector)
        {
            var item = inspector.CurrentItem as AppointmentItem;
            // Windows that show something other than an appointment, and appointments with no
            // Mileage, are ignored.
            if (item == null || string.IsNullOrEmpty(item.Mileage))
            {
                return;
            }
            MeetingInfo meetingInfo = null;
            try
            {
                // Mileage that is not valid JSON throws JsonException, which is swallowed so that
                // an ordinary appointment opens undisturbed. The literal null also gives null
                // here.
                meetingInfo = JsonConvert.DeserializeObject<MeetingInfo>(item.Mileage);
            }
            catch (JsonException)
            {
            }
            if (meetingInfo != null && meetingInfo.IsFromApp)
            {
                AppVM.ScheduleMeetingFromApp(inspector, item);
            }
        }

        /// <summary>
        /// Does nothing when no sign-in window is open.
        /// </summary>
        private void ForLoginView(Action<IdentityLoginView> action)
        {
            DispatcherInvoke(() =>
            {
                // ToList takes a snapshot first, because the action may close a window and so
                // change Windows while it is being enumerated.
                foreach (var view in System.Windows.Application.Current.Windows.OfType<IdentityLoginView>().ToList())
                {
                    action(view);
                }
            });
        }
    }
}
