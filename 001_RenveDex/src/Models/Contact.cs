/*
 * Contact model for the CONTACT endpoint "/contacts", whose Profile is mapped from the response
 * root, plus UI state properties that raise change notifications. Flag, IsAdmin and IsVisible
 * raise the notification only when the value actually changes. ShouldShowPresence, IsFirstItem and
 * IsAddedToContacts raise it on every set, even when the value is the same. IsVisible,
 * ShouldShowPresence and IsAddedToContacts start as true, and the other flags start as false.
 * RegisteredContact has the same shape, mapped to "/registered_contacts".
 */
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using RenveDex.Managers;

namespace RenveDex.Models
{
    [ResourceInfo("/contacts", ServiceEndpoint = Endpoint.CONTACT, RemoteType = "contact")]
    public class Contact : EvmevoModel
    {
        bool _flag;

        private bool _isVisible = true;

        private bool _shouldShowPresence = true;

        private bool _isAddedToContacts = true;

        [DeserializeFrom("/")]
        public Profile Profile { get; set; }

        public bool Flag
        {
            get { return _flag; }
            set
            {
                if (value != _flag)
                {
                    _flag = value;
                    RaisePropertyChanged(() => Flag);
                }
            }
        }

        bool _isAdmin;
        public bool IsAdmin 
        {
            get { return _isAdmin; }
            set
            {
                if (_isAdmin != value) {
                    _isAdmin = value;
                    RaisePropertyChanged(() => IsAdmin);
                }
            }
        }

        public bool IsVisible 
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if(_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropertyChanged(() => IsVisible);
                }
            }
        }

        public bool ShouldShowPresence
        {
            get
            {
                return _shouldShowPresence;
            }
            set
            {
                _shouldShowPresence = value;
                RaisePropertyChanged(() => ShouldShowPresence);
            }
        }

        /// <summary>
        /// Delegates to Profile, so it throws when Profile is null.
        /// </summary>
        public override string ToString()
        {
            return this.Profile.ToString();
        }

        bool _isFirstItem;
        public bool IsFirstItem
        {
            get { return _isFirstItem; }
            set {
                _isFirstItem = value;
                RaisePropertyChanged(() => IsFirstItem);
            }
        }

        public Boolean IsAddedToContacts
        {
            get
            {
                return _isAddedToContacts;
            }
            set
            {
                _isAddedToContacts = value;
                RaisePropertyChanged(() => IsAddedToContacts);
            }
        }
    }

    /// <summary>
    /// Adds no members; only the resource path differs from Contact.
    /// </summary>
    [ResourceInfo("/registered_contacts", ServiceEndpoint = Endpoint.CONTACT, RemoteType = "contact")]
    public class RegisteredContact : Contact
    {
    }
}
