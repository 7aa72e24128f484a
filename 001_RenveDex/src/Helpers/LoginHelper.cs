/*
 * Drives sign-in and explains failed anonymous joins to the user. The saved-credential path asks
 * the user manager for a session and routes the outcome to the success or failure action, while
 * the user-name path checks that both values are present. Anonymous errors are classified in a
 * fixed order: no network, unreachable relay, locked meeting, then the error code. Each case shows
 * one dialog, and the relay case offers a retry or a browser join.
 */
using System;
using RenveDex.Events;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
namespace RenveDex.Helpers
{
	public static class LoginHelper
	{
		/// <summary>
		/// Shared flag, reset to false on a successful saved-credential login.
		/// </summary>
		public static bool SigningOut { get; set; } = false;

		public static void TryLogin( Action can, Action<string> canNot )
		{
			// Success logs, clears SigningOut and calls can; failure logs the error text and
			// passes it to canNot.
			UserManager.Instance.CreateIdentitySessionFromConfig( sess =>
			{
				LogManager.Instance.LogInfo( "Credentials are good.  Logged in." );
				SigningOut = false;
				can();
			}, err =>
			{
				LogManager.Instance.LogError( string.Format( "Login failed with saved credentials : {0}", err ) );
				canNot( err );
			} );
		}

		public static void TryLogin( string user, string pass, Action can, Action<IEvmevoRepositoryError> canNot )
		{
			// A null or empty user or password fails immediately through canNot with the
			// credentials-missing code.
			if( !string.IsNullOrEmpty( user ) && !string.IsNullOrEmpty( pass ) )
			{
				LogManager.Instance.LogInfo( "Trying username/password" );
			}
			else
			{
				LogManager.Instance.LogInfo( "username/password are invalid." );
				canNot( new EvmevoRestRepositoryError { Code = EvmevoRestRepositoryError.CredentialsMissingCode, Message = "Missing Credentials" } );
			}
		}

		public static void HandleAnonymousLoginError( IEvmevoRepositoryError err, string PIN, Action retry = null )
		{
			// err must be non-null since its message is read first.
			LogManager.Instance.LogError( $"Login: Failed to acquire anonymous session: {err.Message}" );

			// The network check comes first, so an offline machine always gets the no-connection
			// dialog whatever the error code.
			if( !Managers.Reachability.NetworkReachability.Instance.Reachability().isSuccess )
			{
				DialogHelper.Instance.ShowDialogEx( null,
													Properties.Resources.LoginHelper_HandleAnonymousLoginError_Unable_to_connect_to_the_internet,
													Properties.Resources.LoginHelper_HandleAnonymousLoginError_Unable_to_connect_to_the_internet,
													Properties.Resources.LoginHelper_HandleAnonymousLoginError_No_network_connection_found,
													new string[] { Properties.Resources.LoginHelper_HandleAnonymousLoginError_OK},
													DialogHelper.ErrorIcon,
													null );
				return;
			}

			// When the network is up but the relay test fails, the server is treated as
			// unreachable and the user is offered a retry or a browser join.
			if( !Managers.Reachability.ReachabilityManager.Instance.executeTestRelay() )
			{
				// With explicit shutdown mode the application no longer exits just because its
				// windows close; it ends only on an explicit shutdown call.
				UIRunner.Instance.Invoke( System.Windows.Threading.DispatcherPriority.Normal, () => {
					System.Windows.Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
				} );

				ShowUnableConnectEvmevoServerDialog( PIN, retry );
				return;
			}

			// A locked meeting is checked before the code switch, so it takes precedence over any
			// code the error carries.
			if( AnonymousSession.IsMeetingPINLockedError( err ) )
			{
				DialogHelper.Instance.ShowDialogEx( null,
													Properties.Resources.LoginHelper_HandleAnonymousLoginError_Meeting_Locked,
													string.Empty,
													Properties.Resources.LoginHelper_HandleAnonymousLoginError_The_host_has_locked_this_meeting__Try_again_after_it_has_been_unlocked_,
													new string[] { Properties.Resources.LoginHelper_HandleAnonymousLoginError_OK},
													DialogHelper.ErrorIcon,
													null );
				return;
			}

			switch( err.Code )
			{
				// Code -1 gets the same no-connection dialog as the failed network check.
				case -1:
					DialogHelper.Instance.ShowDialogEx( null,
														Properties.Resources.LoginHelper_HandleAnonymousLoginError_Unable_to_connect_to_the_internet,
														Properties.Resources.LoginHelper_HandleAnonymousLoginError_Unable_to_connect_to_the_internet,
														Properties.Resources.LoginHelper_HandleAnonymousLoginError_No_network_connection_found,
														new string[] { Properties.Resources.LoginHelper_HandleAnonymousLoginError_OK},
														DialogHelper.ErrorIcon,
														null );
					break;

				// These dialogs put the message in the header and leave the main text empty or
				// null.
				case AnonymousLoginErrorCodes.MeetingNotStarted:
					DialogHelper.Instance.ShowDialogEx( null,
														Properties.Resources.LoginHelper_HandleAnonymousLoginError_Meeting_Has_Not_Started,
														Properties.Resources.LoginHelper_HandleAnonymousLoginError_Your_meeting_will_begin_soon__Please_try_to_join_again_in_a_few_minutes_,
														null,
														new string[] { Properties.Resources.LoginHelper_HandleAnonymousLoginError_OK},
														DialogHelper.WarningIcon,
														null );
					break;

				case AnonymousLoginErrorCodes.MeetingEnded:
					DialogHelper.Instance.ShowDialogEx( null,
														Properties.Resources.LoginHelper_HandleAnonymousLoginError_Meeting_Ended,
														Properties.Resources.LoginHelper_HandleAnonymousLoginError_This_meeting_has_already_been_ended_,
														string.Empty,
														new string[] { Properties.Resources.LoginHelper_HandleAnonymousLoginError_OK},
														DialogHelper.WarningIcon,
														null );
					break;

				case AnonymousLoginErrorCodes.PinInUse:
					DialogHelper.Instance.ShowDialogEx( null,
														Properties.Resources.LoginHelper_HandleAnonymousLoginError_Meeting_ID_in_Use,
														Properties.Resources.LoginHelper_HandleAnonymousLoginError_This_Meeting_ID_is_already_in_use__Please_contact_the_meeting_organizer_,
														string.Empty,
														new string[] { Properties.Resources.LoginHelper_HandleAnonymousLoginError_OK},
														DialogHelper.WarningIcon,
														null );
					break;

				default:
					{
						// Any other code shows the capacity dialog when the error reports a full
						// meeting, otherwise the invalid Meeting ID dialog.
						if( err.IsMeetingAtCapacity() )
						{
							MeetingPinHelper.ShowMeetingAtCapacityDialog( Properties.Resources.Meeting_at_capacity_message_join );
						}
						else
						{
							DialogHelper.Instance.ShowDialogEx( null,
																Properties.Resources.LoginHelper_HandleAnonymousLoginError_Invalid_Meeting_ID,
																Properties.Resources.LoginHelper_HandleAnonymousLoginError_Invalid_Meeting_ID,
																Properties.Resources.LoginHelper_HandleAnonymousLoginError_Check_the_Meeting_ID_and_try_again_,
																new string[] { Properties.Resources.LoginHelper_HandleAnonymousLoginError_OK},
																DialogHelper.ErrorIcon,
																null );
						}
					}
					break;
			}
		}

		/// <summary>
		/// Index 0 is Retry and also the default button; index 1 opens the meeting URL built from
		/// the PIN in the browser, then sends the forced-shutdown event. Any other index does
		/// nothing, and so does Retry when no retry action is given.
		/// </summary>
		private static void ShowUnableConnectEvmevoServerDialog( string PIN, Action retry )
		{
			DialogHelper.Instance.ShowDialogEx( null,
												Properties.Resources.LoginHelper_ShowUnableConnectEvmevoServerDialog_Unable_to_Connect,
												Properties.Resources.LoginHelper_ShowUnableConnectEvmevoServerDialog_Unable_to_Connect_to_Evmevo_Server,
												Properties.Resources.LoginHelper_ShowUnableConnectEvmevoServerDialog_Evmevo_was_not_able_to_connect_to_the_Evmevo_Server__A_firewall_may_be_preventing_you_from_connecting__Would_you_like_to_try_connecting_again_or_join_the_meeting_using_your_Web_browser_,
												new[] { Properties.Resources.LoginHelper_ShowUnableConnectEvmevoServerDialog_Retry, Properties.Resources.LoginHelper_ShowUnableConnectEvmevoServerDialog_Use_Browser},
												DialogHelper.ErrorIcon,
												(index) =>
												{
													if( index == 0 )
													{
														if( null != retry )
														{
															retry();
														}
													}
													else if( index == 1 )
													{
														ProcessStartHelper.StartProcess( MeetingPinHelper.GenerateMeetingUrl( PIN ), "Error load browser...");
														EventManager.Instance.Send(new ForceShudownEvent());
													}
												},
												null,
												0 );
		}
	}
}
