/*
 * Attached properties that render chat content into a RichTextBox. Setting TextMessage or
 * ChatRoomMessage on an element runs a change callback. The callback parses the new value with the
 * matching MessageDisplayHelper parser and passes the result to DisplayMessage for that box. Both
 * properties share the same display path and differ only in the parser used.
 */
using RenveDex.Helpers;
using RenveDex.Models;
using System.Windows;
using System.Windows.Controls;

namespace RenveDex.Behaviors
{
    public class MessageDisplayBehavior
    {
        /// <summary>
        /// The callback runs only when the value changes, so setting an equal value again does not
        /// redraw the box.
        /// </summary>
        public static readonly DependencyProperty TextMessageProperty = DependencyProperty.RegisterAttached("TextMessage", typeof(TextMessage), typeof(MessageDisplayBehavior), new PropertyMetadata(null, OnTextMessageChanged));

        public static readonly DependencyProperty ChatRoomMessageProperty = DependencyProperty.RegisterAttached("ChatRoomMessage", typeof(ChatRoomMessage), typeof(MessageDisplayBehavior), new PropertyMetadata(null, OnChatRoomMessageChanged));

        public static TextMessage GetTextMessage(DependencyObject obj)
        {
            return (TextMessage)obj.GetValue(TextMessageProperty);
        }

        public static void SetTextMessage(DependencyObject obj, TextMessage value)
        {
            obj.SetValue(TextMessageProperty, value);
        }

        public static ChatRoomMessage GetChatRoomMessage(DependencyObject obj)
        {
            return (ChatRoomMessage)obj.GetValue(ChatRoomMessageProperty);
        }

        public static void SetChatRoomMessage(DependencyObject obj, ChatRoomMessage value)
        {
            obj.SetValue(ChatRoomMessageProperty, value);
        }

        private static void OnTextMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property can be attached to any element, but only a RichTextBox is drawn into;
            // other targets are ignored.
            var rtb = d as RichTextBox;
            if (rtb == null)
            {
                return;
            }

            MessageDisplayHelper.DisplayMessage(
                rtb,
                MessageDisplayHelper.ParseTextMessage((TextMessage)e.NewValue));
        }

        /// <summary>
        /// Mirrors OnTextMessageChanged but parses a ChatRoomMessage instead.
        /// </summary>
        private static void OnChatRoomMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rtb = d as RichTextBox;
            if (rtb == null)
            {
                return;
            }

            MessageDisplayHelper.DisplayMessage(
                rtb,
                MessageDisplayHelper.ParseChatRoomMessage((ChatRoomMessage)e.NewValue));
        }
    }
}
