using System;
using System.ServiceModel;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.ViewModels;

namespace RenveDex.Controls
{
    
    /// <summary>
    /// View model for NotificationDialog. Title, Icon, Buttons and Topmost raise no change
    /// notification, so set them before the window binds.
    /// </summary>
    public class EvmevoCustomDialogContext : BaseViewModel
    {
        /// <summary>
        /// Set on the first close so CloseWindow runs at most once.
        /// </summary>
        private bool _isDisposed;
        private string _header;
        private string _content;
        private readonly System.Action CloseWindow;

        /// <summary>
        /// EvmevoCustomDialogContext
        /// </summary>
        /// <param name="closeWindow"></param>
        public EvmevoCustomDialogContext(System.Action closeWindow)
        {
            // Stays -1 unless a button click or a matched Escape closes the dialog.
            ClickedButtonIndex = -1;
            CloseWindow = closeWindow;
        }

        #region Public

        /// <summary>
        /// Title of the dialog
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Icon of the dialog
        /// </summary>
        public ImageSource Icon { get; set; }

        /// <summary>
        /// Header
        /// </summary>
        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                RaisePropertyChanged(() => Header);
                // HasHeader is derived from _header, so it must be raised here too or the header
                // row keeps its old visibility.
                RaisePropertyChanged(() => HasHeader);
            }
        }

        /// <summary>
        /// Content
        /// </summary>
        public string Content
        {
            get { return _content; }
            set
            {
                _content = value;
                RaisePropertyChanged(() => Content);
                RaisePropertyChanged(() => HasContent);
            }
        }

        /// <summary>
        /// Index of the button user clicked
        /// </summary>
        public int ClickedButtonIndex { get; set; }

        /// <summary>
        /// Buttons list
        /// </summary>
        public List<EvmevoButton> Buttons { get; set; }

        /// <summary>
        /// TopMost property
        /// </summary>
        public bool Topmost { get; set; }

        #endregion

        #region Private

        /// <summary>
        /// Close action to close the current dialog
        /// </summary>
        private void ExecuteCloseAction()
        {
            // A null callback is tolerated: nothing closes, and _isDisposed stays false.
            if (CloseWindow != null && !_isDisposed)
            {
                _isDisposed = true;
                CloseWindow();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Close Command
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                {
                    return new DelegateCommand(ExecuteCloseAction);
                }
            }
        }

        #endregion

        #region Visibility Properties

        /// <summary>
        /// Check for header
        /// </summary>
        public bool HasHeader
        {
            get { return !string.IsNullOrEmpty(_header); }
        }

        /// <summary>
        /// Check for content
        /// </summary>
        public bool HasContent
        {
            get { return !string.IsNullOrEmpty(_content); }
        }

        /// <summary>
        /// Button click command
        /// </summary>
        public ICommand ButtonClickedCommand
        {
            get
            {
                return new DelegateCommandWithParam<EvmevoButton>(
                    delegate(EvmevoButton selectedButton)
                    {
                        // Reports the button's own Index, not its position in Buttons.
                        ClickedButtonIndex = selectedButton.Index;
                        ExecuteCloseAction();
                    });
            }
        }

        /// <summary>
        /// Cancel Command
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new DelegateCommand(delegate
                {
                    // Escape picks the first button named like the localized Cancel or Close text,
                    // ignoring case. Buttons must be set before Escape is pressed.
                    var item = Buttons.Find(x =>RenveDex.Properties.Resources
                        .EvmevoCustomDialogContext_CancelCommand_Cancel.Equals(x.Name, StringComparison.OrdinalIgnoreCase) || Properties
                        .Resources.EvmevoCustomDialogContext_CancelCommand_Close.Equals(x.Name, StringComparison.OrdinalIgnoreCase));

                    // With no such button Escape leaves the dialog open and the index unchanged.
                    if (item != null)
                    {
                        ClickedButtonIndex = item.Index;
                        ExecuteCloseAction();
                    }
                });
            }
        }

        /// <summary>
        /// BaseViewModel type that should be displayed in the dialog
        /// </summary>
        public Type BaseViewModelType { get; set; }

        #endregion
    }
}
