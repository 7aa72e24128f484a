namespace RenveDex.Models
{
    using System;
    using Helpers;
    using Managers;
    using Managers.Juggernaut;
    using Newtonsoft.Json;
    using Serialization;
    using Attributes;

    /// <summary>
    /// Base class for all domain entities
    /// This provided basic implementation of the notification object marshalling to/from JSON
    /// </summary>
    public class EvmevoModel : NotificationObject, IEquatable<EvmevoModel>
    {
        /// <summary>
        /// String Format Deserializer example
        /// [DeserializeFrom("id", ModelFieldsType.StringType)]
        /// [SerializeTo("id", ModelFieldsType.StringType)]
        /// </summary>
        [StringDeserializeFrom("id")]
        public string Id { get; set; }

        /// <summary>
        /// JsonIgnore keeps these fields out of Newtonsoft output; the service mapping uses the
        /// Serialize and Deserialize attributes.
        /// </summary>
        [JsonIgnore]
        [DeserializeFrom("uuid")]
        public string UUID { get; set; }

        /// <summary>
        /// Null means no version is known; IsNewerThan treats any null as newer.
        /// </summary>
        [JsonIgnore]
        [DeserializeFrom("lock_version")]
        [SerializeTo("lock_version")]
        public int? LockVersion { get; set; }

        [JsonIgnore]
        [DeserializeFrom("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonIgnore]
        [DeserializeFrom("updated_at")]
        public DateTime UpdatedAt { get; set; }

        protected string channel;
        [JsonIgnore]
        [DeserializeFrom("channel")]
        public virtual string Channel { get { return channel ?? UUID; } set { channel = value; } }

        [JsonIgnore]
        public bool IsNew { get { return String.IsNullOrEmpty(Id); } }

        public override bool Equals(Object obj)
        {
            EvmevoModel other = obj as EvmevoModel;
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Ids count only when both are set: equal ids of the same runtime type are equal;
            // otherwise it falls back to reference equality.
            if (Id != null && other.Id != null)
            {
                return this.Id == other.Id && GetType() == other.GetType();
            }
            else
            {
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// True when this copy should replace other: a lower lock version loses, and a missing
        /// version on either side always wins.
        /// </summary>
        public bool IsNewerThan(EvmevoModel other)
        {
            if (other == null)
                return false;

            // A type or id mismatch is only logged; the version comparison still runs.
            if (this.GetType() != other.GetType() || (this.Id != null && other.Id != null && !Equals(other)))
            {
                LogManager.Instance.LogError(String.Format("This object is not equal to compared object ({0}, {1}).", this.Id, other.Id));
            }

            if (LockVersion == null || other.LockVersion == null)
                return true;

            return LockVersion > other.LockVersion;
        }

        public override int GetHashCode()
        {
            // Matches Equals when an Id is set, but the hash changes once a new record gets its
            // Id, so do not keep new records in hashed sets across a save.
            return this.Id == null ? base.GetHashCode() : this.Id.GetHashCode();
        }

        /// <summary>
        /// Assing an event handler to be notified about changes in this instance
        /// the change event also includes changes in associated collection (like chat_room.members or bibans)
        /// NOTE: CALLBACKS WILL BE CALLED ON A BACKGROUND THREAD -- USE DISPATCHER IF NOT TO BREAK THINGS
        /// </summary>
        /// <param name="channel">name of the channel, e.g. "calls/{uuid}"</param>
        /// <param name="action">callback to be invoked as a result of the change event</param>
        /// <returns>the registration handle to be used later when unregistering the event handler</returns>
        public virtual object AddUpdateAction<T>(Action<T> action, string channel = null) where T : new()
        {
            // An explicit channel overrides this record's channel, e.g. "calls/{uuid}", and only
            // "update" events reach action.
            return JuggernautManager.Instance.AddChannelAction<T>(channel ?? Channel,
                (type, model) =>
                {
                    if (type.Equals("update"))
                    {
                        action.Invoke(model);
                    }
                });
        }

        /// <summary>
        /// Same as AddChangeAction<T>: assing an event handler to be notified about changes in this instance
        /// the change event also includes changes in associated collection (like chat_room.members or bibans)
        /// NOTE: CALLBACKS WILL BE CALLED ON A BACKGROUND THREAD -- USE DISPATCHER IF NOT TO BREAK THINGS
        /// </summary>
        /// <param name="channel">name of the channel, e.g. "calls/{uuid}"</param>
        /// <param name="action">callback to be invoked as a result of the change event</param>
        /// <returns>the registration handle to be used later when unregistering the event handler</returns>
        public virtual object AddCreateUpdateAction<T>(Action<T> action, string channel = null) where T : new()
        {
            return JuggernautManager.Instance.AddChannelAction<T>(channel ?? Channel,
                (type, model) =>
                {
                    // Both creation and change events reach the same callback.
                    if (type.Equals("create") || type.Equals("update"))
                    {
                        action.Invoke(model);
                    }
                });
        }

        /// <summary>
        /// Remove a previously registered event handler
        /// </summary>
        /// <param name="handle">the registration handle to be removed</param>
        public void RemoveCreateUpdateAction(object handle)
        {
            // All Remove* methods go through the same call, so any registration handle can be
            // passed to any of them.
            JuggernautManager.Instance.RemoveChannelAction(handle);
        }

        /// <summary>
        /// Remove a previously registered event handler
        /// </summary>
        /// <param name="handle">the registration handle to be removed</param>
        public void RemoveUpdateAction(object handle)
        {
            JuggernautManager.Instance.RemoveChannelAction(handle);
        }

        /// <summary>
        /// Assing an event handler to be notified about creation events in this specific channel instance
        /// </summary>
        /// <param name="channel">name of the channel, e.g. "calls/{uuid}"</param>
        /// <param name="action">callback to be invoked as a result of the change event</param>
        /// <returns>the registration handle to be used later when unregistering the event handler</returns>
        public object AddCreateAction<T>(Action<T> action, string channel = null) where T : new()
        {
            return JuggernautManager.Instance.AddChannelAction<T>(channel ?? Channel,
                (type, model) =>
                {
                    if (type.Equals("create"))
                    {
                        action.Invoke(model);
                    }
                });
        }

        /// <summary>
        /// Remove a previously registered event handler
        /// </summary>
        /// <param name="handle">the registration handle to be removed</param>
        public void RemoveCreateAction(object handle)
        {
            JuggernautManager.Instance.RemoveChannelAction(handle);
        }

        /// <summary>
        /// Assing an event handler to be notified about a channel prompting for content refresh (can be thought of as an Update for all keys in channel)
        /// Note that although the "type" is "publish", one is notified and given the updated model
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public object AddPublishAction<T>(Action<T> action, string channel = null) where T : new()
        {
            return JuggernautManager.Instance.AddChannelAction<T>(channel ?? Channel,
                (type, model) =>
                {
                    // Here the event type is compared with ==, while the update filters above use
                    // Equals; both compare the string values.
                    if (type == "publish")
                    {
                        action.Invoke(model);
                    }
                });
        }

        /// <summary>
        /// Remove a previously registered event handler
        /// </summary>
        /// <param name="handle">the registration handle to be removed</param>
        public void RemovePublishAction(object handle)
        {
            JuggernautManager.Instance.RemoveChannelAction(handle);
        }

        /// <summary>
        /// Instruct Juggernaut server to notify all members in the channel to prompt for new content (as if update was seen for each of its keys)
        /// </summary>
        /// <param name="channel"></param>
        public void PublishMessage<T>(string channel = null)
        {
            // Broadcasts "publish" on the channel; the subscribers registered with
            // AddPublishAction then reload.
            JuggernautManager.Instance.SendMessage<T>(channel ?? Channel, "publish");
        }

        /// <summary>
        /// Assing an event handler to be notified about deletion events in the channel
        /// </summary>
        /// <param name="channel">name of the channel, e.g. "calls/{uuid}"</param>
        /// <param name="action">callback to be invoked as a result of the change event</param>
        /// <returns>the registration handle to be used later when unregistering the event handler</returns>
        public object AddDestroyAction<T>(Action<T> action, string channel = null) where T : new()
        {
            return JuggernautManager.Instance.AddChannelAction<T>(channel ?? Channel,
                (type, model) =>
                {
                    if (type == "destroy")
                    {
                        action.Invoke(model);
                    }
                });
        }

        /// <summary>
        /// Remove a previously registered event handler
        /// </summary>
        /// <param name="handle">the registration handle to be removed</param>
        public void RemoveDestroyAction(object handle)
        {
            JuggernautManager.Instance.RemoveChannelAction(handle);
        }

        public bool Equals(EvmevoModel other)
        {
            // Uses the object overload, so both equality paths give the same result.
            return Equals((object)other);
        }
    }
}
