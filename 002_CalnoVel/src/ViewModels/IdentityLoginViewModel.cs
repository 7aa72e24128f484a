/*
 * Drives a browser-based identity login, subscribing to browser events on construction and
 * removing every subscription in Dispose, which ClosingCommand invokes. When the browser starts
 * navigating to a URL under the app's sso_sessions scheme, the query string is taken as a session
 * token, stripped of a configured prefix and passed to UserManager; success or failure closes the
 * login view and sends a LoginCompletedEvent. Certificate errors and cancelled navigations close
 * the window and raise an ErrorEvent. Auto-navigation handlers look for visible error elements by
 * div class name, then turn auto-navigation off and ask the window to show or reset.
 */
using System;
using System.Windows.Forms;
using RenveDex.Events;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Helpers;
using CalnoVel.Managers;
using CalnoVel.Properties;
using System.Web;
using System.Security.Principal;
using CalnoVel.Models;
using Microsoft.Win32;
using System.Windows.Input;

namespace CalnoVel.ViewModels
{
	public class IdentityLoginViewModel : IDisposable
	{
		private const string AboutBlankUrl = "about:blank";
		private const string AuthCodePattern = "auth/amazon/callback?code=";
		private const string WorkTalkLaunchLink = "chime-url";

		/// <summary>
		/// Scheme name from EnvironmentHelper; HandleAuthCode compares it with the lowercased URI
		/// scheme, and the sso_sessions prefix below is built from it.
		/// </summary>
		private static readonly string protocol = EnvironmentHelper.GetProtocolScheme();
		private static readonly string WorkTalkSessionProtocol = protocol + "://sso_sessions";

		private bool autoNavigationEnabled;
		private bool finishedLogin;
		/// <summary>
		/// Volatile so reads see the latest write across threads; OnWebBrowserNavigating uses it to
		/// skip a repeat of the URL just handled, so one redirect creates one session.
		/// </summary>
		private volatile string lastRedirectedUrl = null;

		public IdentityLoginViewModel()
		{
			var eventManager = EventManager.Instance;
			eventManager.Register<WebBrowserNavigatedEvent>(this, OnWebBrowserNavigated);
			eventManager.Register<WebBrowserNavigationCancelledEvent>(this, OnWebBrowserNavigationCancelled);
			eventManager.Register<WebBrowserInvalidCertEvent>(this, OnWebBrowserInvalidCert);
			eventManager.Register<WebBrowserNavigatingEvent>(this, OnWebBrowserNavigating);
			// The auto-navigation handlers are subscribed only if this flag is already set when
			// the constructor runs.
			if (autoNavigationEnabled)
			{
				eventManager.Register<WebBrowserAutoNavigationEvent>(this, OnWebBrowserStartAutoNavigation);
				eventManager.Register<WebBrowserAutoNavigationCheckEvent>(this, OnWebBrowserCheckAutoNavigation);
			}
		}

		public ICommand NavigateFirstPageCommand
		{
			// Each read of the property returns a new command that sends RefreshLoginWindowEvent.
			get { return new DelegateCommand(this.NavigateFirstPage); }
		}

		private void NavigateFirstPage()
		{
			EventManager.Instance.Send(new RefreshLoginWindowEvent());
		}

		/// <summary>
		/// Close the login window
		/// </summary>
		void CloseWindow()
		{
			EventManager.Instance.Send(new CloseLoginViewEvent());
		}

		#region Handle Browser Events

		/// <summary>
		/// Handle WebBrowser `Navigated` event.
		/// </summary>
		public void OnWebBrowserNavigated(WebBrowserNavigatedEvent evt)
		{
		}

		private void HandleAuthCode(string redirectedUrl)
		{
			Uri uri = null;

			// Only absolute URIs whose scheme matches the app scheme are handled; anything else
			// returns without sending any event.
			if (Uri.TryCreate(redirectedUrl, UriKind.Absolute, out uri) && uri.Scheme.ToLower() == protocol)
			{
				string sessionTokenPrefix = Settings.Default.SessionTokenPrefix;
				// The whole query after '?' is the token; with the configured prefix in front,
				// only the text after it is kept, otherwise the query is used unchanged.
				string sessionToken = uri.Query.TrimStart('?');
				if (sessionToken.StartsWith(sessionTokenPrefix))
				{
					sessionToken = sessionToken.Substring(sessionTokenPrefix.Length);
				}
				UserManager.Instance.CreateIdentitySession(
					sessionToken,
					session =>
					{
						// Close login view and send login completed event (true) on success
						EventManager.Instance.Send(new CloseLoginViewEvent());
						LogManager.Instance.LogInfo("Successfully create identity session, send LoginCompletedEvent {IsSuccess = true} ");
						EventManager.Instance.Send(new LoginCompletedEvent { IsSuccess = true });
					},
					error =>
					{
						// Failure closes the view, reports IsSuccess false, then passes the error
						// text on through an ErrorEvent, in that order.
						LogManager.Instance.LogInfo("Failed to create identity session, send LoginCompletedEvent, err = ", error);
						EventManager.Instance.Send(new CloseLoginViewEvent());
						EventManager.Instance.Send(new LoginCompletedEvent { IsSuccess = false });
						EventManager.Instance.Send(new ErrorEvent() { Message = error });
					}
				);
			}
		}

		/// <summary>
		/// Handle WebBrowser `InvalidCert` event. Close login view immediately.
		/// </summary>
		private void OnWebBrowserInvalidCert(WebBrowserInvalidCertEvent evt)
		{
			// close Login in case of receiving invalid certification
			CloseWindow();
			EventManager.Instance.Send(new ErrorEvent { Message = "Invalid certificate" });
		}

		/// <summary>
		/// Handle WebBrowser `NavigationCancelled` event. Close login view immediately.
		/// </summary>
		private void OnWebBrowserNavigationCancelled(WebBrowserNavigationCancelledEvent evt)
		{
			CloseWindow();
			EventManager.Instance.Send(new ErrorEvent { Message = "Navigation cancelled" });
		}

		public void OnWebBrowserNavigating(WebBrowserNavigatingEvent evt)
		{
			var url = evt.Url;
			// Null URLs, a repeat of the last handled URL and URLs outside the sso_sessions prefix
			// are ignored; the URL is recorded before handling so a second event for it is
			// skipped.
			if (url == null || url.Equals(lastRedirectedUrl) || !url.StartsWith(WorkTalkSessionProtocol))
			{
				return;
			}
			lastRedirectedUrl = url;
			HandleAuthCode(url);
		}

		#endregion

		#region Handle Auto Navigation Events

		/// <summary>
		/// Determine if the `element` is visible by checking its OffsetRectangle
		/// </summary>
		private bool IsElementVisible(HtmlElement element)
		{
			// A zero height or width in the offset rectangle counts as hidden.
			return element.OffsetRectangle.Height != 0 && element.OffsetRectangle.Width != 0;
		}

		/// <summary>
		/// Search the `className` nodes inside all `div` nodes of the given `document`
		/// </summary>
		private HtmlElement FindClassNode(HtmlDocument document, string className)
		{
			foreach (HtmlElement node in document.GetElementsByTagName("div"))
			{
				// The whole className attribute must equal the given text, so a div with the same
				// classes in another order or with an extra class won't match; the first match
				// wins.
				if (node.GetAttribute("className") == className)
				{
					return node;
				}
			}
			return null;
		}

		/// <summary>
		/// Continue navigation for manual input
		/// </summary>
		private void AutoNavigationFailed()
		{
			// Only the flag is cleared; the handlers stay registered and the user continues by
			// typing.
			autoNavigationEnabled = false;
		}

		public void OnWebBrowserStartAutoNavigation(WebBrowserAutoNavigationEvent evt)
		{
			var doc = evt.HtmlDoc;
			var errorNode = FindClassNode(doc, "gwt-Label wd-full-label");
			// Navigation failed in case the email node can't be found
			if (errorNode == null)
			{
				// Without the expected label the page isn't the one auto-navigation handles, so it
				// stops without showing the window.
				AutoNavigationFailed();
				return;
			}
			// A visible error label clears the password, stops auto-navigation and asks for the
			// login window to be shown for manual entry.
			if (IsElementVisible(errorNode))
			{
				WritePassword(string.Empty);
				AutoNavigationFailed();
				EventManager.Instance.Send(new ShowLoginWindowEvent());  //send Event to show login Window
			}
		}

		public void OnWebBrowserCheckAutoNavigation(WebBrowserAutoNavigationCheckEvent evt)
		{
			var doc = evt.HtmlDoc;

			var errorDialog = FindClassNode(doc, "a-box wd-container a-alert-error");
			// A visible error alert resets the login window rather than showing it.
			if (errorDialog != null && IsElementVisible(errorDialog))
			{
				WritePassword(string.Empty);
				AutoNavigationFailed();
				EventManager.Instance.Send(new ResetLoginWindowEvent());  //send Event to reset login Window
			}
		}

		#endregion

		public void initialize()
		{
			EventManager.Instance.Send(new RefreshLoginWindowEvent());
		}

		/// <summary>
		/// Reads region, organization and auth_code from the query; with no '?', or a blank
		/// auth_code or region, it refreshes the login window instead of calling DoOAuth.
		/// </summary>
		private void HandleAuthCodeRedirect(string redirectedUrl)
		{
			var auth_code = "";
			var region = "";
			var organization = "";
			var pos = redirectedUrl.IndexOf('?');  //search whether there is a "?" in redirectedUrl
			if (pos == -1)   //if not, no request data is there
			{
				initialize();
				return;
			}

			// A '?' as the last character gives an empty query instead of calling Substring past
			// the end.
			string queryParam = (pos < redirectedUrl.Length - 1) ?
								 redirectedUrl.Substring(pos + 1) :
				                 string.Empty;
			
			var queryStrings = HttpUtility.ParseQueryString(queryParam);
			foreach (var key in queryStrings)
			{
				switch (key as String)
				{
					case "region": region = queryStrings[key as String]; break;
					case "organization": organization = queryStrings[key as String]; break;
					case "auth_code": auth_code = queryStrings[key as String]; break;
				}
			}

			if (string.IsNullOrWhiteSpace(auth_code) || 
				string.IsNullOrWhiteSpace(region))
			{
				initialize();
				return;
			}

			DoOAuth(auth_code);
		}

		private void DoOAuth(string authCode)
		{

		}

		private void ProcessAccessTokens(string accesstoken, string refreshToken)
		{
			
		}

		private void WritePassword(string password)
		{

		}

		private void ProcessWorkingPassword(string password)
		{

		}

		public ICommand ClosingCommand
		{
			// Each read returns a new command whose execution calls Dispose and drops all event
			// subscriptions.
			get { return new DelegateCommand(this.Dispose); }
		}

		/// <summary>
		/// Release EventManager bindings
		/// </summary>
		public void Dispose()
		{
			EventManager.Instance.UnregisterAll(this);
		}
	}
}
