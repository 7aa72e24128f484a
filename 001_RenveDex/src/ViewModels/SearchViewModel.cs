using System;
using System.Collections.ObjectModel;
using RenveDex.Helpers;
using RenveDex.Models;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// A search tab of the main window: one page of message hits for a search text.
    /// </summary>
    public class SearchViewModel : BaseViewModel, IDisposable
    {
        private bool _isLoadingMessage;
        private bool _isSearching = true;

        public SearchViewModel(MessageSearchesCollections searchCollection)
        {
            SearchCollection = searchCollection;
            Messages = new ObservableCollection<MessageViewModel>();
            FillMessages();
        }

        public MessageSearchesCollections SearchCollection { get; private set; }

        public string Name
        {
            get { return SearchCollection.Name; }
        }

        public int ResultsNumber
        {
            get { return SearchCollection.ResultsNumber; }
        }

        public ObservableCollection<MessageViewModel> Messages { get; private set; }

        public bool IsLoadingMessage
        {
            get { return _isLoadingMessage; }
            set { SetValueAndRaiseEvent(ref _isLoadingMessage, value, () => IsLoadingMessage); }
        }

        /// <summary>
        /// True while the hits are what the main window shows; opening a hit clears it.
        /// </summary>
        public bool IsSearching
        {
            get { return _isSearching; }
            set { SetValueAndRaiseEvent(ref _isSearching, value, () => IsSearching); }
        }

        /// <summary>
        /// Shows the collection's current page again, e.g. after the list view was reloaded.
        /// </summary>
        public void RefreshMessage()
        {
            UIRunner.Instance.Invoke(FillMessages);
        }

        private void FillMessages()
        {
            Messages.Clear();
            if (SearchCollection.Messages != null)
            {
                foreach (MessageViewModel message in SearchCollection.Messages)
                {
                    Messages.Add(message);
                }
            }
            RaisePropertyChanged(() => ResultsNumber);
        }

        public void Dispose()
        {
            UnregisterEvents();
            Messages.Clear();
        }
    }
}
