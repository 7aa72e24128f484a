using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace RenveDex.Helpers
{
    /// <summary>
    /// Base of the view models and models: raises PropertyChanged by name or by a property expression.
    /// </summary>
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // Public: a view model also raises a change on the model it shows.
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }
}
