/*
 * A dialog view model that either creates a new webhook for a room or renames an existing one. The
 * constructor picks the mode from whether an existing WebhookViewModel is passed. Without one, it
 * sets the create title and description. With one, it keeps that webhook's bot id and prefills the
 * name, showing a rename warning. Both commands do nothing for a blank name. Otherwise they send a
 * request event through EventManager and close the window registered for this view model type. The
 * create request carries only the name, while the edit request also carries the stored bot id.
 */
namespace RenveDex.ViewModels
{
    using System.Windows.Input;

    using RenveDex.Events;
    using RenveDex.Helpers;
    using RenveDex.Managers;
    using RenveDex.Properties;

    public class EditWebhookViewModel : BaseViewModel
    {
        /// <summary>
        /// Both commands are built on first read and cached, so every later read returns the same
        /// instance.
        /// </summary>
        private ICommand _createWebhookCommand;
        private ICommand _editWebhookCommand;
        private string _webhookName;
        /// <summary>
        /// Used only to format the dialog title.
        /// </summary>
        private readonly string _roomName;
        /// <summary>
        /// Set only on the existing-webhook path, so it stays null when the dialog creates a new
        /// webhook.
        /// </summary>
        private string _botID;

        public EditWebhookViewModel(string roomName, WebhookViewModel webhook = null)
        {
            this._roomName = roomName;
            // The setter is private and this is its only assignment, so the mode is fixed for the
            // life of the object.
            this.IsNewWebhook = (webhook == null);

            if (this.IsNewWebhook)
            {
                this.InitializeNewWebhookVM();
            }
            else
            {
                this.InitializeExistingWebhook(webhook);
            }
        }

        public string NewWebhookTitle { get; private set; }

        public string WebhookText { get; private set; }

        public bool IsNewWebhook { get; private set; }

        public string WebhookName
        {
            get { return this._webhookName; }
            set
            {
                this._webhookName = value;
                // The change is raised on every assignment, even for an equal value, so the name
                // prefilled during initialisation is announced to bindings.
                this.RaisePropertyChanged(() => this.WebhookName);
            }
        }

        public ICommand CreateWebhookCommand
        {
            get
            {
                if (this._createWebhookCommand == null)
                {
                    this._createWebhookCommand = new DelegateCommand(() =>
                                                                {
                                                                    // IsNullOrWhiteSpace rejects names such as "   ";
                                                                    // the command then returns early and the window
                                                                    // stays open.
                                                                    if (string.IsNullOrWhiteSpace(this._webhookName))
                                                                    {
                                                                        return;
                                                                    }

                                                                    EventManager.Instance.Send(new NewBotRequestedEvent(this._webhookName));
                                                                    WindowManager.Instance.CloseWindow(typeof(EditWebhookViewModel), false);
                                                                });
                }

                return this._createWebhookCommand;
            }
        }

        public ICommand EditWebhookCommand
        {
            get
            {
                if (this._editWebhookCommand == null)
                {
                    this._editWebhookCommand = new DelegateCommand(() =>
                                                                {
                                                                    if (string.IsNullOrWhiteSpace(this._webhookName))
                                                                    {
                                                                        return;
                                                                    }

                                                                    // Relies on _botID having been set from the existing
                                                                    // webhook; for a view model built without one it is
                                                                    // null here.
                                                                    EventManager.Instance.Send(new EditBotRequestedEvent(this._botID, this._webhookName));
                                                                    WindowManager.Instance.CloseWindow(typeof(EditWebhookViewModel), false);
                                                                });
                }

                return this._editWebhookCommand;
            }
        }

        private void InitializeNewWebhookVM()
        {
            // The room name fills the first placeholder of the create-title resource format.
            this.NewWebhookTitle = string.Format(Resources.WebhookCreateTitleFormat, this._roomName);
            this.WebhookText = Resources.WebhooksDescriptionText;
        }

        private void InitializeExistingWebhook(WebhookViewModel webhook)
        {
            // On null it returns with the title, text and name all left unset.
            if (webhook == null)
            {
                return;
            }

            this._botID = webhook.BotID;
            this.NewWebhookTitle = string.Format(Resources.WebhookRenameTitleFormat, this._roomName);
            this.WebhookText = Resources.WebhookRenameWarningText;
            // Assigned through the property rather than the field so that the change notification
            // fires.
            this.WebhookName = webhook.DisplayName;
        }
    }
}
