/*
 * Caches the latest presence of each profile in a concurrent map keyed by profile id and
 * broadcasts a ProfilePresenceEvent whenever an update changes that map. Updates come from
 * callers, from a bulk fetch through the repository, and from two handlers registered in the
 * constructor. On a Juggernaut disconnect, every profile with a real status is remembered in a
 * side list and set to None; on reconnect, those remembered statuses are replayed. Clear empties
 * the map and drops this instance's registrations, including those two handlers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using RenveDex.Events;
using RenveDex.Models;
using RenveDex.Models.Repositories;

namespace RenveDex.Managers
{
    class PresenceManager : IPresenceManager
    {
        #region IPresenceManager interface
        /// <summary>
        /// Creation is unlocked, and the first access is what subscribes the manager to disconnect
        /// and reconnect events.
        /// </summary>
        public static IPresenceManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PresenceManager();
                }
                return _instance;
            }
        }

        public static void SetMock(IPresenceManager mock)
        {
            _instance = mock;
        }

        public static void ResetMock()
        {
            _instance = null;
        }

        public void UpdateProfilePresence(Presence status, bool force = false)
        {
            // Captured by the AddOrUpdate delegates; ConcurrentDictionary may run them more than
            // once under contention, so the flag records whether any attempt reported a change.
            bool updated = false;

            presences.AddOrUpdate(
                status.ProfileId,
                (string id) =>
                {
                    updated = true;
                    return status;
                },
                (string id, Presence oldStatus) =>
                {
                    // When the stored presence differs, the status is always copied, but FreeAt
                    // and BusyAt are copied only when forced or non-null. For example, a
                    // non-forced update with a null FreeAt keeps the earlier FreeAt.
                    if (!oldStatus.Equals(status))
                    {
                        oldStatus.PresenceStatus = status.PresenceStatus;
                        if (force || status.FreeAt != null)
                        {
                            oldStatus.FreeAt = status.FreeAt;
                        }

                        if (force || status.BusyAt != null)
                        {
                            oldStatus.BusyAt = status.BusyAt;
                        }

                        updated = true;
                    }

                    return oldStatus;
                });

            if (updated)
            {
                // Listeners receive the incoming status rather than the merged stored value, so
                // unforced null times appear as null in the event.
                EventManager.Instance.Send<ProfilePresenceEvent>(new ProfilePresenceEvent { ProfilePresenceUpdate = status });
            }
        }

        public void UpdateProfilePresence(Profile profile)
        {
            if (profile != null && profile.Id != null)
            {
                // The update is forced, so a null FreeAt or BusyAt on the profile clears the
                // stored values.
                UpdateProfilePresence(new Presence()
                {
                    ProfileId = profile.Id,
                    PresenceStatus = profile.Availability,
                    FreeAt = profile.FreeAt,
                    BusyAt = profile.BusyAt
                }, true);
            }
        }

        public void Clear()
        {
            presences.Clear();
            // Also removes the constructor's disconnect and reconnect handlers, which come back
            // only when a new instance is built, for example after ResetMock.
            EventManager.Instance.UnregisterAll(this);
        }

        public Profile.AvailabilityEnum? GetPresence(string id)
        {
            Presence status;
            // ConcurrentDictionary rejects a null key with ArgumentNullException, while an unknown
            // id gives null.
            if (presences.TryGetValue(id, out status))
            {
                return status.PresenceStatus;
            }

            return null;
        }

        //Get whole presence info
        public Presence GetProfileInfo(string id)
        {
            Presence status;
            // Returns null for an unknown id, since TryGetValue leaves status at its default.
            presences.TryGetValue(id, out status);
            return status;
        }

        public void UpdatePresences(List<string> profileIDs)
        {
            if (profileIDs == null || profileIDs.Count < 1) return;

            LogManager.Instance.LogInfo("Retrieving presences...");
            Dictionary<string, object> qparams = new Dictionary<string, object>();
            // Ids are joined with commas, so ["a","b"] is sent as "a,b".
            qparams.Add("profile-ids", string.Join(",", profileIDs));
            EvmevoRepository<ProfilePresences>.Instance.Get(null,
                                                          qparams,
                                                          (ProfilePresences result) =>
                                                          {
                                                              List<Presence> statuses = result.Presences;
                                                              LogManager.Instance.LogInfo(String.Format("Successfully returned Presence status; count: {0}", statuses.Count));
                                                              foreach (var status in statuses)
                                                              {
                                                                  // Bulk results are forced, so the server's times
                                                                  // replace stored ones even when they are null.
                                                                  UpdateProfilePresence(status, true);
                                                              }
                                                          },
                                                          (IEvmevoRepositoryError failed) =>
                                                          {
                                                              LogManager.Instance.LogError(String.Format("Failed to retrieve Presence status: {0}", failed.Message));
                                                          },
                                                          true);
        }
        #endregion

        #region helper methods
        private PresenceManager()
        {
            EventManager.Instance.Register(this, (JuggernautDisconnectedEvent arg) =>
            {
                //Juggernaut disconnected, set to offline now and cache the profiles
                LogManager.Instance.LogInfo("PresenceManager: Received juggernaut disconnected event. Updating profile presence.");
                foreach (var kvp in presences)
                {
                    Presence status = kvp.Value;
                    // Offline, Unknown and None are skipped, so only profiles with some other
                    // status are cached and blanked.
                    if (status.PresenceStatus != Profile.AvailabilityEnum.Offline && status.PresenceStatus != Profile.AvailabilityEnum.Unknown && status.PresenceStatus != Profile.AvailabilityEnum.None)
                    {
                        lock (presencesCacheLock)
                        {
                            // Only the status and id are cached; FreeAt and BusyAt are left null
                            // in the cached copy.
                            presencesCache.Add(new Presence { PresenceStatus = status.PresenceStatus, ProfileId = status.ProfileId });
                        }
                        status.PresenceStatus = Profile.AvailabilityEnum.None;
                        EventManager.Instance.Send(new ProfilePresenceEvent { ProfilePresenceUpdate = new Presence { PresenceStatus = Profile.AvailabilityEnum.None, ProfileId = status.ProfileId } });
                    }
                }
                LogManager.Instance.LogInfo("PresenceManager: Received juggernaut disconnected event. Cached presence count: " + presencesCache.Count);
            });

            EventManager.Instance.Register(this, (JuggernautReconnectedEvent arg) =>
            {
                LogManager.Instance.LogInfo("PresenceManager: Received juggernaut reconnected event. Loading contacts...");
                lock (presencesCacheLock)
                {
                    if (presencesCache != null)
                    {
                        foreach (var presence in presencesCache)
                        {
                            EventManager.Instance.Send(new ProfilePresenceEvent { ProfilePresenceUpdate = presence });
                            // The update is unforced, so the cached status is applied when
                            // Presence.Equals reports a difference, while stored FreeAt and BusyAt
                            // are kept because the cached times are null. If the entry changes,
                            // UpdateProfilePresence sends its own event after the one above.
                            UpdateProfilePresence(presence);
                        }
                    }
                    // The cache is emptied under the lock, so a later disconnect starts a fresh
                    // list.
                    presencesCache.Clear();
                }
            });

        }
        #endregion

        #region member variables
        private static IPresenceManager _instance;
        private ConcurrentDictionary<string, Presence> presences = new ConcurrentDictionary<string, Presence>();
        private Object presenceUpdateHandleLock = new Object();
        /// <summary>
        /// Guards presencesCache between the disconnect and reconnect handlers.
        /// </summary>
        private Object presencesCacheLock = new Object();
        private List<Presence> presencesCache = new List<Presence>();
        #endregion
    }
}
