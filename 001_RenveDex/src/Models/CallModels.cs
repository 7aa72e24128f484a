using Newtonsoft.Json;

namespace RenveDex.Models
{
    /// <summary>
    /// Features that can be restricted for accounts without a paid plan.
    /// </summary>
    public enum PaywallSettingEnum
    {
        InstallPlugin,

        ScheduleMeeting,

        VanityUrl,
    }

    public enum PermissionEnum
    {
        Attachments,

        Contacts,

        Hyperlinks,

        Messaging,

        ScreenSharing,

        StartMeeting,

        VideoSharing
    }

    public struct ConferencePinType
    {
        public const string Personal = "Personal";
        public const string Conference = "Conference";
    }

    public enum ScheduleMeetingInfoPath
    {
        personal_pin_info,

        onetime_pin_info,

        webinar_pin_info
    }

    public enum MembershipType
    {
        ConferenceBridgeCaller,
        Profile
    }

    public enum MembershipRole
    {
        Admin,
        Participant,
        Standard = Participant
    }

    /// <summary>
    /// Starts at 1 so that a default value of 0 means no recording action.
    /// </summary>
    public enum RecordingActions
    {
        STARTED = 1,
        STOPPED
    }

    public enum ParticipationIconType
    {
        volume,
        echo,
        dialIn
    }

    /// <summary>
    /// Member names are lowercase with underscores, apparently matching the wire text, so renaming
    /// one changes the value sent or parsed.
    /// </summary>
    public enum CallParticipationStatus
    {
        present,

        checked_in,

        invited,

        hung_up,

        dropped,

        running_late,

        declined,

        inactive,

        online,
    }

    //indicates the type of meeting this is
    //a UNIQUE pin is a one time use pin that doesn't require any scheduling
    //a PERSONAL pin is a permanent pin owned by an account
    //a Conference pin is a scheduled pin that only the owner/host can activate 
    public enum EMeetingPINType
    {
        Unknown = 0,
        UNIQUE = 1,
        PERSONAL = 2,
        Conference = 3
    }

    public enum MeetingAction
    {
        end
    }

    public enum ParticipationAction
    {
        decline,
        hung_up,
        mute,
        remove,
        unmute
    }

    public enum EmailAction
    {
        primary
    }

    public enum ProfileAction
    {
        enable_scheduled_meetings
    }

    public enum CallAction
    {
        mute_others
    }

    public enum FavoriteAction
    {
        favorite,
        unfavorite
    }

    public enum VerificationStatusEnum
    {
        none,
        verification_pending,
        unverified,
        verified
    }

    public enum MeetingPrompt
    {
        None, ThumbsUpDownWithComments
    }
}
