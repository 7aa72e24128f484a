/*
 * Profile subtype fetched from the contact autocomplete query on the CONTACT endpoint, adding two
 * UI flags that report changes through RaisePropertyChanged.
 */
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    [ResourceInfo("/contacts?autocomplete=true", ServiceEndpoint = Endpoint.CONTACT)]
    public class ChatSearchAutoCompleteContact : Profile
    {
        private bool _isVisible = true;
        private bool _isFirstItem;

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                // Starts as true, and only a real change raises a notification.
                if (_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropertyChanged(() => IsVisible);
                }
            }
        }

        public bool IsFirstItem
        {
            get
            {
                return _isFirstItem;
            }
            set
            {
                // Unlike IsVisible, every assignment raises a notification, even when the value is
                // unchanged.
                _isFirstItem = value;
                RaisePropertyChanged(() => IsFirstItem);
            }
        }
    }
}
