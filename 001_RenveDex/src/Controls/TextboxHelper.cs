using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace RenveDex.Controls
{
    /// <summary>
    /// Keeps the text boxes that carry a focus key, so that a box which had the keyboard focus when it
    /// was unloaded gets it back when a box with the same key is loaded again (e.g. on a tab switch).
    /// </summary>
    public static class TextboxHelper
    {
        private static readonly Dictionary<string, Control> boxes = new Dictionary<string, Control>();
        private static string focusedKey;

        public static void SetFocusKey(Control box, string focusKey)
        {
            foreach (var key in boxes.Where(pair => pair.Value == box).Select(pair => pair.Key).ToList())
            {
                boxes.Remove(key);
            }
            if (string.IsNullOrWhiteSpace(focusKey))
            {
                return;
            }
            boxes[focusKey] = box;
            if (focusKey == focusedKey)
            {
                focusedKey = null;
                box.Focus();
            }
        }

        public static void RemoveFocusKey(Control box)
        {
            foreach (var key in boxes.Where(pair => pair.Value == box).Select(pair => pair.Key).ToList())
            {
                if (box.IsKeyboardFocusWithin)
                {
                    focusedKey = key;
                }
                boxes.Remove(key);
            }
        }
    }
}
