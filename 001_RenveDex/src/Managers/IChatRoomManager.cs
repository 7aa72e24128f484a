/*
 * Manages chat rooms and their view models. It loads all rooms with success and error callbacks
 * and opens a room into a RoomViewModel at a list position. It updates, deletes and marks rooms
 * read, and finds a room by id or from a message. GetUnreadCountsMention returns a long count and
 * a bool flag for each string key.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using CefSharp;

using Newtonsoft.Json;
using RenveDex.ViewModels;
using Newtonsoft.Json.Linq;
using GalaSoft.MvvmLight.Threading;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;

using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Meetings;

namespace RenveDex.Managers
{
    public interface IChatRoomManager
    {
        void UpdateRoom(ChatRoom room, RoomViewModel roomViewModel = null);
        void LoadAllRooms(Action<IList<ChatRoom>> ok, Action<IEvmevoRepositoryError> error);
        RoomViewModel OpenRoom(ChatRoom room, int position = 0, bool notifyChanges = false, bool isSelected = false);
        void DeleteActiveRoom(ChatRoom room);
        void LoadOpenChatRooms(IList<ChatRoom> activeRoomList);
        void Cleanup();
        ChatRoom GetRoom(ChatRoomMessage message);
        ChatRoom GetRoom(string roomID);
        void MarkRoomMessageAsRead(ChatRoomMessage message);
        void ResetMeetingChatReturnMeetingBtnEnabled();
        void UpdateRoomMuteOption(string roomID, ConversationMuteOption updatedOption);
        Dictionary<string, Tuple<long, bool>> GetUnreadCountsMention();
    }
}
