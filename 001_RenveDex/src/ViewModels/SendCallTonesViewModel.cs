/*
 * Lets the user type DTMF tones and send them to one call. Tone, IsSending and the call reference
 * together decide CanSend, and every change to Tone or IsSending raises CanSend again. OnSend
 * creates a DtmfSend through the repository and, from its callbacks, sets the success or failure
 * flag and ends the sending state.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;

namespace RenveDex.ViewModels
{
    public class SendCallTonesViewModel : BaseViewModel
    {
        private bool _isSending;
        private string _tone = string.Empty;
        private bool _showSuccessState;
        private bool _showFailedState;

        /// <summary>
        /// May be null; CanSend and OnSend both check it, so a null call only disables sending.
        /// </summary>
        private readonly Call _call;

        public SendCallTonesViewModel(Call call)
        {
            this._call = call;

            this.SendCommand = new DelegateCommand(this.OnSend);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.ComponentModel.PropertyChangedEventArgs.#ctor(System.String)"), Bindable(true)]
        public string Tone
        {
            get { return _tone; }
            set
            {
                // Any edit hides the previous success or failure message before the new tone is
                // stored.
                this.ShowSuccessState = ShowFailedState = false;
                SetValueAndRaiseEvent(ref _tone, value, () => Tone);
                this.RaisePropertyChanged(() => CanSend);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new DelegateCommand(this.CloseFeedbackWindow);
            }
        }

        private void CloseFeedbackWindow()
        {
            WindowManager.Instance.CloseWindow(this.GetType());
        }

        [SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers"), Bindable(true)]
        public bool CanSend
        {
            get
            {
                // Example: with a call, Tone "5" and no send running, the result is true; Tone "
                // " or a send in flight gives false.
                return _call != null && !string.IsNullOrWhiteSpace(Tone) && !IsSending;
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.ComponentModel.PropertyChangedEventArgs.#ctor(System.String)"), Bindable(true)]
        public bool IsSending
        {
            get { return _isSending; }
            set
            {
                SetValueAndRaiseEvent(ref _isSending, value, () => IsSending);
                this.RaisePropertyChanged(() => CanSend);
            }
        }

        public bool ShowSuccessState
        {
            get { return _showSuccessState; }
            set
            {
                // Skips the change notification when the value is unchanged, for instance when the
                // Tone setter clears flags that are already false.
                if (_showSuccessState != value)
                {
                    SetValueAndRaiseEvent(ref _showSuccessState, value, () => ShowSuccessState);
                }
            }
        }

        public bool ShowFailedState
        {
            get { return _showFailedState; }
            set
            {
                if (_showFailedState != value)
                {
                    SetValueAndRaiseEvent(ref _showFailedState, value, () => ShowFailedState);
                }
            }
        }

        /// <summary>
        /// Built without a can-execute predicate; OnSend itself checks only _call.
        /// </summary>
        public DelegateCommand SendCommand { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void OnSend()
        {
            if (_call != null)
            {
                // IsSending is raised before the request so CanSend turns false while the send is
                // pending.
                IsSending = true;
                ShowFailedState = false;
                ShowSuccessState = false;

                EvmevoRepository<DtmfSend>.Instance.Create(new DtmfSend { Call = _call, Dtmf = Tone },
                                                        ok =>
                                                        {
                                                            LogManager.Instance.LogInfo(string.Format("Successfully sent tone {0} to call {1}", Tone, _call.Id));

                                                            // Order matters: clearing Tone runs the Tone setter,
                                                            // which resets both flags, so ShowSuccessState must
                                                            // be set after it.
                                                            Tone = string.Empty;
                                                            ShowSuccessState = true;
                                                            IsSending = false;
                                                        },
                                                        err =>
                                                        {
                                                            LogManager.Instance.LogError(string.Format("Error sending tone {0} to call {1}: {2}", Tone, _call.Id, err.Message));

                                                            // Tone is kept on failure and IsSending is reset, so
                                                            // the same tone can be sent again.
                                                            ShowFailedState = true;
                                                            IsSending = false;
                                                        });
            }
        }
    }
}
