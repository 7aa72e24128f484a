/*
 * Wraps a CallParticipation model and exposes its permission flags as read-only properties for
 * binding. The only derived value is whether the participant's menu is disabled.
 */
using static RenveDex.Helpers.Constants;

using RenveDex.Models;
using RenveDex.Managers;
using RenveDex.Helpers;
using RenveDex.Properties;
using Newtonsoft.Json.Linq;

namespace RenveDex.ViewModels
{
    public class CallParticipationViewModel : BaseViewModel
    {
        private readonly CallParticipation _model;

        public CallParticipationViewModel(CallParticipation model)
        {
          _model = model;
        }
  
        public CallParticipation Model { get { return _model; } }

        #region Properties
        public bool CanMute { get { return Model.CanMute; } }
        public bool CanUnmute { get { return Model.CanUnmute; } }
        public bool CanMessage { get { return Model.CanMessage; } }
        public bool CanRemoveParticipant { get { return Model.CanRemoveParticipant; } }
        public bool CanEmail { get { return Model.CanEmail; } }
        public bool CanRemovePresenterMenu { get { return Model.CanRemovePresenterMenu; } }
	/// <summary>
	/// The menu is disabled for other attendees, or when none of mute, message, email or
	/// remove-presenter is allowed. CanUnmute and CanRemoveParticipant are not considered.
	/// </summary>
	public bool IsMenuDisabled { get { return _model.IsOtherAttendees || (!CanMute && !CanMessage && !CanEmail && !CanRemovePresenterMenu); } }
        #endregion
    }
}
