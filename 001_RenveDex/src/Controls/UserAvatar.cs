/*
 * Defines a WPF control that shows a user's avatar state, holding its inputs as dependency
 * properties and deriving availability, email, group-chat and free/busy text from them. Setting
 * Profiles fills in the user id, registration, availability, email, free/busy times and presence
 * tooltip when it holds one profile, and flags a group chat when it holds two or more. Setting
 * FreeAt or BusyAt rebuilds the matching status description. On Loaded the control subscribes to
 * presence events and refreshes its availability and tooltip from PresenceManager, and on Unloaded
 * it unsubscribes when a UserId is set. For the RoomHeader and CallHeader display types, the
 * Profiles, UserId, Loaded and Unloaded handlers return at once, so those values stay as they were
 * set from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RenveDex.Managers;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Models;
using RenveDex.Properties;

namespace RenveDex.Controls
{
    public class UserAvatar : Control
    {
        #region Dependency Properties

        /// <summary>
        /// NeedShowIcon and IsRegistered are the only flags here that default to true; every other
        /// Boolean starts false.
        /// </summary>
        public static readonly DependencyProperty NeedShowIconProperty = DependencyProperty.Register("NeedShowIcon", typeof(Boolean), typeof(UserAvatar), new PropertyMetadata(true));
        public static readonly DependencyProperty CanAddFavoriteProperty = DependencyProperty.Register("CanAddFavorite", typeof(Boolean), typeof(UserAvatar), new PropertyMetadata(false));
        public static readonly DependencyProperty IsMeetingChatProperty = DependencyProperty.Register("IsMeetingChat", typeof(Boolean), typeof(UserAvatar), new PropertyMetadata(false));
        /// <summary>
        /// The metadata gives only a change callback, so the default is null. Any new id pulls
        /// cached presence into Availability through OnUserIdChanged.
        /// </summary>
        public static readonly DependencyProperty UserIdProperty = DependencyProperty.Register("UserId", typeof(String), typeof(UserAvatar), new PropertyMetadata(OnUserIdChanged));
        public static readonly DependencyProperty FullNameProperty = DependencyProperty.Register("FullName", typeof(String), typeof(UserAvatar), new PropertyMetadata(String.Empty));
        public static readonly DependencyProperty EmailProperty = DependencyProperty.Register("Email", typeof(String), typeof(UserAvatar), new PropertyMetadata());
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName", typeof(String), typeof(UserAvatar), new PropertyMetadata());
        /// <summary>
        /// There is no explicit default, so WPF starts this value-typed property at the enum's zero
        /// value until a profile or presence update sets it.
        /// </summary>
        public static readonly DependencyProperty AvailabilityProperty = DependencyProperty.Register("Availability", typeof(Profile.AvailabilityEnum), typeof(UserAvatar), new PropertyMetadata());
        public static readonly DependencyProperty DisplayTypeProperty = DependencyProperty.Register("DisplayType", typeof(DisplayTypeEnum), typeof(UserAvatar), new PropertyMetadata(DisplayTypeEnum.None));
        public static readonly DependencyProperty IsGroupChatProperty = DependencyProperty.Register("IsGroupChat", typeof(Boolean), typeof(UserAvatar), new PropertyMetadata(false));
        public static readonly DependencyProperty IsFavoriteProperty = DependencyProperty.Register("IsFavorite", typeof(Boolean), typeof(UserAvatar), new PropertyMetadata(false));
        public static readonly DependencyProperty FreeBusyWindowProperty = DependencyProperty.Register("FreeBusyWindow", typeof(String), typeof(UserAvatar), new PropertyMetadata(string.Empty));
        /// <summary>
        /// FreeAt and BusyAt each have a callback that turns the new time into its own status
        /// description. Each callback reads UserId when it runs, so UserId should be set first.
        /// </summary>
        public static readonly DependencyProperty FreeAtProperty = DependencyProperty.Register("FreeAt", typeof(DateTime?), typeof(UserAvatar), new PropertyMetadata(null, OnFreeAtChanged));
        public static readonly DependencyProperty BusyAtProperty = DependencyProperty.Register("BusyAt", typeof(DateTime?), typeof(UserAvatar), new PropertyMetadata(null, OnBusyAtChanged));
        public static readonly DependencyProperty IsRegisteredProperty = DependencyProperty.Register("IsRegistered", typeof(Boolean), typeof(UserAvatar), new PropertyMetadata(true));
        public static readonly DependencyProperty NeedShowStatusProperty = DependencyProperty.Register("NeedShowStatus", typeof(Boolean), typeof(UserAvatar), new PropertyMetadata(false));
        public static readonly DependencyProperty FreeStatusDescriptionProperty = DependencyProperty.Register("FreeStatusDescription", typeof(String), typeof(UserAvatar), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty BusyStatusDescriptionProperty = DependencyProperty.Register("BusyStatusDescription", typeof(String), typeof(UserAvatar), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty GroupChatParticipationInfoProperty = DependencyProperty.Register("GroupChatParticipationInfo", typeof(String), typeof(UserAvatar), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Starts as null. OnProfilesChanges runs only when a new collection instance is assigned;
        /// adding items to the current collection does not trigger it.
        /// </summary>
        public static readonly DependencyProperty ProfilesProperty = DependencyProperty.Register("Profiles", typeof(ICollection<Profile>), typeof(UserAvatar), new PropertyMetadata(null, OnProfilesChanges));

        public static readonly DependencyProperty ShowToolTipProperty = DependencyProperty.Register("ShowToolTip", typeof(Boolean), typeof(UserAvatar), new PropertyMetadata(false));
        public static readonly DependencyProperty PresenceToolTipProperty = DependencyProperty.Register("PresenceToolTip", typeof(String), typeof(UserAvatar), new PropertyMetadata(null));
        public static readonly DependencyProperty NeedShowPresenceTextProperty = DependencyProperty.Register("NeedShowPresenceText", typeof(Boolean), typeof(UserAvatar), new PropertyMetadata(false));
        

        #endregion

        #region Constructor & Destructor

        static UserAvatar()
        {
            // Points the default style key at this type, so the control's template comes from a
            // theme style keyed to UserAvatar.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UserAvatar), new FrameworkPropertyMetadata(typeof(UserAvatar)));
        }

        public UserAvatar()
        {
            // Presence subscription follows the visual tree, not the object's lifetime: it is made
            // on Loaded and removed on Unloaded.
            Loaded += UserAvatar_Loaded;
            Unloaded += UserAvatar_Unloaded;
            Focusable = false;
        }

        #endregion

        #region Public Properties

        public ICollection<Profile> Profiles
        {
            get { return (ICollection<Profile>)GetValue(ProfilesProperty); }
            set { SetValue(ProfilesProperty, value); }
        }

        public String GroupChatParticipationInfo
        {
            get { return (String)GetValue(GroupChatParticipationInfoProperty); }
            set { SetValue(GroupChatParticipationInfoProperty, value); }
        }

        public String UserId
        {
            get { return (String)GetValue(UserIdProperty); }
            set { SetValue(UserIdProperty, value); }
        }

        public String FullName
        {
            get { return (String)GetValue(FullNameProperty); }
            set { SetValue(FullNameProperty, value); }
        }

        public String Email
        {
            get { return (String)GetValue(EmailProperty); }
            set { SetValue(EmailProperty, value); }
        }

        public String DisplayName
        {
            get { return (String)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        public Profile.AvailabilityEnum Availability
        {
            get { return (Profile.AvailabilityEnum)GetValue(AvailabilityProperty); }
            set { SetValue(AvailabilityProperty, value); }
        }

        public DisplayTypeEnum DisplayType
        {
            get { return (DisplayTypeEnum)GetValue(DisplayTypeProperty); }
            set { SetValue(DisplayTypeProperty, value); }
        }

        public Boolean IsGroupChat
        {
            get { return (Boolean)GetValue(IsGroupChatProperty); }
            set { SetValue(IsGroupChatProperty, value); }
        }

        public Boolean IsFavorite
        {
            get { return (Boolean)GetValue(IsFavoriteProperty); }
            set { SetValue(IsFavoriteProperty, value); }
        }

        public Boolean NeedShowStatus
        {
            get { return (Boolean)GetValue(NeedShowStatusProperty); }
            set { SetValue(NeedShowStatusProperty, value); }
        }

        public String FreeBusyWindow
        {
            get { return (String)GetValue(FreeBusyWindowProperty); }
            set { SetValue(FreeBusyWindowProperty, value); }
        }

        public DateTime? FreeAt
        {
            get { return (DateTime?)GetValue(FreeAtProperty); }
            set { SetValue(FreeAtProperty, value); }
        }

        public DateTime? BusyAt
        {
            get { return (DateTime?)GetValue(BusyAtProperty); }
            set { SetValue(BusyAtProperty, value); }
        }

        public Boolean IsRegistered
        {
            get { return (Boolean)GetValue(IsRegisteredProperty); }
            set { SetValue(IsRegisteredProperty, value); }
        }

        public String FreeStatusDescription
        {
            get { return (String)GetValue(FreeStatusDescriptionProperty); }
            set { SetValue(FreeStatusDescriptionProperty, value); }
        }

        public String BusyStatusDescription
        {
            get { return (String)GetValue(BusyStatusDescriptionProperty); }
            set { SetValue(BusyStatusDescriptionProperty, value); }
        }

        public String PresenceToolTip
        {
            get { return (String)GetValue(PresenceToolTipProperty); }
            set { SetValue(PresenceToolTipProperty, value); }
        }

        public Boolean ShowToolTip
        {
            get { return (Boolean)GetValue(ShowToolTipProperty); }
            set { SetValue(ShowToolTipProperty, value); }
        }

        public Boolean NeedShowPresenceText
        {
            get { return (Boolean)GetValue(NeedShowPresenceTextProperty); }
            set { SetValue(NeedShowPresenceTextProperty, value); }
        }

        public Boolean IsMeetingChat
        {
            get { return (Boolean)GetValue(IsMeetingChatProperty); }
            set { SetValue(IsMeetingChatProperty, value); }
        }

        public Boolean CanAddFavorite
        {
            get { return (Boolean)GetValue(CanAddFavoriteProperty); }
            set { SetValue(CanAddFavoriteProperty, value); }
        }

        public Boolean NeedShowIcon
        {
            get { return (Boolean)GetValue(NeedShowIconProperty); }
            set { SetValue(NeedShowIconProperty, value); }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Derives the single-user values from Profiles. With exactly one profile it copies that
        /// profile into the other properties; with any count it sets IsGroupChat. Example: three
        /// profiles set IsGroupChat to true and leave UserId, Availability and the tooltip at their
        /// previous values. A null or empty collection changes nothing here, except that an empty
        /// one sets IsGroupChat to false.
        /// </summary>
        private static void OnProfilesChanges(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var userAvatar = (UserAvatar)d;

            if (userAvatar.DisplayType == DisplayTypeEnum.RoomHeader || userAvatar.DisplayType == DisplayTypeEnum.CallHeader)
                return;

            var profiles = e.NewValue as ICollection<Profile>;
            if (profiles != null)
            {
                if (profiles.Count == 1)
                {
                    var profile = profiles.Single();
                    // UserId is set before FreeAt and BusyAt, because their change callbacks read
                    // UserIdProperty to build the descriptions. Setting it here also fires
                    // OnUserIdChanged, and the next lines then set Availability again with the
                    // same lookup.
                    d.SetValue(UserIdProperty, profile.Id);
                    d.SetValue(IsRegisteredProperty, profile.IsRegistered);
                    // A presence value cached by PresenceManager wins over the availability stored
                    // on the profile. The profile's value is used only when the lookup returns
                    // null.
                    var availability = PresenceManager.Instance.GetPresence(profile.Id) ?? profile.Availability;
                    d.SetValue(AvailabilityProperty, availability);
                    // In the None display type the email is cleared rather than shown, even when
                    // the profile has one.
                    if (userAvatar.DisplayType != DisplayTypeEnum.None)
                    {
                        d.SetValue(EmailProperty, profile.Email);
                    }
                    else
                    {
                        d.SetValue(EmailProperty, string.Empty);
                    }
                    d.SetValue(FreeAtProperty, profile.FreeAt);
                    d.SetValue(BusyAtProperty, profile.BusyAt);
                    // The tooltip is built from the availability chosen above, so it agrees with
                    // the Availability property.
                    d.SetValue(PresenceToolTipProperty, GetPresenceToolTip(profile.Id, availability, profile.FreeAt, profile.BusyAt));
                }

                // Example: with two profiles in a MessageHeader, Email becomes the group-message
                // resource text. In other display types Email keeps whatever it held before.
                if (profiles.Count >= 2)
                {
                    d.SetValue(IsGroupChatProperty, true);
                    if (userAvatar.DisplayType == DisplayTypeEnum.MessageHeader)
                    {
                        d.SetValue(EmailProperty, Properties.Resources.ButtonGroupMessage);
                    }
                }
                else
                {
                    d.SetValue(IsGroupChatProperty, false);
                }
            }
        }

        /// <summary>
        /// Refreshes Availability from the presence cache whenever the id changes. A null id, or an
        /// id with no cached presence, leaves the current Availability unchanged.
        /// </summary>
        private static void OnUserIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var userAvatar = (UserAvatar)d;

            if (userAvatar.DisplayType == DisplayTypeEnum.RoomHeader || userAvatar.DisplayType == DisplayTypeEnum.CallHeader)
                return;

            if (userAvatar.UserId != null)
            {
                userAvatar.Availability = PresenceManager.Instance.GetPresence(userAvatar.UserId) ?? userAvatar.Availability;
            }
        }

        /// <summary>
        /// Passes only the free time, with no busy time and false as the last flag, so
        /// FreeStatusDescription covers the free side alone. BusyAt's callback below mirrors this
        /// with only the busy time.
        /// </summary>
        private static void OnFreeAtChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var freeAt = (DateTime?)e.NewValue;
            var freeBusyDescription = FreeBusyHelper.GetFreeBusyDescription(Convert.ToString(d.GetValue(UserIdProperty)), freeAt, null, false);
            d.SetValue(FreeStatusDescriptionProperty, freeBusyDescription);
        }

        private static void OnBusyAtChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var busyAt = (DateTime?)e.NewValue;
            var freeBusyDescription = FreeBusyHelper.GetFreeBusyDescription(Convert.ToString(d.GetValue(UserIdProperty)), null, busyAt, false);
            d.SetValue(BusyStatusDescriptionProperty, freeBusyDescription);
        }

        /// <summary>
        /// Skips header display types. Otherwise it subscribes to ProfilePresenceEvent with this
        /// control as the key that Unloaded later uses to unregister. Each update is handed to
        /// UIRunner at Normal dispatcher priority before any dependency property is touched.
        /// </summary>
        private void UserAvatar_Loaded(object sender, RoutedEventArgs e)
        {
            if (DisplayType == DisplayTypeEnum.RoomHeader || DisplayType == DisplayTypeEnum.CallHeader)
                return;

            Managers.EventManager.Instance.Register<ProfilePresenceEvent>(this, ((arg) =>
            {
                UIRunner.Instance.Invoke(System.Windows.Threading.DispatcherPriority.Normal, () =>
                    {
                        // UserId is compared when the update runs, not when the handler was
                        // registered, so events for an id the control no longer shows are ignored.
                        if (UserId == arg.ProfilePresenceUpdate.ProfileId)
                        {
                            Availability = arg.ProfilePresenceUpdate.PresenceStatus;
                            if (Profiles != null)
                            {
                                // The tooltip is refreshed only when Profiles contains a profile
                                // with the current id, since its free/busy times come from that
                                // profile. Otherwise only Availability changes, and the old
                                // tooltip stays.
                                var profile = Profiles.FirstOrDefault(x => x.Id == UserId);
                                if (profile != null)
                                {
                                    PresenceToolTip = GetPresenceToolTip(arg.ProfilePresenceUpdate.ProfileId, arg.ProfilePresenceUpdate.PresenceStatus, profile.FreeAt, profile.BusyAt);
                                }
                            }
                        }
                    });
            }));

            // Runs after subscribing, so the control starts from the cached presence, and later
            // events update it from there. When there is no cached value, the current Availability
            // is used for the tooltip.
            if (UserId != null)
            {
                Availability = PresenceManager.Instance.GetPresence(UserId) ?? Availability;
                PresenceToolTip = GetPresenceToolTip(UserId, Availability, FreeAt, BusyAt);
            }
            // An avatar that does not show a single profile counts as registered; a single
            // profile keeps the value taken from it.
            if (Profiles == null || Profiles.Count != 1)
                SetValue(IsRegisteredProperty, true);
        }

        /// <summary>
        /// Removes the presence subscription that Loaded made, but only when UserId is not null.
        /// Header display types return first, mirroring Loaded.
        /// </summary>
        private void UserAvatar_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DisplayType == DisplayTypeEnum.RoomHeader || DisplayType == DisplayTypeEnum.CallHeader)
                return;

            if (UserId != null)
            {
                Managers.EventManager.Instance.Unregister<ProfilePresenceEvent>(this);
            }
        }

        /// <summary>
        /// Builds the tooltip text by starting with the display string for the availability. If
        /// FreeBusyHelper returns a non-empty description (called with both times and true as the
        /// last flag), it is appended after " - ". With an empty description, the tooltip is the
        /// availability text alone.
        /// </summary>
        private static string GetPresenceToolTip(string profileId, Profile.AvailabilityEnum availability, DateTime? freeAt, DateTime? busyAt)
        {
            string presenceToolTip = string.Empty;
            presenceToolTip += EnumHelper.AvailabilityToDisplaySting(availability);

            var freeBusyDescription = FreeBusyHelper.GetFreeBusyDescription(profileId, freeAt, busyAt, true);
            if (!string.IsNullOrEmpty(freeBusyDescription))
            {
                presenceToolTip += @" - " + freeBusyDescription;
            }
            return presenceToolTip;
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Selects how the avatar behaves. RoomHeader and CallHeader skip all derived values and
        /// presence tracking. None clears Email when a single profile is shown. MessageHeader shows
        /// the group-message label for two or more profiles.
        /// </summary>
        public enum DisplayTypeEnum
        {
            None,
            LoginUser,
            MessageHeader,
            RoomHeader,
            CallHeader,
            ContactList,
        }

        #endregion
    }
}
