/*
 * Backs a dialog that edits one chat room's mute option: the constructor copies the room's name
 * and current MuteOption, UpdateSelectedNotificationCommand changes only the local
 * SelectedMuteOption, and SaveMuteNotificationCommand writes the choice through ChatRoomManager
 * and closes the window. Nothing reaches the room until save runs.
 */
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using System.Windows.Input;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    public class RoomMuteNotificationsViewModel : BaseViewModel
    {
        private ICommand _updateSelectedNotificationCommand;
        private ChatRoom _room;

        public RoomMuteNotificationsViewModel(ChatRoom room)
        {
            UpdateRoomDetails(room);
        }

        public string Title { get; private set; }
        public ConversationMuteOption SelectedMuteOption { get; private set; }
        
        public ICommand UpdateSelectedNotificationCommand
        {
            get
            {
                if (_updateSelectedNotificationCommand == null)
                {
                    // Created on first read and cached, so every binding gets the same command
                    // instance.
                    _updateSelectedNotificationCommand = new DelegateCommandWithParam<ConversationMuteOption>((muteOption) =>
                    {
                        this.SelectedMuteOption = muteOption;
                        this.RaisePropertyChanged(() => this.SelectedMuteOption);
                    });
                }
                return _updateSelectedNotificationCommand;
            }
        }
        
        public ICommand SaveMuteNotificationCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    ChatRoomManager.Instance.UpdateRoomMuteOption(this._room.Id, this.SelectedMuteOption);
                    WindowManager.Instance.CloseWindow(typeof(RoomMuteNotificationsViewModel));
                });
            }
        }

        private void UpdateRoomDetails(ChatRoom room)
        {
            // With a null room nothing is set: _room stays null and Title and SelectedMuteOption
            // keep their defaults.
            if(room == null)
            {
                return;
            }

            this._room = room;
            this.Title = string.Format(Resources.Notification_settings_for_room, room.Name);
            this.SelectedMuteOption = room.MuteOption;
            // An empty property name is the INotifyPropertyChanged convention for all properties,
            // needed because the Title and SelectedMuteOption setters raise no notification of
            // their own.
            RaisePropertyChanged(string.Empty);
        }
    }
}
