/*
 * Caps a multi-line comments text box at a fixed number of lines in two ways. Key presses are
 * swallowed once the box already holds more lines than the limit. After any text change, trailing
 * characters are removed one at a time until the line count fits again. The caret is kept where it
 * was, or moved to the new end of the text if that is shorter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.FittingSummary
{
    public partial class FittingSummaryCommentsView : UserControl
    {
        private double maxCommentsLines = 30;

        public FittingSummaryCommentsView()
        {
            InitializeComponent();
        }

        private void CommentsBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // The check is strictly greater than the limit, so keys still get through at exactly
            // 30 lines. Any overflow they cause is trimmed by the text-changed handler.
            if (Comments.LineCount > maxCommentsLines)
            {
                e.Handled = true;
            }

        }

        private void Comments_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var index = Comments.CaretIndex;
            // The handler detaches itself so that the Text assignments in the loop do not re-enter
            // it. It is attached again after trimming.
            Comments.TextChanged -= Comments_OnTextChanged;
            Cursor = Cursors.Wait;
            try
            {
                while (Comments.LineCount > maxCommentsLines)
                {
                    // Each pass drops one trailing character, so a long paste over the limit is
                    // trimmed one character per pass. The wait cursor covers the whole loop.
                    Comments.Text = Comments.Text.Substring(0, Comments.Text.Length - 1);
                    // The caret goes back to its old index, clamped to the shortened text length.
                    Comments.CaretIndex = Math.Min(index, Comments.Text.Length);
                }
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
            Comments.TextChanged += Comments_OnTextChanged;
        }
    }
}
