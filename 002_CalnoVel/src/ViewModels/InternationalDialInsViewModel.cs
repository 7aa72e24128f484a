/*
 * Builds the checkbox list of dial-in numbers. In design mode it shows two sample US entries;
 * otherwise it wraps each given dial-in, restores checked states saved as JSON on the add-in by
 * matching display strings, sorts US entries first and the rest alphabetically, and checks the
 * default toll and toll-free numbers when nothing was restored. The checked entries are then saved
 * back as JSON, and SelectDialInCommand refreshes the SelectedDialInCount shown to the user.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using RenveDex.Helpers;
using CalnoVel.Managers;
using CalnoVel.Models;
using Newtonsoft.Json;
using MeetingPinHelper = CalnoVel.Helpers.MeetingPinHelper;

namespace CalnoVel.ViewModels
{
    public class InternationalDialInsViewModel: NotificationObject
    { 
        public ObservableCollection<DialInViewModel> DialInNumbers { get; private set; }

        public DelegateCommand SelectDialInCommand { get { return new DelegateCommand(this.SelectDialIn); } }

        // sample dial-ins are only used in design mode.
        public InternationalDialInsViewModel(List<DialIn> dialIns)
        {
            // Reads the default metadata value of the design-mode property, which a designer sets
            // to true.
            if((bool)DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement)).Metadata.DefaultValue)
            {
                DialInNumbers = new ObservableCollection<DialInViewModel>();
                var usDialIn = new DialIn { DisplayString = DialInViewModel.UsDialinDisplay, Number = @"+1 555-555-0100" };
                DialInNumbers.Add(new DialInViewModel(usDialIn));
                DialInNumbers.Add(new DialInViewModel(usDialIn) {IsDialInChecked = true});
            }
            else
            {
                // A null result from the saved JSON becomes an empty list, so nothing is restored.
                var internationalPreviousSelection = JsonConvert.DeserializeObject<List<DialInViewModel>>(Globals.ThisAddIn.DialInInfoJson) ?? new List<DialInViewModel>();
                var phoneNumbers = new List<DialInViewModel>(dialIns.Count);
                foreach (var i in dialIns)
                {
                    var number = new DialInViewModel(i);
                    phoneNumbers.Add(number);
                    // IndexOf relies on DialInViewModel.Equals, which matches display strings
                    // only, so a saved entry restores the checkbox of any current dial-in with the
                    // same text.
                    var index = internationalPreviousSelection.IndexOf(number);
                    // previous selection does store extra unused fields, so we don't need the other DialIn instance's Index.
                    if (index != -1)
                    {
                        number.IsDialInChecked = internationalPreviousSelection[index].IsDialInChecked;
                    }
                }

                // Ordering on the negated StartsWith puts true matches first, so both US entries
                // lead; Brazil, United States, Austria become United States, Austria, Brazil.
                phoneNumbers = phoneNumbers.OrderBy(i => !i.DialIn.DisplayString.StartsWith(DialInViewModel.UsDialinDisplay)).ThenBy(i => i.DialIn.DisplayString).ToList();

                var hasSelection = phoneNumbers.Any(x => x.IsDialInChecked);
                if (!hasSelection)
                {
                    // Each default is matched by reference against the wrapped DialIn objects, so
                    // only that exact instance gets checked.
                    var tollDialIn = MeetingPinHelper.GetDefaultTollDialIn(dialIns);
                    var tollFreeDialIn = MeetingPinHelper.GetDefaultTollFreeDialIn(dialIns);
                    foreach (var i in phoneNumbers)
                    {
                        if (!ReferenceEquals(i.DialIn, tollDialIn))
                        {
                            continue;
                        }
                        i.IsDialInChecked = true; continue;
                    }
                    foreach (var i in phoneNumbers)
                    {
                        if (!ReferenceEquals(i.DialIn, tollFreeDialIn))
                        {
                            continue;
                        }
                        i.IsDialInChecked = true; continue;
                    }
                }
                DialInNumbers = new ObservableCollection<DialInViewModel>(phoneNumbers);
                // Saved at once, so a restored or default selection persists even if the user
                // changes nothing.
                Globals.ThisAddIn.DialInInfoJson = JsonConvert.SerializeObject(DialInNumbers.Where(x => x.IsDialInChecked));
            }
        }

        private void SelectDialIn()
        {
            // No flag changes here; this only tells bound views to re-read SelectedDialInCount.
            this.RaisePropertyChanged(() => this.SelectedDialInCount);
        }

        public int SelectedDialInCount
        {
            get
            {
                return this.DialInNumbers.Count(x => x.IsDialInChecked);
            }
        }
    }
}
