/*
 * Holds a user's profile, either deserialized from the server or built from a native profile_t,
 * with flags derived from it for registration, features, permissions and paywall limits.
 * ProfileSettings is created on first read and points back to this profile. EnableMeetAtEvmevo
 * saves a new settings object through the repository and records the feature locally only once the
 * server accepts it. Availability raises a property change so that bindings follow presence
 * updates. Two static factories build profiles from native data or for room-wide mentions.
 */
using RenveDex.Chat;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RenveDex.Models
{
	[ResourceInfo("/", ServiceEndpoint = Endpoint.CCP, RemoteType = "profile")]
	public class Profile : EvmevoModel {

		public enum AvailabilityEnum { None, Unknown, Available, Busy, Idle, MayBeAway, Phone, Private, Offline }

		public enum ManualAvailabilityEnum { Automatic, Available, Busy }

		/// <summary>
		/// Feature name shared by IsMeetAtEvmevoEnabled and EnableMeetAtEvmevo, so the flag that is
		/// read and the flag that is written always match.
		/// </summary>
		private const string MeetAtEvmevoFeature = "meet_at_evmevo";

		[JsonIgnore]
		private string _emailDomain;

		/// <summary>
		/// The only property marked SerializeTo, so it is the one field this model sends through
		/// the model serializer.
		/// </summary>
		[SerializeTo("email")]
		[JsonProperty(PropertyName = "email")]
		[DeserializeFrom("email")]
		public string Email { get; set; }

		[DeserializeFrom("display_name")]
		public string DisplayName { get; set; }

		[DeserializeFrom("full_name")]
		public string FullName { get; set; }

		[DeserializeFrom("presence_channel")]
		public string PresenceChannel { get; set; }

		[DeserializeFrom("profile_channel")]
		public string ProfileChannel { get; set; }

		[JsonIgnore]
		public VanityName VanityName { get; set; }

		/// <summary>
		/// HasWebinarEnabled does not read this lowercase list. Features, which is filled from the
		/// "features" key, is a separate property.
		/// </summary>
		[JsonIgnore]
		public List<string> features { get; set; }
		[JsonIgnore]
		public bool HasWebinarEnabled
		{
			get
			{
				// Needs an exact "webinar_feature" entry in Features, and a profile with no
				// features list reports false.
				return Features != null && Features.Contains("webinar_feature");
			}
		}

		[JsonIgnore]
		public string display_formatted_string { get { return string.Format( "{0} ({1})", this.FullName, this.Email); } }

		public string EmailDomain {
			get {
				// Computed on the first read and cached after that. The domain is the text after
				// the last '@'. An email with no '@' yields the whole string, because LastIndexOf
				// returns -1 and the substring then starts at 0.
				_emailDomain = _emailDomain ?? this.Email.Substring(this.Email.LastIndexOf('@') + 1);
				return _emailDomain;
			}
		}

		[DeserializeFrom("first_name")]
		public string FirstName { get; set; }

		[DeserializeFrom("last_name")]
		public string LastName { get; set; }

		/// <summary>
		/// Defaults to true, so a profile deserialized without a registered? key counts as
		/// registered.
		/// </summary>
		private bool _isRegistered = true;
		[DeserializeFrom("registered?")]
		[JsonIgnore]
		public bool IsRegistered {
			get {
				return _isRegistered;
			}
			set {
				_isRegistered = value;
			}
		}
		
		[JsonIgnore]
		[DeserializeFrom("features")]
		public List<string> Features { get; set; }

		public bool Self { get; set; }

		[JsonIgnore]
		public ScheduleMeetingInfo ScheduleMeetingInfo { get; set; }
		
		[JsonIgnore]
		public bool IsCreated {
			get {
				// True for registered profiles, and also for unregistered ones that already have a
				// first or last name.
				return IsRegistered || !string.IsNullOrEmpty(FirstName) || !string.IsNullOrEmpty(LastName);
			}
		}

		[JsonIgnore]
		public bool HasPremiumPotsEnabled
		{
			get { return true; }
		}
		
		[JsonIgnore]
		public bool IsCurrentUser
		{
			// Looks up the signed-in user on every read instead of caching it, and compares
			// through Equals as EvmevoModel defines it.
			get { return this.Equals(UserManager.Instance.GetUser()); }
		}
		
		public override string ToString()
		{
			return this.FullName;
		}

		[JsonIgnore]
		public bool IsRealProfile
		{
			get
			{
				// Any profile with a non-empty Email counts, whether or not it is registered.
				return !string.IsNullOrEmpty(Email);
			}
		}

		private AvailabilityEnum _availability;
		[JsonIgnore]
		public AvailabilityEnum Availability
		{
			get { return _availability; }
			// Raises the change on every set, even when the value is the same, so bindings are
			// notified each time presence is applied.
			set { _availability = value; RaisePropertyChanged(() => Availability); }
		}

		[JsonIgnore]
		public DateTime? FreeAt { get; set; }

		[JsonIgnore]
		public DateTime? BusyAt { get; set; }

		/// <summary>
		/// Starts as true, so messaging is allowed unless the server sends can_be_messaged? as
		/// false.
		/// </summary>
		private bool _canBeMessaged = true;
		[JsonIgnore]
		[DeserializeFrom("can_be_messaged?")]
		public bool CanBeMessaged { get { return _canBeMessaged; } set { _canBeMessaged = value; } }

		[JsonIgnore]
		[DeserializeFrom("bot?")]
		public bool IsBot { get; set; }

		[JsonIgnore]
		public bool IsAllProfiles { get; private set; }

		[JsonIgnore]
		public bool IsAllPresents { get; private set; }

		private ProfileSettings _profileSettings;
		/// <summary>
		/// Created on first read, so the settings screens can copy values onto it before the
		/// server has sent any.
		/// </summary>
		[JsonIgnore]
		[DeserializeFrom("profile_settings")]
		public ProfileSettings ProfileSettings
		{
			// The lazily created settings point back at this profile. Later reads return that same
			// object, so values copied onto it are kept.
			get { return _profileSettings ?? (_profileSettings = new ProfileSettings { Profile = this }); }
			set { _profileSettings = value; }
		}

		public ManualAvailabilityEnum ManualAvailability
		{
			// Reading this creates ProfileSettings through the lazy getter when none exists yet,
			// so it never sees a null settings object.
			get { return ProfileSettings.ManualAvailability; }
		}

		[JsonIgnore]
		[DeserializeFrom("permissions")]
		public ProfilePermissions ProfilePermissions { get; set; }

		[JsonIgnore]
		[DeserializeFrom("paywall_settings")]
		public PaywallSettings PaywallSettings { get; set; }

		[JsonIgnore]
		[DeserializeFrom("text_conversation_settings")]
		public TextConversationSettings TextConversationSettings { get; set; }

		[JsonIgnore]
		[DeserializeFrom("toll_dialin")]
		public string TollDialIn { get; set; }

		[JsonIgnore]
		[DeserializeFrom("toll_free_dialin")]
		public string TollFreeDialIn { get; set; }

		[JsonIgnore]
		public DialIn DefaultTollDialIn { get; set; }

		[JsonIgnore]
		public DialIn DefaultTollFreeDialIn { get; set; }

		[JsonIgnore]
		[DeserializeFrom("international_dialin_info_url")]
		public string InternationalDialInInfoUrl { get; set; }

		[JsonIgnore]
		[DeserializeFrom("provisioned_phone_number")]
		public string ProvisionedPhoneNumber { get; set; }

		[JsonIgnore]
		[DeserializeFrom("vanity_name")]
		public string Name { get; set; }

		[JsonIgnore]
		[DeserializeFrom("vanity_url")]
		public string VanityUrl { get; set; }

		[JsonIgnore]
		[DeserializeFrom("display_vanity_url")]
		public string DisplayVanityUrl { get; set; }

		[JsonIgnore]
		[DeserializeFrom("display_vanity_url_prefix")]
		public string DisplayVanityUrlPrefix { get; set; }

		[JsonIgnore]
		[DeserializeFrom("meeting_join_url")]
		public string MeetingJoinUrl { get; set; }

		[JsonIgnore]
		public bool HasVanityUrl
		{
			// A VanityName object, when present, decides the result by itself, and the VanityUrl
			// string counts only when there is no VanityName.
			get { return VanityName != null ? !string.IsNullOrEmpty(VanityName.VanityUrl) : !string.IsNullOrEmpty(VanityUrl); }
		}

		[JsonIgnore]
		public bool IsMeetAtEvmevoEnabled
		{
			get { return Features != null && Features.Contains(MeetAtEvmevoFeature); }
		}

		/// <summary>
		/// A profile without permissions from the server is not restricted.
		/// </summary>
		public bool IsPermissionEnabled(PermissionEnum permission)
		{
			var p = ProfilePermissions;
			if (p == null) return true;
			switch (permission)
			{
				case PermissionEnum.Attachments: return p.EnableAttachments;
				case PermissionEnum.Contacts: return p.EnableContacts;
				case PermissionEnum.Hyperlinks: return p.EnableHyperlinks;
				case PermissionEnum.Messaging: return p.EnableMessaging;
				case PermissionEnum.ScreenSharing: return p.EnableScreenSharing;
				case PermissionEnum.StartMeeting: return p.EnableStartMeeting;
				// Any permission value not listed above reads EnableVideoSharing.
				default: return p.EnableVideoSharing;
			}
		}

		public bool IsPaywallSettingDisabled(PaywallSettingEnum setting)
		{
			var p = PaywallSettings;
			// Without paywall settings nothing is disabled, so every setting reads false.
			if (p == null) return false;
			switch (setting)
			{
				case PaywallSettingEnum.InstallPlugin: return p.DisableInstallPlugin;
				case PaywallSettingEnum.ScheduleMeeting: return p.DisableScheduleMeeting;
				// Any setting value not listed above reads DisableVanityUrl.
				default: return p.DisableVanityUrl;
			}
		}

		/// <summary>
		/// Saves the profile settings with the meet-at feature; the feature is recorded on this
		/// profile once the server accepts it.
		/// </summary>
		public void EnableMeetAtEvmevo(Action<ProfileSettings> ok = null, Action<IEvmevoRepositoryError> error = null)
		{
			// Copies the current invite and personalized-PIN values into the new settings object
			// so they go out alongside the feature, and sends only the meet-at feature in
			// Features. Reading ProfileSettings here creates it if it is still missing.
			var settings = new ProfileSettings
			{
				Profile = this,
				InviteUnregisteredAttendeesSetting = ProfileSettings.InviteUnregisteredAttendeesSetting,
				UsePersonalizedPINSetting = ProfileSettings.UsePersonalizedPINSetting,
				Features = new List<string> { MeetAtEvmevoFeature }
			};
			EvmevoRepository<ProfileSettings>.Instance.Put(settings, result =>
			{
				// The local list changes only after the server accepts the update, and the
				// Contains check stops the name from being added twice when the feature is enabled
				// again.
				if (Features == null) Features = new List<string>();
				if (!Features.Contains(MeetAtEvmevoFeature)) Features.Add(MeetAtEvmevoFeature);
				// IsMeetAtEvmevoEnabled is computed and has no setter to raise its own change, so
				// it is raised here once Features has been updated.
				RaisePropertyChanged(() => IsMeetAtEvmevoEnabled);
				ok?.Invoke(result);
			}, err =>
			{
				LogManager.Instance.LogError("Error enabling meet at evmevo: " + err.Message);
				error?.Invoke(err);
			});
		}

		public static Profile CreateInstance(profile_t profile)
		{
			// Every type except PROFILE_TYPE_UNKNOWN counts as registered, and both the bot and
			// the meeting-bot types count as bots. Id is copied as given, while the name and email
			// fields are decoded from native UTF-8.
			var type = (profile_type_t)profile.profile_type;
			return new Profile
			{
				Id = profile.profile_id,
				DisplayName = NativeHelper.StringFromNativeUtf8(profile.display_name),
				FullName = NativeHelper.StringFromNativeUtf8(profile.full_name),
				Email = NativeHelper.StringFromNativeUtf8(profile.email),
				IsRegistered = type != profile_type_t.PROFILE_TYPE_UNKNOWN,
				IsBot = type == profile_type_t.PROFILE_TYPE_BOT || type == profile_type_t.PROFILE_TYPE_MEETING_BOT,
			};
		}

		/// <summary>
		/// The profile that stands for an @all (true) or @present (false) room mention.
		/// </summary>
		public static Profile GetSpecialProfiles(bool all)
		{
			var name = all ? Properties.Resources.RoomMessageTextInputBehavior_OnChatInputKeyUp__all_ : Properties.Resources.RoomMessageTextInputBehavior_OnChatInputKeyUp__present_;
			// These profiles have no Email, so IsRealProfile is false for them, and exactly one of
			// IsAllProfiles and IsAllPresents is set.
			return new Profile { FullName = name, DisplayName = name, IsAllProfiles = all, IsAllPresents = !all };
		}
	}
}
