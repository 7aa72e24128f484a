using System;
using RenveDex.Models;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// One entry of a conversation or room list. It wraps the message model and keeps the delivery
    /// state that the list shows under the user's own messages.
    /// </summary>
    public class MessageViewModel : BaseViewModel
    {
        private AbstractMessage _model;
        private MessageState _state;
        private int _readCount;
        private readonly int _numOfReceipts;

        /// <param name="numOfReceipts">How many people receive the message; more than one shows a
        /// read tally.</param>
        public MessageViewModel(AbstractMessage message, int numOfReceipts)
        {
            _model = message;
            _numOfReceipts = numOfReceipts;
            _state = StateOf(message, out _readCount);
        }

        public AbstractMessage Model
        {
            get { return _model; }
            private set
            {
                // Assigned even when equal: an update carries the same id with new details.
                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }

        public bool IsOwnMessage
        {
            get { return _model != null && _model.IsOwnMessage; }
        }

        public Profile MessageProfile
        {
            get { return _model == null ? null : _model.Profile; }
        }

        /// <summary>
        /// Status text under an own message; null for other people's messages and for a room
        /// message that was sent without error.
        /// </summary>
        public string DisplayState
        {
            get
            {
                if (!IsOwnMessage)
                {
                    return null;
                }
                switch (_state)
                {
                    case MessageState.Sending:
                        return Resources.TextMessage_Sending;
                    case MessageState.Error:
                        return "Error!";
                }
                if (_model is ChatRoomMessage)
                {
                    return null;
                }
                if (_numOfReceipts <= 1)
                {
                    return _state == MessageState.Read ? Resources.TextMessage_Read
                        : _state == MessageState.Delivered ? Resources.TextMessage_Delivered
                        : Resources.TextMessage_Sent;
                }
                if (_readCount <= 0)
                {
                    return "Sent.";
                }
                return _readCount >= _numOfReceipts ? "Read by All." : String.Format("Read by {0} of {1}.", _readCount, _numOfReceipts);
            }
        }

        public void UpdateMessageState(MessageState state, int readCount)
        {
            _state = state;
            _readCount = readCount;
            RaisePropertyChanged(() => DisplayState);
        }

        /// <summary>
        /// A sent message gets its server id (and time) in place of its client-side entry.
        /// </summary>
        public void UpdateIdAndState(AbstractMessage message)
        {
            if (message == null || _model == null)
            {
                return;
            }
            _model.Id = message.Id;
            _model.CreatedAt = message.CreatedAt;
            int readCount;
            UpdateMessageState(StateOf(message, out readCount), readCount);
        }

        public void UpdateMessageDetails(AbstractMessage message)
        {
            if (message == null)
            {
                return;
            }
            Model = message;
            RaisePropertyChanged(() => IsOwnMessage);
            RaisePropertyChanged(() => MessageProfile);
            int readCount;
            UpdateMessageState(StateOf(message, out readCount), readCount);
        }

        /// <summary>
        /// Text messages count their read and delivery receipts; a message with a server id and no
        /// known state counts as sent.
        /// </summary>
        private static MessageState StateOf(AbstractMessage message, out int readCount)
        {
            readCount = 0;
            MessageState state = MessageState.Unknown;
            var text = message as TextMessage;
            if (text != null)
            {
                readCount = (int)text.ReadCount;
                if (text.ReadCount > 0)
                {
                    return MessageState.Read;
                }
                if (text.DeliveryCount > 0)
                {
                    return MessageState.Delivered;
                }
                state = text.State;
            }
            else if (message is ChatRoomMessage)
            {
                state = ((ChatRoomMessage)message).State;
            }
            if (state == MessageState.Unknown && message != null)
            {
                state = string.IsNullOrEmpty(message.Id) ? MessageState.Sending : MessageState.Sent;
            }
            return state;
        }
    }
}
