/*
 * Turns a TextSource into formatted inlines of the associated TextBlock. Parsing runs on a
 * background task. When predefined matches are present, the text is first split around mention
 * matches. Otherwise, or for the gaps between mentions, a recursive parser looks for links, then
 * for emoji in the gaps between links, then for code in the gaps between emoji, and adds unmatched
 * remnants as plain text. Each piece is queued to the UI thread through UIRunner in the order the
 * parser reaches it, and is dropped if a newer parse has started since. The attached LinkCommand
 * and LinkCommandParameter properties let a Run execute a command on left mouse down.
 */
using RenveDex.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace RenveDex.Behaviors
{
    // This behavior is used by AssociatedObject of type TextBlock for formatting display (a lot of customization),
    // it parses the text and adds the preset modifications to the right starting idx and length in text.
    public class TextFormatBehavior : Behavior<System.Windows.Controls.TextBlock>
    {
        /// <summary>
        /// Setting this property after attachment reparses through InlineSourceChanged; a value set
        /// before attachment is handled in OnAttached.
        /// </summary>
        public TextSource InlineSource
        {
            get { return (TextSource)GetValue(InlineSourceProperty); }
            set { SetValue(InlineSourceProperty, value); }
        }

        /// <summary>
        /// The styles are read when each inline is built on the UI thread, so changing one later
        /// does not restyle inlines already shown.
        /// </summary>
        public Style InlineLinkStyle
        {
            get { return GetValue(InlineLinkStyleProperty) as Style; }
            set { SetValue(InlineLinkStyleProperty, value); }
        }

        public Style InlineEmojiStyle
        {
            get { return GetValue(InlineEmojiStyleProperty) as Style; }
            set { SetValue(InlineEmojiStyleProperty, value); }
        }

        public Style InlineCustomMatchStyle
        {
            get { return GetValue(InlineCustomMatchStyleProperty) as Style; }
            set { SetValue(InlineCustomMatchStyleProperty, value); }
        }

        public Style InlineCodeStyle
        {
            get { return GetValue(InlineCodeStyleProperty) as Style; }
            set { SetValue(InlineCodeStyleProperty, value); }
        }

        /// <summary>
        /// The attached getter and setter ignore a null Run instead of throwing.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(Run))]
        public static ICommand GetLinkCommand(Run element)
        {
            if (element == null)
            {
                return null;
            }
            return element.GetValue(LinkCommandProperty) as ICommand;
        }

        [AttachedPropertyBrowsableForType(typeof(Run))]
        public static void SetLinkCommand(Run element, object updatedValue)
        {
            if (element == null)
            {
                return;
            }
            // Setting a non-null command hooks the Run's MouseLeftButtonDown through
            // LinkCommandChanged.
            element.SetValue(LinkCommandProperty, updatedValue);
        }

        [AttachedPropertyBrowsableForType(typeof(Run))]
        public static object GetLinkCommandParameter(Run element)
        {
            if (element == null)
            {
                return null;
            }
            return element.GetValue(LinkCommandParameterProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(Run))]
        public static void SetLinkCommandParameter(Run element, object updatedValue)
        {
            if (element == null)
            {
                return;
            }
            element.SetValue(LinkCommandParameterProperty, updatedValue);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // A value set before attaching saw no AssociatedObject in InlineSourceChanged, so the
            // first parse starts here.
            if (InlineSource.Text != null)
            {
                ParseTextAsync(InlineSource);
            }
        }

        /// <summary>
        /// Incremented on the UI thread for each parse; every queued inline compares its generation
        /// against it and is discarded when a newer parse has cleared the TextBlock.
        /// </summary>
        private int _parseGeneration;

        /// <summary>
        /// ThreadStatic lets the background thread remember which generation it is producing, so
        /// AddTextToInlines can capture it without the value being passed through every recursive
        /// call.
        /// </summary>
        [ThreadStatic]
        private static int _threadParseGeneration;

        private Task ParseTextAsync(TextSource textSource)
        {
            // Clearing happens synchronously before the task starts, so old content disappears
            // even when the new text is empty.
            AssociatedObject.Inlines.Clear();
            var generation = ++_parseGeneration;

            return Task.Factory.StartNew(() =>
            {
                // Set before any parsing on this thread, because a pool thread may still hold the
                // value from an earlier task.
                _threadParseGeneration = generation;
                var rawText = textSource.Text;
                var presetMatches = textSource.PredefinedMatches;
                if (string.IsNullOrEmpty(rawText))
                {
                    return;
                }

                // The order sets the nesting: only link gaps are searched for emoji and only emoji
                // gaps for code, so text inside a link is never formatted as emoji or code.
                var formats = new FormatType[] { FormatType.Link, FormatType.Emoji, FormatType.Code }; // in the correct set nested order

                // With predefined matches present, the mentions are placed first and the text
                // between them still goes through the link, emoji and code chain.
                if (presetMatches != null && presetMatches.Count > 0)
                {
                    ParseText(rawText, formats, presetMatches, FormatType.Mention);
                    return;
                }

                ParseText(rawText, formats);
            });
        }

        /// <summary>
        /// Walks the mention matches in offset order. Each gap before a match is parsed from format
        /// index 0, then the match itself is added, so locsSoFar always points just past the last
        /// emitted character. E.g. for 20 characters with a mention at offset 5 of length 6, it
        /// parses 0 to 5, adds the mention, then parses from 11 to the end.
        /// </summary>
        private void ParseText(string rawText, FormatType[] formats, IList existingMatches, FormatType matchFormat)
        {
            var locsSoFar = 0;
            var infoMatches = GetMatches(existingMatches, matchFormat);

            for (int i = 0; i < infoMatches.Count; i++)
            {
                var match = infoMatches.ElementAt(i).Value;

                // parse the text between current and the next match in normal format
                var textLength = match.Offset - locsSoFar;
                ParseText(rawText, formats, 0, locsSoFar, textLength);
                locsSoFar += textLength;

                // now parse the actual match, which is the text that is to be formatted
                AddTextToInlines(match);
                locsSoFar += match.Length;
            }

            // Takes care of the text after the last match
            ParseText(rawText, formats, 0, locsSoFar);
        }

        /// <summary>
        /// Recursive step: searches the slice of rawText starting at textStartIdx for
        /// formats[formatIdx], emits each hit, and hands every gap to the next format index; a null
        /// textLength means the slice runs to the end of rawText.
        /// </summary>
        private void ParseText(string rawText, FormatType[] formats, int formatIdx = 0, int textStartIdx = 0, int? textLength = null)
        {
            if (rawText == null || formatIdx < 0 || formats == null || formats.Length == 0)
            {
                return;
            }

            var charLengthSoFar = 0;
            var text = !textLength.HasValue ? rawText.Substring(textStartIdx) : rawText.Substring(textStartIdx, textLength.Value);
            // A formatIdx equal to formats.Length becomes None, the base case handled just below.
            var format = formatIdx >= formats.Length ? FormatType.None : formats[formatIdx];

            if (format == FormatType.None)
            {
                // end of the line - i.e. second last in the nested set (i.e. second statement before this one), one more check below in AddTextToInlines to finish
                // should only happen when a default (i.e. FormatType.None) format is hit

                AddTextToInlines(new ParsedText(text, -1, FormatType.None, null, null));
                return;
            }

            // Hit offsets are relative to the slice text rather than rawText, which is why
            // textStartIdx is added back when recursing.
            var infoMatches = GetMatches(text, format);

            var textIdx = 0;
            var textCopyLength = 0;

            for (int i = 0; i < infoMatches.Count; i++)
            {
                var parsedText = infoMatches.ElementAt(i).Value;

                textIdx = charLengthSoFar + textStartIdx; // use this for searching nested format hits
                // E.g. a slice starting at 10 with a link at offset 4 of length 8: the gap from 10
                // to 14 goes to emoji parsing, the link is added, and charLengthSoFar becomes 12.
                textCopyLength = parsedText.Offset - charLengthSoFar;
                ParseText(rawText, formats, formatIdx + 1, textIdx, textCopyLength);
                charLengthSoFar += textCopyLength;

                AddTextToInlines(parsedText);
                charLengthSoFar += parsedText.Length;
            }

            // The tail after the last hit, or the whole slice when nothing matched, also goes to
            // the next format; an empty gap is still passed down.
            textIdx = charLengthSoFar + textStartIdx;
            textCopyLength = text.Length - charLengthSoFar;
            ParseText(rawText, formats, formatIdx + 1, textIdx, textCopyLength);
        }

        /// <summary>
        /// Keyed by offset so hits come back sorted; a later hit at an offset already in the list
        /// is dropped, keeping the first one the detector reported.
        /// </summary>
        private SortedList<int, ParsedText> GetMatches(string originalText, FormatType format)
        {
            IList<ParsedText> results = null;
            var matches = new SortedList<int, ParsedText>();
            switch (format)
            {
                case FormatType.Link:
                    MessageDisplayHelper.HyperlinkNode.Detect(originalText, out results);
                    break;
                case FormatType.Emoji:
                    MessageDisplayHelper.EmojiNode.Detect(originalText, out results);
                    break;
                case FormatType.Code:
                    MessageDisplayHelper.CodeNode.Detect(originalText, out results);
                    break;
            }

            foreach (var result in results)
                if (!matches.ContainsKey(result.Offset))
                    matches.Add(result.Offset, result);
            return matches;
        }


        /// <summary>
        /// Mention variant: converts the predefined matches through ChatRoomMentionNode; unlike the
        /// string version it does not skip duplicate offsets, so a repeated offset makes
        /// SortedList.Add throw.
        /// </summary>
        private SortedList<int, ParsedText> GetMatches(IList textMatches, FormatType format)
        {
            IList<ParsedText> results = null;
            var matches = new SortedList<int, ParsedText>();
            if (format == FormatType.Mention)
            {
                MessageDisplayHelper.ChatRoomMentionNode.Detect(textMatches, out results);
            }

            foreach (var result in results) matches.Add(result.Offset, result);
            return matches;
        }

        /// <summary>
        /// Called on the parse thread but builds the inline on the UI thread; the generation is
        /// captured here because the ThreadStatic value would read differently on the UI thread.
        /// </summary>
        private void AddTextToInlines(ParsedText parsedText)
        {
            var generation = _threadParseGeneration;
            UIRunner.Instance.BeginInvoke(() =>
            {
                // A newer ParseTextAsync has cleared the inlines and bumped _parseGeneration, so
                // this piece belongs to discarded text.
                if (generation != _parseGeneration)
                {
                    return;
                }
                var matchType = parsedText.Format;
                switch (matchType)
                {
                    case FormatType.None: // start state - i.e. FormatType.None could be 1 of the 3 defined formatters, which because it is not the last one AND the first (index 0) - default
                        AssociatedObject.Inlines.Add(parsedText.Text); // remnant string that just gets placed
                        return;
                    case FormatType.Link: // See note below on FormatType.Emoji, minus the nesting structure
                        var linkRun = new Run() { Text = parsedText.Text };
                        // The ParsedText becomes the Run's DataContext, so the link style's
                        // bindings can reach the match.
                        linkRun.DataContext = parsedText;
                        linkRun.Style = InlineLinkStyle;
                        AssociatedObject.Inlines.Add(linkRun);
                        return;
                    case FormatType.Mention:
                        var textBlock = new System.Windows.Controls.TextBlock()
                        {
                            DataContext = parsedText,
                            Text = parsedText.Text,
                            Style = InlineCustomMatchStyle
                        };

                        // The mention TextBlock is wrapped in an InlineUIContainer inside a Span,
                        // which lets a UI element sit in the TextBlock's inline flow.
                        var run = new Run(string.Empty);
                        var span = new Span(run);
                        span.Inlines.Add(new InlineUIContainer(textBlock));
                        span.Inlines.Add(run);

                        AssociatedObject.Inlines.Add(span);

                        return;
                    case FormatType.Emoji: // This is not the last one though, but in the middle, so has nesting structure as a comparison below
                        // If building the emoji element throws, the raw matched text is added as
                        // plain text instead.
                        try
                        {
                            var emojiTextBlock = new System.Windows.Controls.TextBlock()
                            {
                                DataContext = parsedText,
                                Style = InlineEmojiStyle
                            };

                            var emojiRun = new Run(string.Empty);
                            var emojiSpan = new Span(emojiRun);
                            emojiSpan.Inlines.Add(new InlineUIContainer(emojiTextBlock));
                            emojiSpan.Inlines.Add(emojiRun);

                            AssociatedObject.Inlines.Add(emojiSpan);
                        }
                        catch (Exception)
                        {
                            AssociatedObject.Inlines.Add(parsedText.Text);
                        }
                        break;
                    case FormatType.Code:
                        var codeRun = new Run(parsedText.Text)
                        {
                            DataContext = parsedText,
                            Style = InlineCodeStyle
                        };
                        AssociatedObject.Inlines.Add(codeRun);
                        break;

                }
            });
        }

        /// <summary>
        /// Subscribes when a command is set and unsubscribes when it returns to null;
        /// OnRunMouseDown reads the current command when it runs.
        /// </summary>
        private static void LinkCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as Run;
            if (element == null)
            {
                return;
            }
            if (e.OldValue != null && e.NewValue == null)
            {
                element.MouseLeftButtonDown -= OnRunMouseDown;
            }
            else if (e.NewValue != null)
            {
                element.MouseLeftButtonDown += OnRunMouseDown;
            }
        }

        private static void InlineSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as TextFormatBehavior;
            if (behavior == null || behavior.AssociatedObject == null)
            {
                return;
            }
            // Each new source restarts parsing, which clears the current inlines and supersedes
            // any parse still running.
            behavior.ParseTextAsync((TextSource)e.NewValue);
        }

        private static void OnRunMouseDown(object sender, MouseButtonEventArgs e)
        {
            var run = sender as Run;
            if (run == null)
            {
                return;
            }
            // The command and parameter are read at click time, so later changes to them take
            // effect without rewiring.
            var command = GetLinkCommand(run);
            var commandParameter = GetLinkCommandParameter(run);
            if (command != null)
            {
                command.Execute(commandParameter);
            }
        }

        /// <summary>
        /// InlineSourceChanged is the only change callback among the instance properties; the style
        /// properties have none.
        /// </summary>
        public static readonly DependencyProperty InlineSourceProperty =
            DependencyProperty.Register("InlineSource", typeof(TextSource),
            typeof(TextFormatBehavior), new PropertyMetadata(InlineSourceChanged));

        public static readonly DependencyProperty InlineLinkStyleProperty =
            DependencyProperty.Register("InlineLinkStyle", typeof(Style), typeof(TextFormatBehavior));

        public static readonly DependencyProperty InlineEmojiStyleProperty
            = DependencyProperty.Register("InlineEmojiStyle", typeof(Style), typeof(TextFormatBehavior));

        public static readonly DependencyProperty InlineCustomMatchStyleProperty
            = DependencyProperty.Register("InlineCustomMatchStyle", typeof(Style), typeof(TextFormatBehavior));

        public static readonly DependencyProperty InlineCodeStyleProperty
            = DependencyProperty.Register("InlineCodeStyle", typeof(Style), typeof(TextFormatBehavior));

        /// <summary>
        /// Registered as attached properties meant for Run, so each inline run can carry its own
        /// command.
        /// </summary>
        public static readonly DependencyProperty LinkCommandProperty =
            DependencyProperty.RegisterAttached("LinkCommand", typeof(ICommand), typeof(TextFormatBehavior),
            new PropertyMetadata(null, LinkCommandChanged));

        public static readonly DependencyProperty LinkCommandParameterProperty =
            DependencyProperty.RegisterAttached("LinkCommandParameter", typeof(object), typeof(TextFormatBehavior));

        private ImageSourceConverter _imageConverter = new ImageSourceConverter();

    }
}
