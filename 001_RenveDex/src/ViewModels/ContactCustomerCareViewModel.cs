using System.Windows.Input;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// Dialog from the sign-in window that points the user to customer care and opens an e-mail
    /// to support.
    /// </summary>
    public class ContactCustomerCareViewModel : BaseViewModel
    {
        public string Title => Resources.TitleContactCustomerCare;

        public string Message => Resources.TextBlockContactCustomerCare;

        public ICommand ContactSupportCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    ContactSupportHelper.Contact(Resources.TitleContactCustomerCare, string.Empty);
                    CloseWindow();
                });
            }
        }

        public ICommand CloseCommand
        {
            get { return new DelegateCommand(CloseWindow); }
        }

        private void CloseWindow()
        {
            WindowManager.Instance.CloseWindow(typeof(ContactCustomerCareViewModel));
        }
    }
}
