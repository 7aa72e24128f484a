using RenveDex.Models;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// A delegate in the settings list: the relationship with the delegate's profile and, when
    /// the delegate was picked from the contacts, that contact.
    /// </summary>
    public class DelegateContactViewModel : BaseViewModel
    {
        private DelegatorRelationship _relationship;

        public DelegateContactViewModel(DelegatorRelationship relationship)
        {
            _relationship = relationship;
        }

        public DelegatorRelationship Relationship
        {
            get { return _relationship; }
            private set
            {
                _relationship = value;
                RaisePropertyChanged(() => Relationship);
                RaisePropertyChanged(() => DisplayName);
            }
        }

        public Contact Contact { get; set; }

        public string DisplayName
        {
            get { return _relationship == null || _relationship.DelegatorProfile == null ? string.Empty : _relationship.DelegatorProfile.FullName; }
        }

        /// <summary>
        /// Takes the relationship the server saved, with its id, in place of the local one.
        /// </summary>
        public void UpdateRelationship(DelegatorRelationship relationship)
        {
            if (relationship != null)
            {
                Relationship = relationship;
            }
        }
    }
}
