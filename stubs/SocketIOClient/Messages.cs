// Stand-in for the socket.io 0.9 client library's messages (see Client.cs): a message knows its frame
// "type:id:endpoint:data" (Encoded), its ack id, endpoint, the event it is raised under and its text.
namespace SocketIOClient.Messages
{
    public interface IMessage
    {
        int? AckId { get; }
        string Endpoint { get; }
        string Event { get; }
        string MessageText { get; }
        string Encoded { get; }
    }

    public class TextMessage : IMessage
    {
        public TextMessage(string textMessage)
        {
            MessageText = textMessage;
        }

        public int? AckId => null;
        public string Endpoint => string.Empty;
        public string Event => "message";
        public string MessageText { get; }
        public string Encoded => "3:::" + MessageText;
    }

    internal sealed class ReceivedMessage : IMessage
    {
        public ReceivedMessage(string encoded, int? ackId, string endpoint, string text, string eventName)
        {
            Encoded = encoded;
            AckId = ackId;
            Endpoint = endpoint;
            MessageText = text;
            Event = eventName;
        }

        public int? AckId { get; }
        public string Endpoint { get; }
        public string Event { get; }
        public string MessageText { get; }
        public string Encoded { get; }
    }
}
