/*
 * Keeps view model properties that raise change notifications only when their value really
 * changes, optionally under a caller-supplied lock. Subclass setters go through
 * SetValueAndRaiseEvent, and UnregisterEvents hands this instance to EventManager.
 */
using RenveDex.Helpers;
using RenveDex.Managers;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace RenveDex.ViewModels
{
    public class BaseViewModel : NotificationObject
    {
        private bool isCancelChimeLoginVisible = false;
        public bool IsCancelChimeLoginVisible
        {
            get { return this.isCancelChimeLoginVisible; }
            set
            {
                this.SetValueAndRaiseEvent<bool>(ref this.isCancelChimeLoginVisible, value, () => IsCancelChimeLoginVisible);
            }
        }
        #region private methods

        /// <summary>
        /// Uses the default equality comparer for T, so assigning an equal value, such as false
        /// over false, leaves the field unchanged and raises no event.
        /// </summary>
        protected void SetValueAndRaiseEvent<T>(ref T field, T value, Expression<Func<T>> action, object lockObject = null)
        {
            var takeAction = false;
            if (lockObject == null)
            {
                if (!EqualityComparer<T>.Default.Equals(field, value))
                {
                    field = value;
                    takeAction = true;
                }
            }
            else
            {
                // Comparison and assignment run together under the lock, so concurrent setters
                // cannot both act on the old value.
                lock (lockObject)
                {
                    if (!EqualityComparer<T>.Default.Equals(field, value))
                    {
                        field = value;
                        takeAction = true;
                    }
                }
            }
            // The event is raised after the lock is released, so handlers never run while
            // lockObject is held.
            if (takeAction)
            {
                this.RaisePropertyChanged(action);
            }
        }
        #endregion
        public void UnregisterEvents()
        {
            EventManager.Instance.UnregisterAll(this);
        }
    }
}
