/*
 * Lets the user drag-select text across several TextBlocks inside an element and copy it. A press
 * clears the old selection and anchors a BlockSelection in the TextBlock under the pointer. Moving
 * within that block stretches its range; moving into another TextBlock fills the previous one to
 * its edge in the drag direction and anchors a new one. Each BlockSelection paints its TextRange
 * with a shared half-transparent brush and restores the block's background and bindings when
 * cleared. Copy joins the text of each block, one per line, in reading order, and SelectAllCommand
 * selects every TextBlock in the visual tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using RenveDex.Helpers;

namespace RenveDex.Behaviors {
    public class SelectionBehavior : Behavior<FrameworkElement> {
        /// <summary>
        /// Attached string set on a TextBlock; when it is non-empty, that block copies as this
        /// string instead of its selected text.
        /// </summary>
        public static readonly DependencyProperty SelectionFormatProperty = DependencyProperty.RegisterAttached("SelectionFormat", typeof(string), typeof(SelectionBehavior));

        static public string GetSelectionFormat(FrameworkElement element) {
            if (element == null) {
                return null;
            }
            return element.GetValue(SelectionFormatProperty) as string;
        }

        static public void SetSelectionFormat(FrameworkElement element, string selectionFormat) {
            if (element == null) {
                return;
            }
            element.SetValue(SelectionFormatProperty, selectionFormat);
        }

        /// <summary>
        /// Only read by the SelectionBrush getter; the highlights themselves use the static brush
        /// in BlockSelection.
        /// </summary>
        private SolidColorBrush _selectionBrush = Brushes.LightSteelBlue;
        /// <summary>
        /// Blocks in the order the drag reached them; CopySelectedRange relies on this order.
        /// </summary>
        private readonly List<BlockSelection> _blockSelections = new List<BlockSelection>();
        private bool _isSelectionActive;
        /// <summary>
        /// Start and end are relative to the associated element and decide SelectionDirection.
        /// </summary>
        private Point _selectionStart;
        private Point _selectionEnd;
        private CommandBinding _appCopyCommandBinding;


        public SolidColorBrush SelectionBrush {
            get { return this._selectionBrush; }
            // Replaces the brush shared by every BlockSelection, so later highlights in all
            // behaviors use the new color, while text already painted keeps the old brush.
            set {
                this._selectionBrush = value;
                if (value != null) {
                    BlockSelection.UpdateSelectionBrush(value.Color);
                }
            }
        }

        public LogicalDirection SelectionDirection { get { return GetDirection(_selectionStart, _selectionEnd); } }

        /// <summary>
        /// Each get returns a new command; its parameter is the element that carries the behavior,
        /// found through Interaction.GetBehaviors, and a null parameter or an element without the
        /// behavior does nothing.
        /// </summary>
        public static ICommand SelectAllCommand {
            get {
                return new DelegateCommandWithParam<Visual>(target => {
                    var selectionBehavior = target == null ? null : Interaction.GetBehaviors(target).OfType<SelectionBehavior>().FirstOrDefault();
                    if (selectionBehavior == null) {
                        return;
                    }
                    // Clearing first makes select-all replace any drag selection instead of adding
                    // to it.
                    selectionBehavior.ClearSelection();
                    selectionBehavior.SelectText(target);
                }, null);
            }
        }

        public static ICommand CopySelectedCommand {
            get {
                return new DelegateCommandWithParam<FrameworkElement>(target => {
                    var selectionBehavior = target == null ? null : Interaction.GetBehaviors(target).OfType<SelectionBehavior>().FirstOrDefault();
                    if (selectionBehavior == null) {
                        return;
                    }
                    selectionBehavior.CopySelectedRange();
                }, null);
            }
        }

        protected override void OnAttached() {
            base.OnAttached();
            this.AssociatedObject.Cursor = Cursors.IBeam;

            // PreviewMouseDown tunnels down before child elements see the press, so a drag can
            // begin even over children that handle the mouse.
            this.AssociatedObject.PreviewMouseDown += this.OnMouseDown;
            this.AssociatedObject.MouseUp += this.OnMouseUp;
            this.AssociatedObject.MouseMove += this.OnMouseMove;
            this.AssociatedObject.DataContextChanged += this.OnContextChanged;

            // Lets ApplicationCommands.Copy, such as Ctrl+C routed through the element, copy the
            // selection; CanCopyMessage decides whether the command is enabled.
            this._appCopyCommandBinding = new CommandBinding(ApplicationCommands.Copy, this.MessageCopyRequested, this.CanCopyMessage);
            this.AssociatedObject.CommandBindings.Add(this._appCopyCommandBinding);
        }

        protected override void OnDetaching() {
            this.AssociatedObject.PreviewMouseDown -= this.OnMouseDown;
            this.AssociatedObject.MouseUp -= this.OnMouseUp;
            this.AssociatedObject.MouseMove -= this.OnMouseMove;
            this.AssociatedObject.DataContextChanged -= this.OnContextChanged;
            if (this._appCopyCommandBinding != null) {
                this.AssociatedObject.CommandBindings.Remove(this._appCopyCommandBinding);
            }

            base.OnDetaching();
        }

        #region private methods

        private void ClearSelection() {
            foreach (var block in this._blockSelections) {
                block.ClearSelection();
            }

            this._blockSelections.Clear();
            // Resetting both points to (0,0) makes SelectionDirection Forward until a new drag
            // sets them.
            this._selectionStart = this._selectionEnd = default(Point);
        }

        private LogicalDirection GetDirection(Point A, Point B) {
            // Compares the sum of the X and Y moves with zero. Example: from (100,50) to (40,80)
            // the sum is -60 + 30 = -30, so Backward; no movement counts as Forward.
            return B.X - A.X + (B.Y - A.Y) >= 0 ? LogicalDirection.Forward : LogicalDirection.Backward;
        }

        /// <summary>
        /// Resolves a hit-test source, either a TextBlock or an Inline inside one, to the TextBlock
        /// that owns it; if that TextBlock sits in an InlineUIContainer, the outer TextBlock is
        /// returned instead, one level only.
        /// </summary>
        static TextBlock GetTextBlock(object relativeTo) {
            if (relativeTo == null) {
                return null;
            }
            Inline inlineRelativeTo = relativeTo as Inline;
            TextBlock parent = relativeTo as TextBlock;
            if (parent == null) {
                inlineRelativeTo = relativeTo as Inline;
                parent = inlineRelativeTo == null ? null : GetTextblockFromInline(inlineRelativeTo);
            }
            if (parent != null) {
                inlineRelativeTo = parent.Parent as InlineUIContainer;
                if (inlineRelativeTo != null) {
                    parent = GetTextblockFromInline(inlineRelativeTo);
                }
            }
            return parent;
        }

        /// <summary>
        /// Climbs through nested inlines recursively and returns null when the chain ends in
        /// something other than a TextBlock.
        /// </summary>
        static TextBlock GetTextblockFromInline(Inline child) {
            TextBlock target = null;
            if (child != null) {
                var parent = child.Parent;
                while (parent is Inline) {
                    return GetTextblockFromInline(parent as Inline);
                }
                target = parent as TextBlock;
            }
            return target;
        }

        /// <summary>
        /// Walks the visual tree depth-first and selects the full content of each TextBlock, adding
        /// blocks in tree order; it does not descend into a TextBlock it has found.
        /// </summary>
        void SelectText(Visual textPanel) {
            if (textPanel == null) {
                return;
            }
            var count = VisualTreeHelper.GetChildrenCount(textPanel);
            for (int i = 0; i < count; i++) {
                var element = VisualTreeHelper.GetChild(textPanel, i);
                var textBlock = element as TextBlock;
                if (textBlock == null) {
                    SelectText(element as Visual);
                }
                else {
                    var start = textBlock.ContentStart;
                    var end = textBlock.ContentEnd;
                    var blockSelection = new BlockSelection(textBlock, start);
                    this._blockSelections.Add(blockSelection);
                    blockSelection.Select(start, end);
                }
            }
        }

        static string GetInlineText(Inline parentInline) {
            if (parentInline == null) {
                return string.Empty;
            }
            Run run = parentInline as Run;
            if (run != null) {
                return run.Text;
            }
            Span span = parentInline as Span;
            if (span != null) {
                StringBuilder sb = new StringBuilder();
                foreach (var inline in span.Inlines) {
                    sb.Append(GetInlineText(inline));
                }
                return sb.ToString();
            }
            return string.Empty;
        }

        void CopySelectedRange() {
            var text = new StringBuilder();

            // Blocks are stored in drag order, so a backward drag lists them last-to-first, and
            // walking the list in reverse restores reading order; each block's text ends with a
            // line break.
            if (SelectionDirection == LogicalDirection.Forward) {
                for (int i = 0; i < this._blockSelections.Count; i++) {
                    text.AppendLine(this._blockSelections[i].GetSelectedText());
                }
            }
            else {
                for (int i = this._blockSelections.Count - 1; i > -1; i--) {
                    text.AppendLine(this._blockSelections[i].GetSelectedText());
                }
            }
            // With no blocks nothing reaches the clipboard, since any block adds at least a line
            // break.
            if (text.Length > 0) {
                ClipboardHelper.CopyText(text.ToString());
            }
        }
        #endregion

        #region event hanlding

        void OnMouseDown(object sender, MouseButtonEventArgs e) {
            // A right-button press leaves the current selection and the drag state untouched.
            if (e.RightButton == MouseButtonState.Pressed) {
                return;
            }
            this.ClearSelection();
            this._isSelectionActive = true;
            this._selectionStart = e.GetPosition(this.AssociatedObject);

            var textBlock = GetTextBlock(e.OriginalSource);
            if (textBlock != null) {
                var pressed = e.GetPosition(textBlock);
                // Snapping to the nearest character gives a position even when the press falls
                // between characters; the block starts unhighlighted and only gets a range once
                // the pointer moves.
                var startPoint = textBlock.GetPositionFromPoint(pressed, true);
                var blockSelection = new BlockSelection(textBlock, startPoint);
                this._blockSelections.Add(blockSelection);
            }
        }

        void OnMouseUp(object sender, MouseButtonEventArgs e) {
            this._selectionEnd = e.GetPosition(this.AssociatedObject);
            this._isSelectionActive = false;
        }

        void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Moves without a left press that began on the element, or made after the button was
            // released, change nothing.
            if (!this._isSelectionActive || e.LeftButton == MouseButtonState.Released) {
                return;
            }
            this._selectionEnd = e.GetPosition(this.AssociatedObject);
            var textBlock = GetTextBlock(e.OriginalSource);
            if (textBlock == null) {
                return;
            }
            var inBlockPosition = e.GetPosition(textBlock);
            var startPosition = textBlock.GetPositionFromPoint(inBlockPosition, true);
            var lastBlock = this._blockSelections.LastOrDefault();
            BlockSelection selection = null;

            // The press was outside any TextBlock, so the first block the drag reaches becomes the
            // anchor here.
            if (lastBlock == null) {
                selection = new BlockSelection(textBlock, startPosition);
                this._blockSelections.Add(selection);
                return;
            }
            // Still in the block where the last selection started, so that block's range is
            // stretched from its anchor to the pointer.
            if (lastBlock.IsInSameBlock(startPosition)) {
                lastBlock.SelectTo(startPosition);
                return;
            }

            // Entering another TextBlock: the previous block is filled to its end when Forward or
            // its start when Backward, and the new block is anchored at the edge the drag came in
            // through, then selected up to the pointer.
            var blockStart = this.SelectionDirection == LogicalDirection.Forward ? textBlock.ContentStart : textBlock.ContentEnd;
            selection = new BlockSelection(textBlock, blockStart);
            lastBlock.SelectToEnd(this.SelectionDirection);

            this._blockSelections.Add(selection);
            selection.SelectTo(startPosition);
        }

        void OnContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // A new DataContext can change the text in the blocks, so the old highlights and
            // ranges are dropped.
            this.ClearSelection();
        }

        void CanCopyMessage(object sender, CanExecuteRoutedEventArgs e) {
            // Counts blocks, not selected characters, so a block created by a press with no drag
            // already enables Copy.
            e.CanExecute = this._blockSelections.Count > 0;
        }

        void MessageCopyRequested(object sender, ExecutedRoutedEventArgs e) {
            this.CopySelectedRange();
        }
        #endregion
    }

    /// <summary>
    /// Selection within one TextBlock: an anchor position, an optional TextRange painted with the
    /// shared highlight brush, and the block's default background and Text/Background bindings,
    /// captured at creation and restored on clear.
    /// </summary>
    public class BlockSelection {
        private static Brush _selectionBrush;
        /// <summary>
        /// Applied through TextRange.ApplyPropertyValue to paint the selected text.
        /// </summary>
        private static readonly DependencyProperty _backgroundProperty = TextBlock.BackgroundProperty;
        private static readonly DependencyProperty _textProperty = TextBlock.TextProperty;

        private readonly TextBlock _target;
        private readonly TextPointer _startPosition;
        private TextRange _selectionRange;

        private BindingBase _textBinding;
        private BindingBase _backgroundBinding;
        private Brush _defaultBrush;

        static BlockSelection() {
            UpdateSelectionBrush(Colors.LightSteelBlue);
        }

        /// <summary>
        /// startPosition must not be null; its document bounds become BlockStart and BlockEnd, the
        /// targets of SelectToEnd.
        /// </summary>
        public BlockSelection(TextBlock target, TextPointer startPosition) {
            this._target = target;
            this._startPosition = startPosition;
            this.BlockStart = startPosition.DocumentStart;
            this.BlockEnd = startPosition.DocumentEnd;
            SetTargetDefaultStyles();
        }

        public TextPointer BlockStart { get; private set; }

        public TextPointer BlockEnd { get; private set; }

        public TextPointer StartPosition {
            get { return this._startPosition; }
        }
        public String SelectionFormat { get; private set; }

        /// <summary>
        /// Paints the range and any nested TextBlocks back with the background captured at
        /// creation; an empty or missing range is skipped.
        /// </summary>
        void ClearHighlight(TextRange textRange) {
            if (textRange == null || textRange.IsEmpty) {
                return;
            }
            textRange.ApplyPropertyValue(_backgroundProperty, this._defaultBrush);
            HighlightInlineBlocks(this._defaultBrush, textRange.Start, textRange.End);
        }

        void Highlight(TextRange textRange) {
            if (textRange == null || textRange.IsEmpty) {
                return;
            }
            textRange.ApplyPropertyValue(_backgroundProperty, _selectionBrush);
            HighlightInlineBlocks(_selectionBrush, textRange.Start, textRange.End);
        }


        /// <summary>
        /// Collects text by stepping through context positions until end. A run contributes its
        /// text cut to the symbols left before end, so a run "Hello world" with end 5 symbols away
        /// gives "Hello"; at the start of an InlineUIContainer the hosted TextBlock's whole Text is
        /// added.
        /// </summary>
        string GetTextBetween(TextPointer start, TextPointer end) {
            if (start == null || end == null) {
                return string.Empty;
            }

            var selectionText = new StringBuilder();
            for (TextPointer current = start; current != null; current = current.GetNextContextPosition(LogicalDirection.Forward)) {
                if (current.CompareTo(end) >= 0) {
                    break;
                }

                string text;

                var inlineUIContainer = current.Parent as InlineUIContainer;
                if (inlineUIContainer != null && current.CompareTo(inlineUIContainer.ContentStart) == 0) {
                    text = GetInlineText(inlineUIContainer);
                }
                else {
                    text = current.GetTextInRun(LogicalDirection.Forward);
                    int remaining = current.GetOffsetToPosition(end);
                    if (text.Length > remaining) {
                        text = text.Substring(0, remaining);
                    }
                }

                selectionText.Append(text);
            }

            return selectionText.ToString();
        }

        string GetInlineText(InlineUIContainer inlineContainer)
        {
            if (inlineContainer == null)
            {
                return string.Empty;
            }

            // Only a TextBlock child contributes text; any other hosted element yields an empty
            // string.
            var textBlock = inlineContainer.Child as TextBlock;

            if (textBlock != null)
                return textBlock.Text;

            return string.Empty;
        }

        /// <summary>
        /// A TextBlock hosted in an InlineUIContainer is a UI element, not text in the range, so
        /// its inlines get the brush here; the same container is met at several positions and is
        /// painted again each time.
        /// </summary>
        void HighlightInlineBlocks(Brush highlightBrush, TextPointer start, TextPointer end)
        {
            if (highlightBrush == null || start == null || end == null) {
                return;
            }

            for (TextPointer current = start; current != null; current = current.GetNextContextPosition(LogicalDirection.Forward)) {
                if (current.CompareTo(end) >= 0) {
                    break;
                }
                var uContainer = current.Parent as InlineUIContainer;
                if (uContainer != null && uContainer.Child is TextBlock) {
                    var child = uContainer.Child as TextBlock;
                    foreach (var inline in child.Inlines) {
                        inline.Background = highlightBrush;
                    }
                }
            }
        }

        void SetTargetDefaultStyles() {
            // A missing background is stored as Transparent, so ClearHighlight always has a brush
            // to restore, since HighlightInlineBlocks ignores a null brush.
            this._defaultBrush = this._target.Background == null ? Brushes.Transparent : this._target.Background;
            this.SelectionFormat = SelectionBehavior.GetSelectionFormat(this._target);
            // Bindings are read once here, before any highlight is applied, and ClearSelection
            // puts them back.
            this._textBinding = BindingOperations.GetBindingBase(this._target, _textProperty);
            this._backgroundBinding = BindingOperations.GetBindingBase(this._target, _backgroundProperty);
        }

        public void Select(TextPointer start, TextPointer end) {
            // The first call creates the range; later calls first repaint the old range with the
            // default brush, so text dropped from a shrinking selection loses its highlight.
            if (this._selectionRange == null) {
                this._selectionRange = new TextRange(start, end);
            }
            else {
                ClearHighlight(this._selectionRange);
            }
            this._selectionRange.Select(start, end);
            Highlight(this._selectionRange);
        }

        public void ClearSelection() {
            if (this._selectionRange == null) {
                return;
            }
            ClearHighlight(this._selectionRange);
            // A null range lets the next Select start a new one and makes SelectToEnd and
            // GetSelectedText treat the block as unselected.
            this._selectionRange = null;
            if (this._textBinding != null) {
                BindingOperations.SetBinding(this._target, _textProperty, this._textBinding);
            }
            if (this._backgroundBinding != null) {
                BindingOperations.SetBinding(this._target, _backgroundProperty, this._backgroundBinding);
            }
        }

        public bool IsInSameBlock(TextPointer position) {
            if (position == null) {
                return false;
            }
            // Two positions count as the same block when they share a text container.
            return this._startPosition.IsInSameDocument(position);
        }

        public void SelectTo(TextPointer position) {
            if (position == null) {
                return;
            }
            // Always anchored at the original start, so each call replaces the range rather than
            // extending it.
            this.Select(this._startPosition, position);
        }

        public void SelectToEnd(LogicalDirection direction = LogicalDirection.Forward) {
            // A block that was never selected, such as one made by a press and left at once, is
            // not filled.
            if (this._selectionRange == null) {
                return;
            }
            if (direction == LogicalDirection.Backward) {
                this.SelectTo(this.BlockStart);
            }
            else {
                this.SelectTo(this.BlockEnd);
            }
        }

        #region static methods

        public static void UpdateSelectionBrush(Color color) {
            // Half opacity keeps the text readable under the highlight; text already painted keeps
            // the brush it was painted with.
            _selectionBrush = new SolidColorBrush { Color = color, Opacity = 0.5 };
        }

        #endregion

        /// <summary>
        /// A non-empty SelectionFormat overrides the range entirely, even when nothing is selected;
        /// for example, a block whose format is "[image]" copies as "[image]".
        /// </summary>
        public String GetSelectedText() {
            // Block has custom string format
            if (!String.IsNullOrEmpty(this.SelectionFormat)) {
                return this.SelectionFormat;
            }
            if (this._selectionRange != null) {
                return GetTextBetween(this._selectionRange.Start, this._selectionRange.End);
            }
            return String.Empty;
        }
    }
}
