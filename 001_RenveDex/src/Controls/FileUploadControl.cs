/*
 * Holds an optional attachment path that is set through a file dialog or cleared, both offered as
 * commands for the control's template. Every change of FilePath raises the bubbling
 * FilePathChanged routed event from the property callback, so listeners hear of dialog picks,
 * clears and outside assignments alike. When a file is picked while the control is not visible, a
 * transfer event is also sent through the application's event manager.
 */
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using System.Windows;
using System.Windows.Input;

namespace RenveDex.Controls
{
    public class FileUploadControl : System.Windows.Controls.Control
    {
        public static readonly DependencyProperty FilePathProperty;
        public static readonly RoutedEvent FilePathChangedEvent;

        static FileUploadControl()
        {
            // The callback fires only when the value actually changes, so assigning the same path
            // again raises no event.
            FilePathProperty = DependencyProperty.Register(nameof(FilePath), typeof(string), typeof(FileUploadControl), new PropertyMetadata(null, OnFilePathChange));
            FilePathChangedEvent = System.Windows.EventManager.RegisterRoutedEvent(nameof(FilePathChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FileUploadControl));
            // Points the default style lookup at this type, so the control takes the theme style
            // keyed by FileUploadControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FileUploadControl), new FrameworkPropertyMetadata(typeof(FileUploadControl)));
        }

        public event RoutedEventHandler FilePathChanged
        {
            add { AddHandler(FilePathChangedEvent, value); }
            remove { RemoveHandler(FilePathChangedEvent, value); }
        }

        public string FilePath
        {
            get { return (string)GetValue(FilePathProperty); }
            set { SetValue(FilePathProperty, value); }
        }

        private ICommand _detachFileCommand;
        public ICommand DetachFileCommand
        {
            get
            {
                if (_detachFileCommand == null)
                {
                    // Created on first read and reused afterwards, so every binding gets the same
                    // command instance.
                    _detachFileCommand = new DelegateCommand(() => DeleteAttachedFile());
                }

                return _detachFileCommand;
            }
        }

        private ICommand _attachFileCommand;
        public ICommand AttachFileCommand
        {
            get
            {
                if (_attachFileCommand == null)
                {
                    _attachFileCommand = new DelegateCommand(() => AttachFile());
                }

                return _attachFileCommand;
            }
        }

        private void DeleteAttachedFile()
        {
            FilePath = null;
        }

        private void AttachFile()
        {
            var filePath = DialogHelper.Instance.ShowFileDialog();
            // A null or empty dialog result leaves the current path in place.
            if (!string.IsNullOrEmpty(filePath))
            {
                FilePath = filePath;

                //need trigger tranfer file request asap.
                if (!this.IsVisible)
                {
                    RenveDex.Managers.EventManager.Instance.Send(new TransferFilePatchEvent { FilePath = FilePath });
                }
            }
        }

        /// <summary>
        /// Carries no old or new value, so handlers read FilePath from the source.
        /// </summary>
        private static void OnFilePathChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FileUploadControl)d).RaiseEvent(new RoutedEventArgs(FilePathChangedEvent));
        }
    }
}
