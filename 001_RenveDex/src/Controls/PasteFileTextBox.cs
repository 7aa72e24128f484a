using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace RenveDex.Controls
{
    /// <summary>
    /// Text box in which pasting one copied file sets FilePath (the attachment) instead of
    /// inserting text, as CustomRichTextBox does for the conversation input.
    /// </summary>
    public class PasteFileTextBox : TextBox
    {
        public static readonly DependencyProperty FilePathProperty = DependencyProperty.Register(nameof(FilePath), typeof(string), typeof(PasteFileTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public PasteFileTextBox()
        {
            DataObject.AddPastingHandler(this, OnPasting);
        }

        public string FilePath
        {
            get { return (string)GetValue(FilePathProperty); }
            set { SetValue(FilePathProperty, value); }
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            var files = e.DataObject.GetData(DataFormats.FileDrop) as string[];
            if (files != null && files.Length == 1)
            {
                if (File.Exists(files[0]))
                {
                    FilePath = files[0];
                }
                e.CancelCommand();
            }
        }
    }
}
