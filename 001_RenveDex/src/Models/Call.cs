/*
 * Models a call from the CCP "/calls" resource; most properties are filled from server JSON under
 * the names given in DeserializeFrom. Computed properties split the "name:port" strings in Host
 * and MediaHost into parts, and the audio endpoint falls back to the main host when MediaHost is
 * empty. The action methods all go through EvmevoRepository. SendMuteAll posts a CallMuteAllAction
 * directly. SendRunningLate and SendDeclineToServer first reload the call by id and then build
 * their action from the fresh copy. Load only reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenveDex.ViewModels;
using Newtonsoft.Json;
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;
using RenveDex.Managers;
using System.Windows;
using RenveDex.Helpers;
using RenveDex.Models.Repositories;

namespace RenveDex.Models
{
    [ResourceInfo("/calls", ServiceEndpoint = Endpoint.CCP, RemoteType = "call")]
    public class Call : EvmevoModel
    {
        [DeserializeFrom("owner")]
        public Profile Owner {get;set;}

        [DeserializeFrom("alert_body")]
        public string AlertBody {get;set;}

        [DeserializeFrom("roster")]
        public Roster Roster {get;set;}

        [DeserializeFrom("roster_channel")]
        public string RosterChannel {get;set;}

        [DeserializeFrom("roster_notify")]
        public bool RosterNotify {get;set;}

        [DeserializeFrom("participations")]
        public List<CallParticipation> Participations {get;set;}

        [DeserializeFrom("host")]
        public string Host {get;set;}

        [DeserializeFrom("media_host")]
        public string MediaHost {get;set;}

        /// <summary>
        /// Returns the text before the first colon; for example "h:5000" gives "h". Host must not
        /// be null.
        /// </summary>
        public string HostName
        {
            get
            {
                return Host.Split(':')[0];
            }
        }

        /// <summary>
        /// Parses the text after the first colon; for example "h:5000" gives 5000. A Host with no
        /// colon throws IndexOutOfRangeException, and a part that is not a number throws
        /// FormatException.
        /// </summary>
        public int HostPort
        {
            get
            {
                return Int32.Parse(Host.Split(':')[1]);
            }
        }

        /// <summary>
        /// Falls back to HostName when MediaHost is null or empty; otherwise it returns the part of
        /// MediaHost before the first colon.
        /// </summary>
        public string AudioHost
        {
            get
            {
                if (string.IsNullOrEmpty(MediaHost))
                {
                    return HostName;
                }
                return MediaHost.Split(':')[0];
            }
        }

        /// <summary>
        /// Falls back to HostPort when MediaHost is null or empty. It returns 0 when MediaHost has
        /// no colon, and otherwise the parsed port minus 200; for example "m:5200" gives 5000.
        /// </summary>
        public int AudioPort
        {
            get
            {
                if (string.IsNullOrEmpty(MediaHost))
                {
                    return HostPort;
                }
                var mediaHost = MediaHost.Split(':');
                if (mediaHost.Length < 2)
                {
                    return 0;
                }
                return Int32.Parse(mediaHost[1]) - 200;
            }
        }

        /// <summary>
        /// The JSON key includes the trailing question mark literally.
        /// </summary>
        [DeserializeFrom("ongoing?")]
        public bool? Ongoing { get; set; }

        [DeserializeFrom("i_calendar_event")]
        public Object CalendarEvent { get; set; }

        [DeserializeFrom("ringback")]
        public long Ringback { get; set; }

        [DeserializeFrom("present_count")]
        public int PresentCount { get; set; }

        /// <summary>
        /// Unlike its neighbours, this property has no DeserializeFrom attribute.
        /// </summary>
        public bool AudioEnabled { get; set; }

        [DeserializeFrom("desktop_bithub_url")]
        public string BithubUrl { get; set; }

        [DeserializeFrom("control_url")]
        public string ControlUrl { get; set; }

        [DeserializeFrom("stun_server_url")]
        public string StunServerUrl { get; set; }

        [DeserializeFrom("mute_on_join_by")]
        public Profile MuteOnJoinBy { get; set; }

        [DeserializeFrom("max_video_cameras")]
        public int MaxVideoCameras { get; set; }

        [DeserializeFrom("is_recording")]
        public bool IsRecording { get; set; }

        [DeserializeFrom("audio_ws_url")]
        public string AudioWsUrl { get; set; }

        [DeserializeFrom("klass")]
        public string CallClass { get; set; }

        [DeserializeFrom("signaling_url")]
        public string SignalingUrl { get; set; }

        [DeserializeFrom("turn_control_url")]
        public string TurnControlUrl { get; set; }

        /// <summary>
        /// Returns the same list instance as Participations, not a copy, so changes to either are
        /// seen through both.
        /// </summary>
        public List<CallParticipation> CallParticipations
        {
            get
            {
                return this.Participations;
            }
        }

        /// <summary>
        /// Returns the first participation whose Profile.Equals(p) is true. It returns null when
        /// Participations is null or nothing matches. A participation whose Profile is null throws
        /// inside Find.
        /// </summary>
        public CallParticipation GetParticipationForProfile(Profile p)
        {
            if (this.Participations != null)
            {
                return this.Participations.Find(part => part.Profile.Equals(p));
            }
            return null;
        }

        /// <summary>
        /// Both callbacks are optional. On failure the general error dialog is shown first, and
        /// then the caller's error callback runs, if one was given.
        /// </summary>
        public virtual void SendMuteAll(Action<CallMuteAllAction> ok = null, Action<IEvmevoRepositoryError> error = null)
        {
            LogManager.Instance.LogInfo("Call ", this.Id, ": Sending mute all to server...");
            CallMuteAllAction cma = new CallMuteAllAction(this);
            EvmevoRepository<CallMuteAllAction>.Instance.Create(cma,

            // ok
            ma =>
            {
                LogManager.Instance.LogInfo("Successfully muted all.");
                if (ok != null)
                {
                    ok(ma);
                }
            },

            // error
            x =>
            {
                LogManager.Instance.LogError("Failed mute all call" + x.Message);
                x.ShowGeneralError();

                if (error != null)
                {
                    error(x);
                }
            }, true);
        }

        /// <summary>
        /// Reloads the call, then posts a RunningLateAction built from the reloaded copy and
        /// runningLateSeconds. If the post fails, the failure is only logged. If the reload fails,
        /// the error is logged and the general error dialog is shown.
        /// </summary>
        public virtual void SendRunningLate(Int32 runningLateSeconds, Action<Call> ok = null, Action<IEvmevoRepositoryError> error = null)
        {
            EvmevoRepository<Call>.Instance.LoadById(this,
                (call) =>
                {
                    RunningLateAction rlAction = new RunningLateAction(call, runningLateSeconds);
                    EvmevoRepository<RunningLateAction>.Instance.Create(rlAction, rlAction1 =>
                    {
                        LogManager.Instance.LogInfo("Successfully submitted 'running late' to call");
                    }, x =>
                    {
                        LogManager.Instance.LogInfo("Failed to submit 'running late'. " + x.Message);
                    }, true);
                },
                (ex) =>
                {
                    LogManager.Instance.LogError("EvmevoRepository error when fetching Call Participations. Error: " + ex.Message);
                    ex.ShowGeneralError();
                }, true
            );            
        }
        /// <summary>
        /// The current user's participation is looked up on the reloaded copy, but on success ok
        /// receives this original instance, not the reloaded call. If the reload fails, the general
        /// dialog is shown and neither callback is invoked.
        /// </summary>
        public virtual void SendDeclineToServer(Action<Call> ok = null, Action<IEvmevoRepositoryError> error = null)
        {
            // Reload the Call from Server and check participation again, because multi-device, the partiticipation might be userJoined and user cannot decline.
            EvmevoRepository<Call>.Instance.LoadById(this,
                (call) =>
                {
                    CallParticipationAction part = new CallParticipationAction(call.GetParticipationForProfile(UserManager.Instance.GetUser()), ParticipationAction.decline);
                    EvmevoRepository<CallParticipationAction>.Instance.Create(part, part1 =>
                        {
                            LogManager.Instance.LogInfo("Successfully declined call");
                                  
                            if (ok != null)
                            {
                                ok(this);
                            }
                        },
                        x =>
                        {
                            LogManager.Instance.LogError("Failed declined call" + x.Message);
                            // A 422 (Unprocessable Entity) response skips the general dialog but
                            // is still passed to the error callback.
                            if (x.Code != 422)                                
                            {
                                x.ShowGeneralError();
                            }

                            if (error != null)
                            {
                                error(x);
                            }
                        }, true);
                },
                (ex) =>
                {
                    LogManager.Instance.LogError("EvmevoRepository error when fetching Call Participations. Error: " + ex.Message);
                    ex.ShowGeneralError();
                }, true
            );

        }

        /// <summary>
        /// Reloads this call by its id; the repository passes the result to ok or the failure to
        /// error.
        /// </summary>
        public virtual void Load(Action<Call> ok, Action<IEvmevoRepositoryError> error)
        {
            EvmevoRepository<Call>.Instance.LoadById(this, ok, error, true);
        }
    }
}
