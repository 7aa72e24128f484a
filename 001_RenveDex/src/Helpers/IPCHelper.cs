/*
 * Handles start arguments sent over ServiceModel: the sign-out and quit switches, a sign-in link
 * whose query is a session token, and a meeting link carrying a pin and a name. Switch handling
 * and meeting joins are queued through UIRunner.BeginInvoke. Because of the ErrorHandler
 * attribute, ErrorHandlerAttribute attaches an IPCErrorHandler to each of the host's channel
 * dispatchers. Exceptions in these calls are then logged and returned to the caller as faults.
 */
using RenveDex.ViewModels;
using RenveDex.Events;
using RenveDex.Managers;
using RenveDex.Models.Repositories;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Web;
using EventManager = RenveDex.Managers.EventManager;

namespace RenveDex.Helpers
{
	[ErrorHandler(typeof(IPCErrorHandler))]
	public class IPCHelper:IIPCHelper
	{
		/// <summary>
		/// An empty pin does nothing. A signed-in user without an anonymous session joins with
		/// their own account. Otherwise the join is anonymous: with no display name, a modal window
		/// asks for one, and with a name, a guest login starts at once.
		/// </summary>
		public void JoinMeetingByPIN(string meeting_pin, string meetingDisplayName)
		{
			if(!string.IsNullOrEmpty(meeting_pin))
			{
				if(UserManager.Instance.GetUser() != null && UserManager.Instance.GetAnonymousSession() == null)
				{
					MeetingPinHelper.JoinMeetingUsingPin(meeting_pin);
				}
				else
				{
					if (string.IsNullOrEmpty(meetingDisplayName))
					{
						// QuitAfterGuestCall is read when the view model is created, so it must be
						// set before the link is handled.
						AnonymousJoinMeetingViewModel vm = new AnonymousJoinMeetingViewModel(meeting_pin, QuitAfterGuestCall);
						WindowManager.Instance.ShowModalWindow(typeof(AnonymousJoinMeetingViewModel), true, vm, typeof(AppWindowViewModel), 0, HorizontalPosition.Default, 0, true, true, true, false);
					}
					else
					{
						joinByPin(meeting_pin, meetingDisplayName);
					}
				}
			}
		}

		/// <summary>
		/// Set when the client was started only to join a meeting by its link as a guest: it quits after the call.
		/// </summary>
		public bool QuitAfterGuestCall { get; set; }

		/// <summary>
		/// Set when the arguments carried a sign-in or meeting link, which signs in or joins without the sign-in window.
		/// </summary>
		public bool CarriedLink { get; private set; }

		/// <summary>
		/// The start's arguments, given to this instance or handed on by a second one: the jump list's /So and
		/// /Q, the sign-in scheme carrying a session token, or a link of that scheme with a meeting's pin and name.
		/// </summary>
		public void HandleArguments(string[] args)
		{
			// Every start raises this event with the arguments joined by spaces, including a start
			// with no arguments.
			EventManager.Instance.Send(new AppDataReceivedEvent { Data = string.Join(" ", args) });
			if (args.Length == 0 && UserManager.Instance.GetUser() != null)
			{
				// A second start with nothing to hand on brings the signed-in client forward.
				EventManager.Instance.Send(new ShowMainWindowEvent());
			}
			foreach (string arg in args)
			{
				if (string.Equals(arg, "/So", StringComparison.OrdinalIgnoreCase))
				{
					UIRunner.Instance.BeginInvoke(() => LogoutHelper.TryLogout(logoutAppEvent => EventManager.Instance.Send(logoutAppEvent)));
				}
				else if (string.Equals(arg, "/Q", StringComparison.OrdinalIgnoreCase))
				{
					UIRunner.Instance.BeginInvoke(() => EventManager.Instance.Send(new ShutdownAppEvent()));
				}
				else if (Uri.TryCreate(arg, UriKind.Absolute, out Uri uri) && uri.Scheme == EnvironmentHelper.GetProtocolScheme())
				{
					// The query is parsed before the host is checked, but only the meeting branch
					// reads it.
					var query = HttpUtility.ParseQueryString(uri.Query);
					if (uri.Host == "sso_sessions")
					{
						CarriedLink = true;
						// The whole query after '?' is the token, not a named parameter. A
						// configured prefix is removed: with prefix "t-", the query "?t-abc" gives
						// "abc".
						string token = uri.Query.TrimStart('?');
						string prefix = ConfigManager.AppSettings.SessionTokenPrefix;
						if (!string.IsNullOrEmpty(prefix) && token.StartsWith(prefix))
						{
							token = token.Substring(prefix.Length);
						}
						UserManager.Instance.CreateIdentitySession(token, session => EventManager.Instance.Send(new LoginCompletedEvent()), err =>
						{
							DialogHelper.Instance.ShowDialog(Properties.Resources.App_OnStartup_Auth_error,
								Properties.Resources.App_OnStartup_Failed_to_authenticate_using_the_token_provided_by_ping, System.Windows.MessageBoxButton.OK, null);
							// On failure, an error dialog is shown and the sign-in window opens
							// instead.
							WindowManager.Instance.ShowWindow(typeof(IdentityLoginViewModel));
						});
					}
					else if (!string.IsNullOrEmpty(query["pin"]))
					{
						CarriedLink = true;
						// This branch handles a link of the scheme whose host is not sso_sessions
						// but which has a non-empty pin. The helper is given the pin and name
						// before the join is queued.
						JsSessionCallbackHelper.Init(query["pin"], query["name"]);
						UIRunner.Instance.BeginInvoke(() => JoinMeetingByPIN(query["pin"], query["name"]));
					}
				}
			}
		}

		/// <summary>
		/// On a failed guest login, HandleAnonymousLoginError gets a retry action that calls this
		/// method again with the same pin and name, so each retry starts a new AnonymousLogin.
		/// </summary>
		private void joinByPin(string meeting_pin, string displayName)
		{
			UserManager.Instance.AnonymousLogin(meeting_pin, displayName, null, (IEvmevoRepositoryError err) =>
				{
					LoginHelper.HandleAnonymousLoginError(err, meeting_pin, () =>
					{
						joinByPin(meeting_pin, displayName);
					});
				}, QuitAfterGuestCall);
		}
	}

	public class IPCErrorHandler : System.ServiceModel.Dispatcher.IErrorHandler
	{

		/// <summary>
		/// Returning true marks the error as handled, so the dispatcher does not abort the session.
		/// </summary>
		public bool HandleError(Exception e)
		{
			LogManager.Instance.LogError("IPCErrorHandler.HandleError " + e.Message);
			return true;
		}

		public void ProvideFault(Exception error, System.ServiceModel.Channels.MessageVersion version, ref System.ServiceModel.Channels.Message fault)
		{
			// A FaultException passes through unchanged. Any other exception becomes a fault whose
			// text gives the throwing method's name and the message.
			if (error is FaultException)
			{
				return;
			}

			FaultException faultException = new FaultException(string.Format("Exception caught at IPCErrorHandler. Method: {0}, Message:{1}", error.TargetSite.Name, error.Message));
			System.ServiceModel.Channels.MessageFault messageFault = faultException.CreateMessageFault();
			fault = System.ServiceModel.Channels.Message.CreateMessage(version, messageFault, faultException.Action);


		}
	}
	public class ErrorHandlerAttribute : Attribute, IServiceBehavior
	{
		private readonly Type errorHandler;

		public ErrorHandlerAttribute(Type errorHandler)
		{
			this.errorHandler = errorHandler;
		}

		public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
			System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
		{
		}

		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
			// One handler per host is made from the type passed to the constructor. That type
			// needs a parameterless constructor and must implement IErrorHandler, or this line
			// throws. The same instance is added to every ChannelDispatcher, and other dispatcher
			// types are skipped.
			System.ServiceModel.Dispatcher.IErrorHandler handler = (System.ServiceModel.Dispatcher.IErrorHandler)Activator.CreateInstance(errorHandler);
			foreach (System.ServiceModel.Dispatcher.ChannelDispatcherBase dispatcherBase in serviceHostBase.ChannelDispatchers)
			{
				System.ServiceModel.Dispatcher.ChannelDispatcher dispatcher = dispatcherBase as System.ServiceModel.Dispatcher.ChannelDispatcher;
				if (dispatcher != null)
				{
					dispatcher.ErrorHandlers.Add(handler);
				}
			}
		}

		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
		}
	}
}
