using System;
using System.Collections.Generic;
using System.Linq;
using RenveDex.Chat;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.ViewModels;

namespace RenveDex.Managers
{
    /// <summary>
    /// Owns one view model per open room, routes the services client's room pushes into them and
    /// tells the main window through RoomListChangedEvent where each goes in the room list (native
    /// mode).
    /// </summary>
    public class ChatRoomManager : IChatRoomManager
    {
        private static readonly object _lock = new object();
        private static ChatRoomManager _instance;
        private readonly Dictionary<string, RoomViewModel> _openRooms = new Dictionary<string, RoomViewModel>();
        private readonly Dictionary<string, ChatRoom> _knownRooms = new Dictionary<string, ChatRoom>();

        public static ChatRoomManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new ChatRoomManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private ChatRoomManager()
        {
            EventManager.Instance.Register<RoomUpdatedEvent>(this, e => UpdateRoom(e.Room));
            EventManager.Instance.Register<RoomDeletedEvent>(this, e => DeleteActiveRoom(e.Room));
            EventManager.Instance.Register<RoomRemovedEvent>(this, e => DeleteActiveRoom(e.Room));
            EventManager.Instance.Register<OpenRoomsUpdatedEvent>(this, e => LoadOpenChatRooms(e.Rooms));
            EventManager.Instance.Register<IncomingChatRoomMessageEvent>(this, HandleRoomMessagePush);
        }

        private static void WithChatClient(Action<IChatClient> action)
        {
            IChatClient client;
            if (ChimeClientManager.Instance.TryGetChatClient(out client))
            {
                action(client);
            }
        }

        private RoomViewModel Find(string roomId)
        {
            RoomViewModel viewModel = null;
            lock (_openRooms)
            {
                if (roomId != null)
                {
                    _openRooms.TryGetValue(roomId, out viewModel);
                }
            }
            return viewModel;
        }

        private void Remember(ChatRoom room)
        {
            lock (_openRooms)
            {
                _knownRooms[room.Id] = room;
            }
        }

        private void HandleRoomMessagePush(IncomingChatRoomMessageEvent arg)
        {
            if (arg.MessageRoom != null)
            {
                UpdateRoom(arg.MessageRoom);
            }
            var viewModel = arg.ReceivedMessage == null ? null : Find(arg.ReceivedMessage.RoomId);
            if (viewModel != null)
            {
                viewModel.UpdateMessage(arg.ReceivedMessage);
            }
        }

        public void UpdateRoom(ChatRoom room, RoomViewModel roomViewModel = null)
        {
            if (room == null || string.IsNullOrEmpty(room.Id))
            {
                return;
            }
            Remember(room);
            var viewModel = roomViewModel ?? Find(room.Id);
            if (viewModel != null)
            {
                viewModel.ChatRoom = room;
            }
            TextConversationManager.SendUnreadCount();
        }

        public void LoadAllRooms(Action<IList<ChatRoom>> ok, Action<IEvmevoRepositoryError> error)
        {
            IChatClient client;
            if (!ChimeClientManager.Instance.TryGetChatClient(out client))
            {
                error?.Invoke(new EvmevoRestRepositoryError { Code = -1, Message = "The chat client is not running" });
                return;
            }
            client.GetAllRooms(rooms =>
            {
                foreach (var room in rooms)
                {
                    Remember(room);
                }
                ok?.Invoke(rooms);
            }, (message, code) => error?.Invoke(new EvmevoRestRepositoryError { Code = code, Message = message }));
        }

        /// <summary>
        /// Opens the room for real-time messages and returns its view model; with notifyChanges the
        /// room is placed at position in the room list.
        /// </summary>
        public RoomViewModel OpenRoom(ChatRoom room, int position = 0, bool notifyChanges = false, bool isSelected = false)
        {
            if (room == null || string.IsNullOrEmpty(room.Id))
            {
                return null;
            }
            Remember(room);
            RoomViewModel viewModel;
            bool isNew;
            lock (_openRooms)
            {
                isNew = !_openRooms.TryGetValue(room.Id, out viewModel);
                if (isNew)
                {
                    viewModel = new RoomViewModel(room);
                    _openRooms[room.Id] = viewModel;
                }
            }
            if (!isNew)
            {
                viewModel.ChatRoom = room;
            }
            if (isSelected)
            {
                viewModel.IsSelected = true;
            }
            WithChatClient(client => client.OpenRoom(room.Id, opened => UpdateRoom(opened),
                (error, code) => LogManager.Instance.LogError("Failed to open room ", room.Id, ": ", error)));
            if (notifyChanges)
            {
                EventManager.Instance.Send(new RoomListChangedEvent
                {
                    Action = isNew ? RoomListChangedEvent.ChangeAction.Added : RoomListChangedEvent.ChangeAction.Updated,
                    Position = position,
                    RoomVM = viewModel
                });
            }
            return viewModel;
        }

        /// <summary>
        /// Takes the room out of the open rooms (closed, left, deleted or lost); the main window
        /// removes its tab, and disposes its view model, on the Removed event.
        /// </summary>
        public void DeleteActiveRoom(ChatRoom room)
        {
            if (room == null || string.IsNullOrEmpty(room.Id))
            {
                return;
            }
            RoomViewModel viewModel;
            lock (_openRooms)
            {
                if (_openRooms.TryGetValue(room.Id, out viewModel))
                {
                    _openRooms.Remove(room.Id);
                }
            }
            WithChatClient(client =>
            {
                client.CloseRoom(room.Id);
                client.ChangeRoomVisibility(room.Id, false, hidden => LogManager.Instance.LogInfo("Room ", room.Id, " hidden"),
                    (error, code) => LogManager.Instance.LogInfo("Room ", room.Id, " could not be hidden: ", error));
            });
            if (viewModel != null)
            {
                EventManager.Instance.Send(new RoomListChangedEvent
                {
                    Action = RoomListChangedEvent.ChangeAction.Removed,
                    Position = Math.Max(viewModel.Position, 0),
                    RoomVM = viewModel
                });
            }
            TextConversationManager.SendUnreadCount();
        }

        /// <summary>
        /// The rooms the user keeps open, in list order.
        /// </summary>
        public void LoadOpenChatRooms(IList<ChatRoom> activeRoomList)
        {
            if (activeRoomList == null)
            {
                return;
            }
            for (int position = 0; position < activeRoomList.Count; position++)
            {
                OpenRoom(activeRoomList[position], position, true);
            }
            TextConversationManager.SendUnreadCount();
        }

        public void Cleanup()
        {
            List<RoomViewModel> viewModels;
            lock (_openRooms)
            {
                viewModels = _openRooms.Values.ToList();
                _openRooms.Clear();
                _knownRooms.Clear();
            }
            foreach (var viewModel in viewModels)
            {
                viewModel.Dispose();
            }
        }

        public ChatRoom GetRoom(ChatRoomMessage message)
        {
            return message == null ? null : GetRoom(message.RoomId);
        }

        public ChatRoom GetRoom(string roomID)
        {
            var viewModel = Find(roomID);
            if (viewModel != null)
            {
                return viewModel.ChatRoom;
            }
            ChatRoom room = null;
            lock (_openRooms)
            {
                if (roomID != null)
                {
                    _knownRooms.TryGetValue(roomID, out room);
                }
            }
            return room;
        }

        public void MarkRoomMessageAsRead(ChatRoomMessage message)
        {
            if (message == null || string.IsNullOrEmpty(message.RoomId))
            {
                return;
            }
            WithChatClient(client => client.MarkRoomMessageRead(message.RoomId, message.Id,
                () => TextConversationManager.SendUnreadCount(),
                (error, code) => LogManager.Instance.LogError("Failed to mark room message ", message.Id, " as read: ", error)));
        }

        /// <summary>
        /// After a meeting ends, the meeting chat rooms no longer offer to return to it.
        /// </summary>
        public void ResetMeetingChatReturnMeetingBtnEnabled()
        {
            List<RoomViewModel> viewModels;
            lock (_openRooms)
            {
                viewModels = _openRooms.Values.ToList();
            }
            foreach (var viewModel in viewModels.Where(vm => vm.ChatRoom != null && vm.ChatRoom.IsMeetingRoom))
            {
                viewModel.IsReturnMeetingBtnEnabled = false;
            }
        }

        /// <summary>
        /// The room's model carries the mute option, so it is read back from the services client.
        /// </summary>
        public void UpdateRoomMuteOption(string roomID, ConversationMuteOption updatedOption)
        {
            WithChatClient(client => client.UpdateRoomMuteOption(roomID, updatedOption,
                () => client.GetRoom(roomID, room => UpdateRoom(room),
                    (error, code) => LogManager.Instance.LogError("Failed to reload room ", roomID, ": ", error)),
                (error, code) => LogManager.Instance.LogError("Failed to update the notifications of room ", roomID, ": ", error)));
        }

        public Dictionary<string, Tuple<long, bool>> GetUnreadCountsMention()
        {
            lock (_openRooms)
            {
                return _openRooms.Values.Where(vm => vm.ChatRoom != null)
                    .ToDictionary(vm => vm.ChatRoom.Id, vm => Tuple.Create(vm.ChatRoom.UnreadCount, vm.ChatRoom.AnyUnreadMention));
            }
        }
    }
}
