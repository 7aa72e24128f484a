/*
 * Registers this Windows machine under a profile at CCP and reports its status to the presence
 * service. The constructor fills the token and platform, Profile supplies the path Id but stays
 * out of the JSON, and capabilities are read live. SetAvailable, SetIdle and SetLocked each put a
 * nested action model at /devicestatus; the models differ only in their Status value, and each
 * method retries its own failed puts.
 */
using System;
using Newtonsoft.Json;
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Helpers;
using RenveDex.Models.Serialization;
using RenveDex.Models.Repositories;

namespace RenveDex.Models
{
    [ResourceInfo("/profiles/{profile_id}/windows_devices", 
        ServiceEndpoint = Managers.Endpoint.CCP, 
        RemoteType="windows_device",
        URLParameterBindings=new string[] { "profile_id", "Profile.Id" })]
    public class WindowsDevice : EvmevoModel
    {
        // Runs after the field initializer, so the helper's token replaces the empty default.
        // Platform is windows unless deserialization overwrites it.
        public WindowsDevice()
        {
            ISystemHelper helper = SystemHelper.Instance;
            this.deviceToken = helper.GetDeviceToken();
            this.Platform = "windows";
        }

        [SerializeTo("Platform"), DeserializeFrom("Platform")]
        public string Platform { get; set; }

        [SerializeTo("DeviceToken"), DeserializeFrom("DeviceToken")]
        public string DeviceToken
        {
            get
            {
                return this.deviceToken;
            }

            set
            {
                this.deviceToken = value;
            }
        }

        // Has no setter: SystemHelper is asked on each read, so serialization sends the
        // capabilities current at send time.
        [SerializeTo("Capabilities")]
        public int Capabilities
        {
            get
            {
                return SystemHelper.Instance.GetClientCapabilities();
            }
        }

        // Alias for the inherited Id, so a DeviceId in a reply becomes the model's Id.
        [DeserializeFrom("DeviceId")]
        public string DeviceId
        {
            get { return this.Id; }
            set { this.Id = value; }
        }

        private bool _enabled;
        [DeserializeFrom("IsEnabled")]
        public bool IsEnabled
        {
            get { return this._enabled; }
            set { this._enabled = value; }
        }

        [DeserializeFrom("Channel")]
        public string Channel
        {
            get
            {
                return this.channel;
            }
            set
            {
                this.channel = value;
            }
        }

        // Used to bind profile_id in the path; JsonIgnore keeps it out of the body.
        [JsonIgnore]
        public Profile Profile { get; set; }

        private string deviceToken = string.Empty;

        // retryCount counts attempts, not retries. With the default 3, failures drop it to 2 and
        // then 1 and retry at once with no delay; the third failure calls error and then shows the
        // general error. Success also marks the current user Available in local presence.
        public virtual void SetAvailable(Action success = null, Action error = null, int retryCount = 3)
        {
            EvmevoRepository<WindowsDeviceActionAvailable>.Instance.Put(new WindowsDeviceActionAvailable(),
                (ok) =>
                {
                    LogManager.Instance.LogInfo("Set device available: ", ok);
                    UpdatePresence(Profile.AvailabilityEnum.Available);
                    if (success != null)
                        success();
                },
                (err) =>
                {
                    // Pre-decrement, so a caller passing 1 or less gets a single attempt and no
                    // retry.
                    if (--retryCount <= 0)
                    {
                        LogManager.Instance.LogError("Error setting device available: " + err);
                        if (error != null)
                            error();
                        err.ShowGeneralError(false);
                    }
                    else
                    {
                        SetAvailable(success, error, retryCount);
                    }
                },
                true);
        }

        // Does nothing when UserManager has no user; otherwise pushes the new status for the
        // user's profile Id to PresenceManager.
        private void UpdatePresence(Profile.AvailabilityEnum presenceStatus)
        {
            Profile user = UserManager.Instance.GetUser();

            if (user != null)
            {
                var presence = new Presence
                {                
                    ProfileId = user.Id,
                    PresenceStatus = presenceStatus
                };

                PresenceManager.Instance.UpdateProfilePresence(presence, false);
                LogManager.Instance.LogInfo("Update profile presence = ", presenceStatus);
            }
        }

        // Same retry scheme as SetAvailable. Seconds goes into the body and the log lines, and
        // local presence is left untouched.
        public virtual void SetIdle(int seconds, Action success = null, Action error = null, int retryCount = 3)
        {
            EvmevoRepository<WindowsDeviceActionIdle>.Instance.Put(new WindowsDeviceActionIdle() { Seconds = seconds },
                (ok) =>
                {
                    LogManager.Instance.LogInfo("Set device idle (" + seconds + "s): " + ok);
                    if (success != null)
                        success();
                },
                (err) =>
                {
                    if (--retryCount <= 0)
                    {
                        LogManager.Instance.LogError("Error setting device idle (" + seconds + "s): code=" + err.Code + ", msg=" + err.Message);
                        if (error != null)
                            error();
                        err.ShowGeneralError(false);
                    }
                    else
                    {
                        SetIdle(seconds, success, error, retryCount);
                    }
                },
                true);
        }

        // Same retry scheme, sending Locked status; like SetIdle, it leaves local presence
        // untouched.
        public virtual void SetLocked(Action success = null, Action error = null, int retryCount = 3)
        {
            EvmevoRepository<WindowsDeviceActionLocked>.Instance.Put(new WindowsDeviceActionLocked(),
                (ok) =>
                {
                    LogManager.Instance.LogInfo("Set device locked: ", ok);
                    if (success != null)
                        success();
                },
                (err) =>
                {
                    if (--retryCount <= 0)
                    {
                        LogManager.Instance.LogError("Error setting device locked: " + err);
                        if (error != null)
                            error();
                        err.ShowGeneralError(false);
                    }
                    else
                    {
                        SetLocked(success, error, retryCount);
                    }
                },
                true);
        }

        // Base body for the device status puts, sending only Status; subclasses set the value or
        // add fields.
        internal class WindowsDeviceAction : EvmevoModel
        {
            [SerializeTo("Status")]
            public string Status { get; set; }
        }

        // Available, Idle and Locked share this path and endpoint; the Status set in each
        // constructor tells them apart.
        [ResourceInfo("/devicestatus", ServiceEndpoint = Managers.Endpoint.PRESENCE)] 
        internal class WindowsDeviceActionAvailable : WindowsDeviceAction
        {
            public WindowsDeviceActionAvailable()
            {
                Status = "Active";
            }
        }

        [ResourceInfo("/devicestatus", ServiceEndpoint = Managers.Endpoint.PRESENCE)] 
        internal class WindowsDeviceActionIdle : WindowsDeviceAction
        {
            public WindowsDeviceActionIdle()
            {
                Status = "Idle";
            }

            /// <summary>
            /// Idle alone also sends seconds, the value given to SetIdle.
            /// </summary>
            [SerializeTo("seconds")]
            public int Seconds { get; set; }
        }

        [ResourceInfo("/devicestatus", ServiceEndpoint = Managers.Endpoint.PRESENCE)] 
        internal class WindowsDeviceActionLocked : WindowsDeviceAction
        {
            public WindowsDeviceActionLocked()
            {
                Status = "Locked";
            }
        }
    }
}
