/*
 * Backs the window that lists and manages the webhooks of one chat room. The constructor obtains a
 * bot client, loads the room's bots into a collection keyed by bot ID, and registers for the
 * new-bot and edit-bot request events. Commands that act on the selected webhook ask for
 * confirmation where needed and then call the bot client. Its results come back in callbacks and
 * are handed to UIRunner.BeginInvoke before they touch the collection the view reads. The view's
 * closing command unregisters the event handlers.
 */
using RenveDex.Bot;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Properties;
using RenveDex.Views;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Media;
using System.Windows.Input;



namespace RenveDex.ViewModels
{
    public class ManageWebhooksViewModel : BaseViewModel
    {
        private readonly ChatRoom _room;
        /// <summary>
        /// Stays null when no bot client is available, in which case the constructor loads nothing
        /// and registers no events.
        /// </summary>
        private readonly BotClient _botClient;
        /// <summary>
        /// Keyed by BotID so callbacks that carry only a bot ID can find the matching item; the key
        /// selector is set in the constructor.
        /// </summary>
        private readonly KeyedObservableCollection<string, WebhookViewModel> _webhooks;
        private ICommand _createWebhookCommand;
        private ICommand _regenerateURLCommand;
        private ICommand _deleteWebhookCommand;
        private ICommand _renameWebhookCommand;
        private ICommand _viewClosingCommand;
        private WebhookViewModel _selectedWebhook;

        public string WebhooksTitle { get; private set; }
        public ObservableCollection<WebhookViewModel> Webhooks { get { return _webhooks; } }
        public WebhookViewModel SelectedWebhook
        {
            get
            {
                return _selectedWebhook;
            }

            set
            {
                // Both SelectedWebhook and CanActionOnWebhook are raised, because
                // CanActionOnWebhook is derived from the selection.
                _selectedWebhook = value;
                this.RaisePropertyChanged(() => SelectedWebhook);
                this.RaisePropertyChanged(() => CanActionOnWebhook);
            }
        }

        public bool CanActionOnWebhook
        {
            get
            {
                // Enables the rename, regenerate and delete actions only while a webhook is
                // selected.
                return _selectedWebhook != null;
            }
        }
        public ICommand CreateWebhookCommand
        {
            get
            {
                // Each command is created on first read and cached, so bindings get the same
                // instance every time.
                if (_createWebhookCommand == null)
                    _createWebhookCommand = new DelegateCommand(() =>
                    {
                        // The edit window is opened with only the room name, for a new webhook; no
                        // bot is created here.
                        EditWebhookViewModel vm = new EditWebhookViewModel(_room.Name);
                        WindowManager.Instance.ShowModalWindow(
                            typeof(EditWebhookViewModel), true, vm, typeof(ManageWebhooksViewModel),
                            0,
                            HorizontalPosition.Default,
                            0,
                            true);
                    });

                return _createWebhookCommand;
            }
        }

        public ICommand RenameWebhookCommand
        {
            get
            {
                if (_renameWebhookCommand == null)
                {
                    _renameWebhookCommand = new DelegateCommand(() =>
                    {
                        if (_selectedWebhook == null)
                            return;

                        // Passing the selected webhook opens the edit window for that existing
                        // webhook instead of a new one.
                        EditWebhookViewModel vm = new EditWebhookViewModel(_room.Name, _selectedWebhook);
                        WindowManager.Instance.ShowModalWindow(
                            typeof(EditWebhookViewModel), true, vm, typeof(ManageWebhooksViewModel),
                            0,
                            HorizontalPosition.Default,
                            0,
                            true);
                    });
                }

                return _renameWebhookCommand;
            }
        }

        public ICommand RegenerateURLCommand
        {
            get
            {
                if (_regenerateURLCommand == null)
                {
                    _regenerateURLCommand = new DelegateCommand(() =>
                    {
                        if (_selectedWebhook == null)
                            return;

                        string[] buttons = new string[]
                        {
                            Resources.WebhookButtonRegenerate,
                            Resources.ButtonCancel,
                        };

                        // Both strings name the selected webhook; the confirmation text also names
                        // the room.
                        string title = string.Format(Resources.WebhookRegenerateTitleFormat, _selectedWebhook.DisplayName);
                        string text = string.Format(Resources.WebhookRegenerateConfirmFormat, _selectedWebhook.DisplayName, _room.Name);

                        DialogHelper.Instance.ShowDialogEx(this, title, null, text, buttons, DialogHelper.WarningIcon, res =>
                        {
                            // Only result 0, the Regenerate button, proceeds; Cancel or any other
                            // result does nothing.
                            if(res != 0)
                                return;

                            // _selectedWebhook is read when the dialog returns, not when the
                            // command was invoked.
                            RegenerateWebhook(_selectedWebhook);
                        });
                    });
                }

                return _regenerateURLCommand;
            }
        }

        public ICommand DeleteWebhookCommand
        {
            get
            {
                if (_deleteWebhookCommand == null)
                {
                    _deleteWebhookCommand = new DelegateCommand(() =>
                    {
                        if (_selectedWebhook == null)
                            return;

                        // The name is captured once and used for both the title and the
                        // confirmation text.
                        string webhookName = _selectedWebhook.DisplayName;

                        string[] buttons = new string[]
                        {
                            Resources.ButtonDelete,
                            Resources.ButtonCancel,
                        };

                        string title = string.Format(Resources.WebhookDeleteTitleFormat, webhookName);
                        string text = string.Format(Resources.WebhookDeleteConfirmTextFormat, webhookName, _room.Name);

                        DialogHelper.Instance.ShowDialogEx(this, title, null, text, buttons, DialogHelper.WarningIcon, res =>
                        {
                            // Only result 0, the Delete button, proceeds to the request.
                            if(res != 0)
                                return;

                            DeleteWebHook(_selectedWebhook);
                        });
                    });
                }

                return _deleteWebhookCommand;
            }
        }

        public ICommand ViewClosingCommand
        {
            get
            {
                if (_viewClosingCommand == null)
                {
                    _viewClosingCommand = new DelegateCommand(() =>
                    {
                        // Closing the view only drops the event registrations; the collection and
                        // the cached commands are left as they are.
                        ResetViewModel();
                    });
                }

                return _viewClosingCommand;
            }
        }

        public ManageWebhooksViewModel(ChatRoom chatRoom)
        {
            _room = chatRoom;
            // Example: a bot whose BotID is "b1" is stored under the key "b1", so
            // ContainsKey("b1") and TryGetItem("b1", ...) both find it.
            _webhooks = new KeyedObservableCollection<string, WebhookViewModel>(vm => vm.BotID);
            // Example: with the manage title "Webhooks" and the room "Team", the title reads
            // "Webhooks - Team".
            WebhooksTitle = string.Format("{0} - {1}", Resources.WebhookManageTitle, _room.Name);

            // Without a bot client nothing is loaded and no bot requests are handled.
            if (!ChimeClientManager.Instance.TryGetBotClient(out _botClient))
            {
                LogManager.Instance.LogError("No bot client is available for room ", _room.Id);
                return;
            }

            // Loading starts before the handlers are registered; both happen only when a bot
            // client exists.
            LoadRoomBots();

            EventManager.Instance.Register<NewBotRequestedEvent>(this, (arg) =>
            {
                OnNewBotRequested(arg.BotName);
            });

            EventManager.Instance.Register<EditBotRequestedEvent>(this, (arg) =>
            {
                OnEditBotRequested(arg.BotID, arg.BotName);
            });

        }

        private void ResetViewModel()
        {
            // Removes both request handlers registered in the constructor.
            EventManager.Instance.UnregisterAll(this);
        }

        private void DeleteWebHook(WebhookViewModel webhookVM)
        {
            if (webhookVM == null) return;

            string botID = webhookVM.BotID;
            LogManager.Instance.LogInfo("Deleting bot ", botID, "...");

            _botClient.DeleteBot(botID,
                () =>
                {
                    LogManager.Instance.LogInfo("Successfully deleted the bot associated with ID ", botID);
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        // The key check skips the removal when the item is already gone, for
                        // example after a reload cleared the list.
                        if (_webhooks.ContainsKey(botID))
                            _webhooks.Remove(webhookVM);
                    });
                },
                (error, code) =>
                {
                    LogManager.Instance.LogError("Failed to delete the bot associated with ", botID, " error: ", error);
                });
        }

        private void RegenerateWebhook(WebhookViewModel webhookVM)
        {
            if (webhookVM == null) return;

            string botID = webhookVM.BotID;
            LogManager.Instance.LogInfo("Regenerating the webhook URL for bot ", botID, "...");

            // On success the existing view model for the bot is updated in place with the new
            // webhook rather than being replaced.
            _botClient.RegenerateWebhook(botID,
                (updatedWebhook) =>
                {
                    LogManager.Instance.LogInfo("Successfully updated the URL associated with ID ", botID);
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        WebhookViewModel vm = null;
                        if (_webhooks.TryGetItem(botID, out vm))
                        {
                            vm.UpdateWebhook(updatedWebhook);
                        }
                    });
                },
                (error, code) =>
                {
                    LogManager.Instance.LogError("Failed to update the URD associated with  bot", botID, " error: ", error);
                });
        }

        private void LoadRoomBots()
        {
            LogManager.Instance.LogInfo("Loading room bots associated with room ", _room.Id, "...");

            _botClient.ListBots(_room.Id, 
                (bots) =>
                {
                    LogManager.Instance.LogInfo("Successfully loaded the bots associated with room ", _room.Id);
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        // Clearing first makes a reload replace the list instead of appending
                        // duplicates.
                        _webhooks.Clear();
                        foreach (Models.Bot bot in bots)
                        {
                            // The item is visible before its webhook arrives; the later callback
                            // finds it again by bot ID.
                            _webhooks.Add(new WebhookViewModel(bot));
                            //retrieve the webhook URLs for bots individually
                            LoadBotWebhookAsync(bot);
                        }
                    });
                },
                (error, code) =>
                {
                    LogManager.Instance.LogError("Failed to load bots associated with  room", _room.Id, " error: ", error);
                });
        }

        private void LoadBotWebhookAsync(Models.Bot botModel)
        {
            if (botModel == null) return;

            // The result is matched back through webhook.BotId and dropped if that bot is no
            // longer listed; errors are ignored, leaving the item without webhook data.
            _botClient.GetOrCreateWebhook(botModel.Id,
                (webhook) =>
                {
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        WebhookViewModel vm = null;
                        if (_webhooks.TryGetItem(webhook.BotId, out vm))
                        {
                            vm.UpdateWebhook(webhook);
                        }
                    });
                },
                (error, code) =>
                {

                });
        }

        private void OnNewBotRequested(string botName)
        {
            // Blank or whitespace names are ignored and no request is sent.
            if (string.IsNullOrWhiteSpace(botName)) return;

            LogManager.Instance.LogInfo("Creating a new bot for room ", _room.Id, "...");

            _botClient.CreateBot(botName, _room.Id,
                (bot) =>
                {
                    LogManager.Instance.LogInfo("Successfully created the bot associated with room ", _room.Id);
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        // Prevents a second entry for a bot that is already listed under the same
                        // ID, for example after a reload has picked it up.
                        if (!_webhooks.ContainsKey(bot.Id))
                        {
                            _webhooks.Add(new WebhookViewModel(bot));
                            // Like a loaded bot, a newly created one gets its webhook fetched
                            // separately after it is added.
                            LoadBotWebhookAsync(bot);
                        }
                    });
                },
                (error, code) =>
                {
                    LogManager.Instance.LogError("Failed to create a bot for room", _room.Id, " error: ", error);

                    // Code 4001 is treated as the room's bot limit: a warning with the limit from
                    // GetRoomBotsLimit is logged and an information dialog is shown. Other codes
                    // are only logged.
                    if (code == 4001)
                    {
                        int max = _botClient.GetRoomBotsLimit();
                        LogManager.Instance.LogWarning("Maximum number of {0} bots reached for room {1}", max, _room.Id);
                        string[] buttons = new string[] { Resources.ButtonOk };
                        string title = Resources.WebhookLimitReachedTitle;
                        string text = Resources.WebhookLimitReachedTextFormat;

                        DialogHelper.Instance.ShowDialogEx(this, title, null, text, buttons, DialogHelper.InfoIcon, null);
                    }
                });
        }

        private void OnEditBotRequested(string botID, string botName)
        {
            // Requires a non-empty ID and a non-blank name; otherwise nothing is sent.
            if (string.IsNullOrEmpty(botID) || string.IsNullOrWhiteSpace(botName)) return;

            LogManager.Instance.LogInfo("Updating the bot ", botID, "...");

            _botClient.UpdateBot(botID, botName,
                (updatedBot) =>
                {
                    LogManager.Instance.LogInfo("Successfully updated the bot associated with ID ", botID);
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        WebhookViewModel vm = null;
                        // The item is found by the ID of the returned bot and updated in place, so
                        // the list keeps its order and selection.
                        if (_webhooks.TryGetItem(updatedBot.Id, out vm))
                        {
                            vm.UpdateBot(updatedBot);
                        }
                    });
                },
                (error, code) =>
                {
                    LogManager.Instance.LogError("Failed to update the bot ", botID, " error: ", error);
                });
        }
    }
}
