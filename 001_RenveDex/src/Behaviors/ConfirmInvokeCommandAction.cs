/*
 * Trigger action that asks for a Yes/No confirmation before running a bound command. When it fires
 * on a Button, it shows a message box built from Message and Title. It executes Command with
 * CommandParameter only if the answer is Yes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace RenveDex.Behaviors
{
    public class ConfirmInvokeCommandAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(ConfirmInvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ConfirmInvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ConfirmInvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ConfirmInvokeCommandAction), new PropertyMetadata(null));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        protected override void Invoke(object parameter)
        {
            // On any associated object that is not a Button, triggering does nothing. The
            // trigger's own parameter is ignored in favour of CommandParameter.
            if ((this.AssociatedObject as Button) != null)
            {
                // MessageBox.Show blocks until the user answers. Any result other than Yes skips
                // the command.
                if (MessageBox.Show(this.Message, this.Title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    this.Command.Execute(this.CommandParameter);
                }
            }
        }
    }
}
