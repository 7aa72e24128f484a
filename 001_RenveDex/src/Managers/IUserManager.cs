/*
 * Declares the user and session contract: creating identity or anonymous sessions and logging out,
 * reading the current profile, device and feature list, a set of per-user preferences, and the
 * contact and chat room lists. Session creation, login, logout and contact changes take success
 * and error callbacks instead of returning results, while the preference accessors return values
 * directly. Five of the preferences come as a Get, Save and Reset trio; ShowCoachMarks has only
 * Get and Save.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using Newtonsoft.Json;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Managers.Juggernaut;
using System.Threading.Tasks;

namespace RenveDex.Managers
{
    public interface IUserManager
    {
        Session Session { get; set; }

        void CreateIdentitySession(string token, Action<IdentitySession> ok, Action<IEvmevoRepositoryError> error);
        void CreateIdentitySessionFromConfig(Action<IdentitySession> ok, Action<string> error);
        void UpdateIdentitySessionFromExpress(ExpressSession expressSession);
        string GetExpressSession();
        /// <summary>
        /// In the usual Try pattern, the session and token written to the out parameters are
        /// meaningful only when true is returned.
        /// </summary>
        bool TryGetSessionAndToken(out IdentitySession identitySession, out string token);

        /// <summary>
        /// needQuitAppAfterLeaveCall defaults to false, so callers that omit it pass false.
        /// </summary>
        void AnonymousLogin(string pin, string name, Action<AnonymousSession> ok, Action<IEvmevoRepositoryError> error, bool needQuitAppAfterLeaveCall = false);

        void Logout(bool isLogoutAllDevices, Action ok, Action<IEvmevoRepositoryError> error);

        IdentitySession IdentitySession { get; set; }

        ReachabilityConfig ReachabilityConfig { get; set; }

        Profile GetUser();

        AnonymousSession GetAnonymousSession();

        void AnonymousLogout(Action ok, Action<IEvmevoRepositoryError> error);

        WindowsDevice GetDevice();

        List<string> GetFeaturesForCurrentUser();

        void AcquireHandles();

        void ReleaseHandles();

        bool GetVideoAlwaysInFront();

        void SaveVideoAlwaysInFront(bool videoAlwaysInFront);

        void ResetVideoAlwaysInFront();

        bool GetShowCoachMarks();

        void SaveShowCoachMarks(bool showCoachMarks);

        bool GetNotifyForAllCallEvents();

        void SaveNotifyForAllCallEvents(bool notifyForAllCallEvents);

        void ResetNotifyForAllCallEvents();

        bool GetShowPreviewForMyVideo();

        void SaveShowPreviewForMyVideo(bool showPreviewForMyVideo);

        void ResetShowPreviewForMyVideo();

        string GetDefaultCalendarApplication();

        void SaveDefaultCalendarApplication(string defaultCalendarApplication);

        void ResetDefaultCalendarApplication();

        void SaveUserContacts(IList<Contact> contacts);

        List<Contact> GetUserContacts();

        /// <summary>
        /// Results come back through completed as a list and a string; updatePresence defaults to
        /// true and fetchFromServer to false, so a bare call passes those two values.
        /// </summary>
        void LoadUserContacts(Action<IList<Contact>, string> completed, bool updatePresence = true, bool fetchFromServer = false);

        void SaveChatRooms(IList<ChatRoom> rooms);

        List<ChatRoom> GetChatRooms();

        bool GetSkipPluginUpdateCheck();

        void SaveSkipPluginUpdateCheck(bool skipPluginUpdateCheck);

        void ResetSkipPluginUpdateCheck();

        void ResetAnonymousSession();

        /// <summary>
        /// One overload takes the Contact object and the other only its profile ID string; both
        /// report through succeeded.
        /// </summary>
        void DeleteContact(Contact contact, Action<bool> succeeded);

        void DeleteContact(string contactProfileID, Action<bool> succeeded);

        void AddContact(Profile profile, Action<bool> succeeded);

        void SearchThroughAllRegisteredContacts(string filterText, Action<string, IList<ContactSelectFilterResultForRegistered>> completed, Action<string> onError);

        bool DoesContactPassFilter(Contact contact, string filterText);

        bool IsHybridMode { get; }

        bool IsHybridModeSet { get; }

        bool IsAnonymous { get; }

        bool ConferenceAttendeeRemovalFeatureEnabled { get; }

        bool GetCallThisDevice();
        bool IsRingable(Meeting meeting);
        bool GetPlayCallRingtone();

        /// <summary>
        /// Returns a Task, so unlike the callback-based members here it can be awaited.
        /// </summary>
        Task SetExpressAssetGroupCookie();

        void ClearSessionAndCleanup();
    }
}
