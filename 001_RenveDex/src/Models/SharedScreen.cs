using System;

namespace RenveDex.Models
{
    using Attributes;
    using Serialization;
    using Repositories;
    using Managers;

    /// <summary>
    /// Binds {Id} in the URL to Call.Id, so Call must be set before Create, Load or Delete.
    /// </summary>
    [ResourceInfo("/calls/{Id}/shared_screens", URLParameterBindings = new[] { "Id", "Call.Id" })]
    public class SharedScreen : EvmevoModel
    {
        /// <summary>
        /// Will be loaded
        /// </summary>
        public Call Call{ get; set; }

        /// <summary>
        /// Will be loaded
        /// </summary>
        [DeserializeFrom("profile")]
        public Profile Profile { get; set; }

        // Stays at DateTime.MinValue until the screen has ended or when the key is missing.
        [DeserializeFrom("ended_at")]
        public DateTime EndedAt { get; set; }

        /// <summary>
        /// Stores the state of the sharedscreen
        /// </summary>
        [DeserializeFrom("state")]
        public string State { get; set; }

        /// <summary>
        /// Test publish url. Should be deprecated
        /// </summary>
        [DeserializeFrom("public_url")]
        public string PublicURL { get; set; }

        /// <summary>
        /// Internal publish URL - to be used by desktop. Should be 
        /// deprecated
        /// </summary>
        [DeserializeFrom("internal_url")]
        public string InternalURL { get; set; }

        #region CRUDL Actions
        /// <summary>
        /// Save an empty publication, resulting in the SharedScreen to be published to CW
        /// </summary>
        /// <param name="ok"></param>
        /// <param name="error"></param>
        public virtual void Create(Action<SharedScreen> ok, Action<IEvmevoRepositoryError> error)
        {
            EvmevoRepository<SharedScreen>.Instance.Create(this, (created) =>
            {
                LogManager.Instance.LogInfo("Successfully created SharedScreen ", created.Id);

                if (ok != null)
                {
                    ok(created);
                }
            }, (err) =>
            {
                LogManager.Instance.LogError("Failed to create SharedScreen:" + err.Message);
                // When an error handler is given it replaces the general error message; without
                // one the message is shown.
                if (error != null)
                {
                    error(err);
                    return;
                }
                err.ShowGeneralError(true);
            }, true);
        }

        /// <summary>
        /// Load associated record for this shared screen
        /// </summary>
        /// <param name="ok"></param>
        /// <param name="error"></param>
        public virtual void Load(Action<SharedScreen> ok, Action<IEvmevoRepositoryError> error)
        {
            EvmevoRepository<SharedScreen>.Instance.LoadById(this, ok, error, true);
        }

        /// <summary>
        /// Delete a shared screen
        /// </summary>
        /// <param name="ok"></param>
        /// <param name="error"></param>
        public virtual void Delete(Action ok, Action<IEvmevoRepositoryError> error)
        {
            EvmevoRepository<SharedScreen>.Instance.Delete(this, ok, error, true, true, false);
        }
        #endregion
    }
}
