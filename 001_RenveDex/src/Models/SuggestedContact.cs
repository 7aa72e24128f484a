/*
 * Profile subclass used for contact suggestions, adding a Tips text and a nullable IsBusy flag.
 * Both setters raise PropertyChanged only when the new value differs, so assigning the same value
 * again notifies nothing.
 */
using RenveDex.Models.Attributes;
using Newtonsoft.Json;
using RenveDex.Models.Serialization;
using RenveDex.Controls;
using RenveDex.Helpers;
using RenveDex.Models.Repositories;
using RenveDex.Managers;

namespace RenveDex.Models
{
    [ResourceInfo("/contact_suggestions", ServiceEndpoint = Endpoint.CONTACT)]
    public class SuggestedContact : Profile
    {
        private string _tips;
        public string Tips
        {
            get 
            {
                return this._tips; 
            }
            set
            {
                if (this._tips != value)
                {
                    this._tips = value;
                    RaisePropertyChanged(() => this.Tips);
                }
            }
        }

        /// <summary>
        /// Nullable, so null is a third state distinct from false.
        /// </summary>
        private bool? _isBusy;
        public bool? IsBusy
        {
            get 
            { 
                return this._isBusy;
            }
            set
            {
                if (this._isBusy != value)
                {
                    this._isBusy = value;
                    RaisePropertyChanged(() => this.IsBusy);
                }
            }
        }
        
    }
}
