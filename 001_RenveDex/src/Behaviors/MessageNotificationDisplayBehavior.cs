/*
 * Renders an AbstractMessage into a TextBlock's inlines through one attached property. On change,
 * the message is turned into a list of nodes. If code detection does not claim it, the list starts
 * as one plain-text node of the whole content. For messages that are not attachment-only,
 * hyperlinks are split out when the current user has that permission, and then emojis. Each node
 * finally appends its own inlines in list order.
 */
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RenveDex.Behaviors
{
    public class MessageNotificationDisplayBehavior
    {
        public static readonly DependencyProperty MessageProperty = DependencyProperty.RegisterAttached("Message", typeof(AbstractMessage), typeof(MessageNotificationDisplayBehavior), new PropertyMetadata(null, OnMessageChanged));

        public static AbstractMessage GetMessage(DependencyObject obj)
        {
            return (AbstractMessage)obj.GetValue(MessageProperty);
        }

        public static void SetMessage(DependencyObject obj, AbstractMessage value)
        {
            obj.SetValue(MessageProperty, value);
        }

        /// <summary>
        /// The TextBlock's existing inlines are cleared before the new message's inlines are
        /// added.
        /// </summary>
        private static void OnMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tb = d as TextBlock;
            if (tb == null)
            {
                return;
            }

            // Clearing happens before the null check, so setting the property to null leaves the
            // TextBlock empty.
            tb.Inlines.Clear();

            var message = (AbstractMessage)e.NewValue;
            if (message == null)
            {
                return;
            }

            var nodes = new List<IMessageNode>();
            // When Detect returns true, the list it filled is rendered as it stands, with no
            // plain-text, hyperlink or emoji pass.
            if (!MessageDisplayHelper.CodeNode.Detect(nodes, message))
            {
                nodes.Add(new MessageDisplayHelper.NormalTextNode(message.Content));

                // An attachment-only message keeps its content as a single plain-text node.
                if (!message.IsAttachmentOnly)
                {
                    var user = UserManager.Instance.GetUser();

                    // If we have hyperlinks permission enabled, detect them
                    if (user != null && user.IsPermissionEnabled(PermissionEnum.Hyperlinks))
                    {
                        // Whether the current user sent the message is passed on to hyperlink
                        // detection.
                        var isUserSender = user.Id == message.ProfileId;
                        MessageDisplayHelper.HyperlinkNode.Detect(nodes, isUserSender);
                    }

                    // Emoji detection works on the list as the hyperlink step left it.
                    MessageDisplayHelper.EmojiNode.Detect(nodes);
                }
            }

            foreach (var node in nodes)
            {
                node.AddToInlines(tb.Inlines);
            }
        }
    }
}
