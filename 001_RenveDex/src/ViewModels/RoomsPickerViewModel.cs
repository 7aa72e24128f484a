/*
 * Lists chat rooms for the user to pick from and passes the choice on. Construction loads the
 * rooms at once from the chat client obtained through ChimeClientManager. Results are added to
 * Rooms through UIRunner, and IsNotBusy turns true when loading ends either way. Picking a
 * non-null room closes this window and sends a RoomSelectedEvent. Creating a room closes this
 * window and opens the room-creation window as a modal.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using RenveDex.Chat;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using System.Windows.Controls;

namespace RenveDex.ViewModels
{
    public class RoomsPickerViewModel : BaseViewModel
    {
        public ObservableCollection<ChatRoom> Rooms
        {
            get
            {
                return _rooms;
            }
            // Assignment goes through SetValueAndRaiseEvent with _roomsLock, while LoadRooms adds
            // to the existing collection instead of assigning a new one.
            set { SetValueAndRaiseEvent(ref _rooms, value, () => Rooms, _roomsLock); }
        }
        private object _roomsLock = new object();
        private ObservableCollection<ChatRoom> _rooms = new ObservableCollection<ChatRoom>();

        /// <summary>
        /// Starts false and is set true only by the load callbacks, so if no chat client is
        /// available it stays false.
        /// </summary>
        private bool _isNotBusy = false;
        public bool IsNotBusy
        {
            get { return _isNotBusy; }
            set { SetValueAndRaiseEvent(ref _isNotBusy, value, () => IsNotBusy); }
        }

        public RoomsPickerViewModel()
        {
            CloseRoomsPickerWindowCommand = new DelegateCommand(CloseRoomsPickerWindow);
            SelectRoomCommand = new DelegateCommandWithParam<ChatRoom>(SelectRoom);
            Init();
        }

        void Init()
        {
            LoadRooms();
        }

        private void LoadRooms()
        {
            // Clearing first means a repeated load would not duplicate rooms.
            _rooms.Clear();
            IChatClient cc;

            if (ChimeClientManager.Instance.TryGetChatClient(out cc))
            {
                cc.GetAllRooms((rooms) =>
                {
                    // The room additions and the flag change are queued through UIRunner, but the
                    // log line below is outside that queued action, so it may run before the rooms
                    // appear.
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        for (int i = 0; i < rooms.Count; i++)
                        {
                            _rooms.Add(rooms[i]);
                        }
                        IsNotBusy = true;
                    });
                    LogManager.Instance.LogInfo("Number of chat rooms loaded: ", rooms.Count);
                }, 
                (err, code) =>
                {
                    // On failure the error text is logged and the list stays as cleared, but
                    // IsNotBusy still becomes true.
                    LogManager.Instance.LogError(string.Format("Error loading rooms... {0}", err));

                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        IsNotBusy = true;
                    });
                });
            }
        }

        public ICommand CloseRoomsPickerWindowCommand
        {
            get;
            private set;
        }

        public ICommand SelectRoomCommand
        {
            get;
            private set;
        }

        public ICommand CreateNewRoomCommand
        {
            get
            {
                return new DelegateCommand(CreateNewRoom);
            }
        }

        public ICommand MoveUpCommand {
            get
            {
                return new DelegateCommandWithParam<ListBox>((ListBox listBox) =>
                {
                    // Index 0 is the lower bound, so at the first item, or with nothing selected
                    // (-1), the selection does not move.
                    if (listBox.SelectedIndex > 0)
                    {
                        listBox.SelectedIndex--;
                    }
                });
            }
        }

        public ICommand MoveDownCommand
        {
            get
            {
                return new DelegateCommandWithParam<ListBox>((ListBox listBox) =>
                {
                    listBox.SelectedIndex++;
                });
            }
        }

        private void CloseRoomsPickerWindow()
        {
            WindowManager.Instance.CloseWindow(typeof(RoomsPickerViewModel), false);
        }

        private void CreateNewRoom()
        {
            // The picker is closed first so it is not left open behind the modal create-room
            // window.
            CloseRoomsPickerWindow();
            WindowManager.Instance.ShowModalWindow(typeof(CreateRoomViewModel));
        }

        private void SelectRoom(ChatRoom selectedRoom)
        {
            // A null selection is ignored, leaving the window open.
            if (selectedRoom != null)
            {
                WindowManager.Instance.CloseWindow(typeof(RoomsPickerViewModel), false);
                EventManager.Instance.Send(new RoomSelectedEvent() { Room = selectedRoom });
            }
        }
    }
}
