/*
 * Builds the list of profiles a user can act for, with the session's own profile first and, when
 * fetchServer is set, each delegator returned by the server as JSON appended as a Profile. On
 * success the list is assigned to Delegators on the add-in's dispatcher and then onSuccess runs.
 * On failure Delegators holds only the session profile and onError receives a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenveDex.Events;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Helpers;
using CalnoVel.Managers;
using CalnoVel.Models;
using GalaSoft.MvvmLight.Messaging;
using CalnoVel.Models.Repositories;
using Newtonsoft.Json;

namespace CalnoVel.ViewModels
{
    public class DelegateSelectionViewModel
    {
        public List<Profile> Delegators { get; set; }

        public Profile SelectedDelegator { get; set; }

        public DelegateCommand CloseWindowCommand { get; set; }

        public DelegateCommandWithParam<Profile> SelectDelegatorCommand { get; set; }

        // when fetchServer == true, delegators will be fetched by an async api call to the server
        public DelegateSelectionViewModel(Profile session, Action onSuccess = null, Action<string> onError = null, bool fetchServer = true)
        {
            // The session profile starts as the selection, so one exists before the fetch returns
            // or if it fails.
            this.SelectedDelegator = session;

            // Seeded with the session so it stays the first entry; server results are appended
            // after it, so two delegators give a three-item list.
            var profiles = new List<Profile> { session };

            if (fetchServer)
            {
                EvmevoRepository<Delegator>.Instance.GetRaw(
                    new Delegator(),
                    null,
                    (response) =>
                    {
                        // Deserialize
                        var delegators = JsonConvert.DeserializeObject<List<Delegator>>(response);
                        LogManager.Instance.LogInfo("Delegator count from server = ", delegators.Count);
                        foreach (var delegator in delegators)
                        {
                            // Each delegator record maps id, full_name and email onto a Profile,
                            // and vanity_name with bridge_passcode onto its VanityName.
                            var vanityName = new VanityName
                            {
                                Name = delegator.vanity_name,
                                Passcode = delegator.bridge_passcode
                            };
                            var profile = new Profile
                            {
                                Id = delegator.id,
                                FullName = delegator.full_name,
                                Email = delegator.email
                            };
                            profile.VanityName = vanityName;
                            profiles.Add(profile);
                        }
                        // Delegators is assigned and onSuccess invoked together through the
                        // add-in's dispatcher, in that order.
                        Globals.ThisAddIn.DispatcherInvoke(() =>
                        {
                            this.Delegators = profiles;
                            if (onSuccess != null)
                            {
                                onSuccess();
                            }
                        });
                    },
                    (err) =>
                    {
                        // Only the session profile is published here; onError is called directly
                        // in this callback, not through the dispatcher, with the error's Response
                        // appended to a fixed message.
                        Globals.ThisAddIn.DispatcherInvoke(() =>
                        {
                            this.Delegators = profiles; // fetch failed, just use the one
                        });
                        if (onError != null)
                        {
                            onError("Failed to get delegator: " + err.Response);
                        }
                    },
                    true
                );
            }
        }
    }
}
