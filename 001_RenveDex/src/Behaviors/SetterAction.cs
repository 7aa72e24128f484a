/*
 * Trigger action that writes Value, a FrameworkElement, into the dependency property given by
 * Property on the element the action is attached to. The Value property is registered under the
 * name "Value" but stored in the MessageSearchGridProperty field.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

using Grid = System.Windows.Controls.Grid;

namespace RenveDex.Behaviors
{
    public class SetterAction : TargetedTriggerAction<FrameworkElement>
    {
        public readonly static DependencyProperty MessageSearchGridProperty =
    DependencyProperty.Register("Value", typeof(FrameworkElement), typeof(SetterAction));

        public DependencyProperty Property { get; set; }

        public FrameworkElement Value
        {
            get { return (FrameworkElement)GetValue(MessageSearchGridProperty); }
            set { SetValue(MessageSearchGridProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            AssociatedObject.SetValue(Property, Value);
        }
    }
}
