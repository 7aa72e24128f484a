using System;

namespace RenveDex.Models
{
    using Attributes;
    using Serialization;
    using Repositories;
    using Managers;

    /// <summary>
    /// Binds {Id} in the URL to Call.Id, so Call must be set before Connect, Load or Delete.
    /// </summary>
    [ResourceInfo("/calls/{Id}/shared_screens_connections", URLParameterBindings = new[] { "Id", "Call.Id" })]
    public class SharedScreenConnection : EvmevoModel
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

        /// <summary>
        /// Stores the state of the shared screen connection
        /// </summary>
        [DeserializeFrom("state")]
        public string State { get; set; }

        #region CRUDL Actions
        /// <summary>
        /// Save an empty publication, resulting in the SharedScreen to be connected to CW
        /// </summary>
        /// <param name="ok"></param>
        /// <param name="error"></param>
        public virtual void Connect(Action<SharedScreenConnection> ok, Action<IEvmevoRepositoryError> error)
        {
            // Create runs with a trailing true; the created record comes back to the callback, which can
            // be a different instance from this.
            EvmevoRepository<SharedScreenConnection>.Instance.Create(this, (created) =>
            {
                LogManager.Instance.LogInfo("Successfully created Connected SharedScreenConnection ", created.Id);

                if (ok != null)
                {
                    ok(created);
                }
            }, (err) =>
            {
                LogManager.Instance.LogError("Failed to create SharedScreenConnection:" + err.Message);
                // The caller's error handler runs first, and the general error is then shown
                // whether or not a handler was given.
                if (error != null)
                {
                    error(err);
                }
                // Unlike SharedScreen.Create, a supplied error handler does not suppress this
                // message.
                err.ShowGeneralError(true);
            }, true);
        }

        /// <summary>
        /// Load associated record for this shared screen
        /// </summary>
        /// <param name="ok"></param>
        /// <param name="error"></param>
        public virtual void Load(Action<SharedScreenConnection> ok, Action<IEvmevoRepositoryError> error)
        {
            EvmevoRepository<SharedScreenConnection>.Instance.LoadById(this, ok, error, true);
        }

        /// <summary>
        /// Delete a shared screen
        /// </summary>
        /// <param name="ok"></param>
        /// <param name="error"></param>
        public virtual void Delete(Action ok, Action<IEvmevoRepositoryError> error)
        {
            // The three flags are passed as they are used by SharedScreen.Delete.
            EvmevoRepository<SharedScreenConnection>.Instance.Delete(this, ok, error, true, true, false);
        }
        #endregion
    }
}
