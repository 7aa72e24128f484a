/*
 * Wraps the WPF clipboard so that a failed read is logged as info and returns false or null
 * instead of throwing. A failed copy is logged as an error with its stack trace.
 */
namespace RenveDex.Helpers
{
    using RenveDex.Managers;
    using System;
    using System.Windows;

    public class ClipboardHelper
    {
        public static bool ContainsText()
        {
            bool result = false;
            try
            {
                result = Clipboard.ContainsText();
            }
            catch
            {
                LogManager.Instance.LogInfo("Failed to execute Clipboard.ContainsText()", false);
            }

            return result;
        }

        public static string GetText()
        {
            // On failure the caller gets null rather than a string, which tells it apart from
            // empty clipboard text.
            string result = null;
            try
            {
                result = Clipboard.GetText();
            }
            catch
            {
                LogManager.Instance.LogInfo("Failed to execute Clipboard.GetText()", false);
            }

            return result;
        }

        public static void CopyText(string text)
        {
            // Null or empty text is ignored, so the clipboard keeps its previous content.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            try
            {
                // This seems to fail occasionally
                Clipboard.SetText(text);
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError($"Failed to copy the provided text: {e.Message} - {e.StackTrace}");
            }
        }
    }
}
