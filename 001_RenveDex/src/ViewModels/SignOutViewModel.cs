/*
 * Drives a sign-out confirmation window. Whoever opens it sets Title, Icon, Header, Content and a
 * callback. The Header and Content setters also raise change events for HasHeader and HasContent,
 * so bindings to those derived flags refresh together. SignOut and SignOutAll call the callback
 * with a LogoutAppEvent whose IsLogoutAllDevices is false or true, then close the window. Close
 * only closes it, without calling back.
 */
namespace RenveDex.ViewModels
{
    using Events;
    using Helpers;
    using Managers;
    using System;
    using System.Windows.Input;
    using System.Windows.Media;

    public class SignOutViewModel : BaseViewModel
    {
        private string _header;

        private string _content;

        private Action<LogoutAppEvent> _callback;

        public string Title { get; set; }

        public ImageSource Icon { get; set; }

        public string Header
        {
            get
            {
                return this._header;
            }

            set
            {
                // The field is assigned directly, so both change events fire on every set, even
                // when the value is unchanged.
                this._header = value;
                RaisePropertyChanged(() => this.Header);
                RaisePropertyChanged(() => this.HasHeader);
            }
        }

        public string Content
        {
            get
            {
                return this._content;
            }

            set
            {
                this._content = value;
                RaisePropertyChanged(() => this.Content);
                RaisePropertyChanged(() => this.HasContent);
            }
        }

        public bool HasHeader
        {
            get
            {
                // Null and empty both count as having no header.
                return !string.IsNullOrEmpty(this._header);
            }
        }

        public bool HasContent
        {
            get
            {
                return !string.IsNullOrEmpty(this._content);
            }
        }

        /// <summary>
        /// The callback is write-only. Leaving it null makes both sign-out commands just close the
        /// window.
        /// </summary>
        public Action<LogoutAppEvent> Callback
        {
            set
            {
                _callback = value;
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    this.CloseWindow();
                });
            }
        }

        public ICommand SignOutCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    this.SignOut();
                });
            }
        }

        public ICommand SignOutAllCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    this.SignOutAll();
                });
            }
        }

        private void CloseWindow()
        {
            WindowManager.Instance.CloseWindow(typeof(SignOutViewModel), false);
        }

        private void SignOut()
        {
            if(_callback != null)
            {
                // The callback runs before the window closes, and the close happens whether or not
                // a callback was set.
                _callback(new LogoutAppEvent() { IsLogoutAllDevices = false });
            }

            this.CloseWindow();
        }

        private void SignOutAll()
        {
            if(_callback != null)
            {
                 _callback(new LogoutAppEvent() { IsLogoutAllDevices = true });
            }

            this.CloseWindow();
        }
    }
}
