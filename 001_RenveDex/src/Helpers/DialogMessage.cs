using System;
using System.Windows;

namespace RenveDex.Helpers
{
    /// <summary>
    /// Message-box request sent through the EventManager; WindowManager shows it and hands the
    /// result back through ProcessCallback.
    /// </summary>
    public class DialogMessage
    {
        private readonly Action<MessageBoxResult> _callback;

        public DialogMessage(string content, Action<MessageBoxResult> callback)
        {
            Content = content;
            _callback = callback;
        }

        public string Content { get; private set; }
        public string Caption { get; set; }
        public MessageBoxButton Button { get; set; }

        public void ProcessCallback(MessageBoxResult result)
        {
            _callback?.Invoke(result);
        }
    }
}
