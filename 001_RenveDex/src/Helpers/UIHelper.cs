/*
 * Holds the chat font sizes that views bind to and lets the user step them through six preset
 * scales. A static scale position, loaded from and saved to app settings, indexes five size
 * tables. Changing it saves the position and then, through UIRunner, runs FontSizeUpdated, which
 * sets the string properties and raises PropertyChanged for each. Initialize must run first,
 * because Instance stays null and no sizes are published until it does.
 */
using System;
using System.ComponentModel;

namespace RenveDex.Helpers
{
    public class UIHelper : INotifyPropertyChanged
    {
        private static UIHelper _instance;
        private string _composeWindowFontSize;
        private string _messageFontSize;
        private string _messageTimeStamp;
        private string _messageDateStamp;
        private string _messageReadReceipts;

        public const string ComposeWindowFontSizeName = "ComposeWindowFontSize",
                            MessageFontSizeName = "MessageFontSize",
                            MessageTimeStampName = "MessageTimeStamp",
                            MessageDateStampName = "MessageDateStamp",
                            MessageReadReceiptsName = "MessageReadReceipts";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Valid positions are 0 to 5, one per entry in each scale table; 2 is the default.
        /// </summary>
        private static int MAX_SCALE_POS = 5, MIN_SCALE_POS = 0, DEFAULT_SCALE_POS = 2;
        /// <summary>
        /// Read once from settings at type initialization; later changes live here and are written
        /// back by SaveScale.
        /// </summary>
        private static uint _fontScalePos = (uint)Managers.ConfigManager.AppSettings.FontScalePos;
        private Action FontSizeUpdateAction;
        /// <summary>
        /// Each table is indexed by _fontScalePos. At the default position 2, messages use 12 and
        /// timestamps 9; one step up gives 16 and 11.
        /// </summary>
        private static double[] _messageTimeScale = { 8.0, 8.0, 9.0, 11.0, 14.0, 18.0 },
                                _messageDateScale = { 8.0, 10.0, 12.0, 16.0, 20.0, 24.0 },
                                _messageFontScale = { 8.0, 10.0, 12.0, 16.0, 20.0, 24.0 },
                                _messageReadScale = { 8.0, 8.0, 9.0, 11.0, 14.0, 18.0 },
                                _composeFontScale = { 8.0, 10.0, 12.0, 16.0, 20.0, 24.0 };

        public static UIHelper Instance { get { return _instance; } }
        public string ComposeWindowFontSize { get { return _composeWindowFontSize; } set { _composeWindowFontSize = value; OnPropertyChanged(ComposeWindowFontSizeName); } }
        public string MessageFontSize { get { return _messageFontSize; } set { _messageFontSize = value; OnPropertyChanged(MessageFontSizeName); } }
        public string MessageTimeStamp { get { return _messageTimeStamp; } set { _messageTimeStamp = value; OnPropertyChanged(MessageTimeStampName); } }
        public string MessageDateStamp { get { return _messageDateStamp; } set { _messageDateStamp = value; OnPropertyChanged(MessageDateStampName); } }
        public string MessageReadReceipts { get { return _messageReadReceipts; } set { _messageReadReceipts = value; OnPropertyChanged(MessageReadReceiptsName); } }

        private UIHelper()
        {
            FontSizeUpdateAction = FontSizeUpdated;
        }

        private static void SetFontSizes()
        {
            if (_instance != null && _instance.FontSizeUpdateAction != null)
            {
                // The update goes through UIRunner.Instance.Invoke; before Initialize there is no
                // instance, so this does nothing even though scale changes are still saved.
                UIRunner.Instance.Invoke(_instance.FontSizeUpdateAction);
            }
        }

        public static void IncreaseFontScale()
        {
            // At the upper bound nothing is changed or saved, but the sizes are still republished.
            if (_fontScalePos < MAX_SCALE_POS)
            {
                _fontScalePos++;
                SaveScale();
            }

            SetFontSizes();
        }

        public static void DecreaseFontScale()
        {
            if (_fontScalePos > MIN_SCALE_POS)
            {
                _fontScalePos--;
                SaveScale();
            }

            SetFontSizes();
        }

        public static void ResetScale()
        {
            // Reset always saves, even when the position is already 2.
            _fontScalePos = (uint)DEFAULT_SCALE_POS;
            SaveScale();
            SetFontSizes();
        }

        public static void SaveScale()
        {
            Managers.ConfigManager.AppSettings.FontScalePos = (int)_fontScalePos;
            Managers.ConfigManager.Save();
        }

        public static void Initialize()
        {
            if (_instance == null)
            {
                _instance = new UIHelper();
                SetFontSizes();
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged == null || string.IsNullOrEmpty(propertyName))
                return;
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void FontSizeUpdated()
        {
            // Sizes are stored as strings from double.ToString, so 12.0 becomes "12"; each setter
            // raises its own PropertyChanged.
            MessageFontSize = _messageFontScale[_fontScalePos].ToString();
            MessageTimeStamp = _messageTimeScale[_fontScalePos].ToString();
            MessageDateStamp = _messageDateScale[_fontScalePos].ToString();
            MessageReadReceipts = _messageReadScale[_fontScalePos].ToString();
            ComposeWindowFontSize = _composeFontScale[_fontScalePos].ToString();
        }
    }
}
