/*
 * Declares message states, the attachment contracts and the conversation mute options.
 */
using System.Net.Mail;

namespace RenveDex.Models
{
    public enum MessageState
    {
        Unknown,
        Sending,
        Sent,
        Delivered,
        Read,
        Error
    }

    public interface IAttachment
    {
		string ContentType { get; set; }
		string FileName { get; set; }
		int Size { get; set; }
        string Url { get; set; }
        byte[] ThumbnailBits { get; }
        string MessageID { get; }
        bool IsRoomAttachment { get; }
        string ConversationID { get; }
    }
    internal interface IAttachable
    {
        Attachment Attachment { get; set; }
        bool IsAttachmentOnly { get; }
    }

    /// <summary>
    /// None and Mute are aliases of Full and Muted, so (int)None is 2, ToString may print either
    /// name, and a switch cannot list both names of one value.
    /// </summary>
    public enum ConversationMuteOption
    {
        Normal = 0,
        Muted = 1,
        Full = 2,
        OnlyDirect = 3,
        None = Full,
        Mute = Muted,
    }

}
