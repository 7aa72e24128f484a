/*
 * Filters the contacts in a CollectionViewSource by a search key and falls back to a wider search
 * when nothing local matches. A change to FilterKey either starts a 500 ms timer or filters at
 * once, depending on DelayLoad. IsSourceLoaded turning true also triggers a filter. DoFilter sets
 * each contact's IsVisible flag, moves the view's current item to the first match, and hides
 * contacts already in SelectedContacts. If no contact matches, UserManager searches all registered
 * contacts. Its results are marshalled back to the UI thread and appended to the source collection
 * as contacts not yet added.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Interactivity;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.Behaviors
{
    public class CollectionViewSourceBehavior : Behavior<CollectionViewSource>
    {
        public static readonly DependencyProperty DelayLoadProperty = DependencyProperty.Register("DelayLoad", typeof(bool), typeof(CollectionViewSourceBehavior), new PropertyMetadata(true));

        /// <summary>
        /// With DelayLoad on, which is the default, each change stops and restarts the timer.
        /// Typing "a", "an", "ann" within 500 ms therefore runs DoFilter once, 500 ms after the
        /// last keystroke.
        /// </summary>
        public static readonly DependencyProperty FilterKeyProperty = DependencyProperty.Register("FilterKey", typeof(string), typeof(CollectionViewSourceBehavior), new PropertyMetadata((o, e) =>
        {
            if (((CollectionViewSourceBehavior)o).DelayLoad)
            {
                ((CollectionViewSourceBehavior)o).t.Stop();
                ((CollectionViewSourceBehavior)o).t.Start();
            }
            else
            {
                ((CollectionViewSourceBehavior)o).DoFilter();
            }
        }));

        public static readonly DependencyProperty SelectedContactsProperty = DependencyProperty.Register("SelectedContacts", typeof(ObservableCollection<Contact>), typeof(CollectionViewSourceBehavior));

        /// <summary>
        /// Only a change to true filters. This lets a key that was set before the data arrived take
        /// effect once the source is loaded.
        /// </summary>
        public static readonly DependencyProperty IsSourceLoadedProperty = DependencyProperty.Register("IsSourceLoaded", typeof(bool), typeof(CollectionViewSourceBehavior), new PropertyMetadata(false, (o, e) =>
        {
            if ((bool)e.NewValue)
            {
                ((CollectionViewSourceBehavior)o).DoFilter();
            }
        }));

        /// <summary>
        /// This is a Windows Forms timer, so Tick is raised on the UI thread's message loop and
        /// DoFilter can touch the view directly.
        /// </summary>
        private Timer t = new Timer { Interval = 500, Enabled = false };

        protected override void OnAttached()
        {
            // The handler stops the timer after one filter pass so it does not keep firing every
            // 500 ms. FilterCompletedEvent is sent only on this delayed path, not when filtering
            // runs immediately.
            t.Tick += (sender, evt) =>
            {
                this.DoFilter();
                this.t.Stop();
                Managers.EventManager.Instance.Send(new FilterCompletedEvent(AssociatedObject));
            };
        }

        protected override void OnDetaching()
        {
            // Disposing the timer ends any pending tick, so no filter runs against a detached
            // source.
            t.Dispose();
        }

        public bool DelayLoad
        {
            get => (bool)GetValue(DelayLoadProperty);
            set => SetValue(DelayLoadProperty, value);
        }

        public string FilterKey
        {
            get => (string)GetValue(FilterKeyProperty);
            set => SetValue(FilterKeyProperty, value);
        }

        public ObservableCollection<Contact> SelectedContacts
        {
            get => (ObservableCollection<Contact>)GetValue(SelectedContactsProperty);
            set => SetValue(SelectedContactsProperty, value);
        }

        public bool IsSourceLoaded
        {
            get => (bool)GetValue(IsSourceLoadedProperty);
            set => SetValue(IsSourceLoadedProperty, value);
        }

        /// <summary>
        /// Does nothing until the CollectionViewSource has produced a view.
        /// </summary>
        private void DoFilter()
        {
            var view = this.AssociatedObject.View;
            if (view == null)
            {
                return;
            }

            var filter = this.FilterKey;

            // A null or empty key makes every contact visible and selects the first one.
            if (string.IsNullOrEmpty(filter))
            {
                foreach (Contact contact in view)
                {
                    contact.IsVisible = true;
                }

                view.MoveCurrentToFirst();
            }
            else
            {
                var didFindContact = false;
                foreach (Contact contact in view)
                {
                    if (this.SelectedContacts == null)
                    {
                        // The assignment sits on the left of the && operator, so IsVisible is set
                        // for every contact. Only the first passing contact becomes current.
                        if ((contact.IsVisible = UserManager.Instance.DoesContactPassFilter(contact, filter))
                            && !didFindContact)
                        {
                            view.MoveCurrentTo(contact);
                            didFindContact = true;
                        }
                    }
                    else if (this.SelectedContacts.Contains(contact) == false)
                    {
                        if ((contact.IsVisible = UserManager.Instance.DoesContactPassFilter(contact, filter))
                            && !didFindContact)
                        {
                            view.MoveCurrentTo(contact);
                            didFindContact = true;
                        }
                    }
                    else
                    {
                        // Contacts already in SelectedContacts stay hidden while a filter is
                        // active, so they cannot be picked twice.
                        contact.IsVisible = false;
                    }
                }

                // This runs only when no contact in the view passed. It is asynchronous: the
                // callback receives the filter it was run for, and errors are only logged.
                if (!didFindContact)
                {
                    UserManager.Instance.SearchThroughAllRegisteredContacts(filter, (resultFilter, results) =>
                    {
                        // The search callback may run off the UI thread, so the update is posted
                        // through UIRunner.
                        UIRunner.Instance.BeginInvoke(() => UpdateSearchResults(resultFilter, results));
                    }, err => LogManager.Instance.LogError("CollectionViewSourceBehavior: An error occurred while applying a search on registered users: ", err));
                }
            }
        }

        private void UpdateSearchResults(
            string filter,
            System.Collections.Generic.IList<ContactSelectFilterResultForRegistered> results)
        {
            var source = this.AssociatedObject.View == null ? null : this.AssociatedObject.View.SourceCollection as ObservableCollection<Contact>;
            // Results are dropped if the key has changed since the search started. For example,
            // results for "an" that arrive after the key became "ann" are ignored.
            if (source == null || results == null || filter != this.FilterKey)
            {
                return;
            }

            foreach (var result in results)
            {
                var contact = new Contact
                {
                    Profile = new Profile
                    {
                        Id = result.ProfileId,
                        Email = result.Email,
                        FullName = result.FullName,
                        DisplayName = result.FullName
                    },
                    IsAddedToContacts = false
                };

                // Adding to the collection behind the view makes each result appear as a contact.
                // It is built with IsAddedToContacts set to false.
                source.Add(contact);
            }
        }
    }
}
