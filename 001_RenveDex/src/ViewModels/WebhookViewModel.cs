/*
 * A list item that wraps a Bot and the webhook attached to it. The bot id is fixed at
 * construction, while the display name and webhook details change later. UpdateBot and
 * UpdateWebhook apply an incoming object only when its bot id matches this item's id, so a caller
 * can pass one update to every item. After a webhook update, the URL and CanCopyURL are announced.
 * The copy command puts the URL on the clipboard when one is known.
 */
namespace RenveDex.ViewModels
{
    using System.Windows.Input;

    using RenveDex.Events;
    using RenveDex.Helpers;
    using RenveDex.Managers;
    using RenveDex.Models;
    using RenveDex.Properties;

    public class WebhookViewModel : BaseViewModel
    {
        private readonly string _botID;
        private string _displayName;
        private string _webhookURL;
        private string _webhookID;

        private ICommand _copyURLCommand;

        public WebhookViewModel(Bot bot)
        {
            // bot is dereferenced, so it must not be null. The webhook id and URL stay null until
            // UpdateWebhook supplies them.
            this._botID = bot.Id;
            this._displayName = bot.DisplayName;
        }

        public string BotID { get { return this._botID; } }

        public string WebhookID { get { return this._webhookID; } }

        public string DisplayName
        {
            get
            {
                return this._displayName;
            }
            set
            {
                this._displayName = value;
                this.RaisePropertyChanged(() => this.DisplayName);
            }
        }

        public string WebhookURL { get { return this._webhookURL; } }

        /// <summary>
        /// Derived from _webhookURL and has no field of its own, so UpdateWebhook raises its change
        /// explicitly next to WebhookURL.
        /// </summary>
        public bool CanCopyURL { get { return !string.IsNullOrEmpty(this._webhookURL); } }

        public ICommand CopyURLCommand
        {
            get
            {
                if (this._copyURLCommand == null)
                {
                    this._copyURLCommand = new DelegateCommand(() =>
                                                      {
                                                          // The command checks the URL itself rather than
                                                          // relying on CanCopyURL, so running it with no URL
                                                          // does nothing.
                                                          if (string.IsNullOrEmpty(this._webhookURL))
                                                          {
                                                              return;
                                                          }

                                                          ClipboardHelper.CopyText(this._webhookURL);
                                                      });
                }

                return this._copyURLCommand;
            }
        }

        internal void UpdateWebhook(WebHook updatedWebhook)
        {
            // For example, a webhook whose BotId is "b2" passed to the item for bot "b1" is
            // ignored.
            if (updatedWebhook == null || updatedWebhook.BotId != this._botID)
            {
                return;
            }

            this._webhookID = updatedWebhook.Id;
            this._webhookURL = updatedWebhook.Url;

            this.RaisePropertyChanged(() => this.WebhookURL);
            this.RaisePropertyChanged(() => this.CanCopyURL);
        }

        internal void UpdateBot(Bot bot)
        {
            if (bot == null || bot.Id != this._botID)
            {
                return;
            }

            // Set through the property so bindings see the new name.
            this.DisplayName = bot.DisplayName;
        }
    }
}
