/*
 * Rebuilds the block's inlines from the Markdown property every time that property changes. The
 * change callback clears the inlines, splits the text into lines with a LineBreak between each
 * pair, and turns a leading list marker into a bullet. It then passes each line to AddEmphasis,
 * which uses one shared regex to cut the line into plain, bold and italic runs. Nothing is kept
 * between changes; the inlines are the only state.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// A text block that shows its Markdown text: one line a line break, **bold**, *italic* or _italic_,
    /// and a "- " or "* " list item as a bullet. Other Markdown is shown as it is written.
    /// </summary>
    public class MarkdownTextBlock : TextBlock
    {
        /// <summary>
        /// AffectsMeasure makes layout measure the block again after its inlines are rebuilt; the
        /// null default leaves the block empty.
        /// </summary>
        public static readonly DependencyProperty MarkdownProperty = DependencyProperty.Register(
            nameof(Markdown), typeof(string), typeof(MarkdownTextBlock),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, OnMarkdownChanged));

        /// <summary>
        /// The alternatives are tried left to right, so "**x**" matches as bold before single-star
        /// italic can claim its first star. The lazy groups stop at the nearest closing marker, and
        /// each group needs at least one character, so "****" or "__" is left as plain text.
        /// </summary>
        private static readonly Regex EmphasisPattern = new Regex(@"\*\*(.+?)\*\*|\*(.+?)\*|_(.+?)_");

        public MarkdownTextBlock()
        {
            TextWrapping = TextWrapping.Wrap;
        }

        public string Markdown
        {
            get => (string)GetValue(MarkdownProperty);
            set => SetValue(MarkdownProperty, value);
        }

        private static void OnMarkdownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = (MarkdownTextBlock)d;
            // The inlines are cleared before the null check, so setting null or empty blanks the
            // block instead of leaving the old text.
            textBlock.Inlines.Clear();
            string markdown = (string)e.NewValue;
            if (string.IsNullOrEmpty(markdown))
            {
                return;
            }

            // "\r\n" is folded first so Windows line ends leave no trailing '\r' in the runs; a
            // lone '\r' is not a break. Example: "a\r\nb" gives ["a", "b"].
            string[] lines = markdown.Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                // Breaks go only between lines, so n lines give n-1 LineBreaks; a trailing newline
                // yields an empty last line and therefore one trailing break.
                if (i > 0)
                {
                    textBlock.Inlines.Add(new LineBreak());
                }

                string line = lines[i];
                string trimmed = line.TrimStart();
                // Leading whitespace is dropped only for list items: "  - x" becomes "• x", losing
                // its indent, while other lines keep theirs. "-" alone or "-x" is not a list item.
                if (trimmed.StartsWith("- ") || trimmed.StartsWith("* "))
                {
                    line = "\u2022 " + trimmed.Substring(2);
                }

                AddEmphasis(textBlock.Inlines, line);
            }
        }

        /// <summary>
        /// Walks the matches in order and emits the text between them as plain runs, so every
        /// character except the markers is kept. Example: "a **b** c" gives Run "a ", Bold "b", Run
        /// " c".
        /// </summary>
        private static void AddEmphasis(InlineCollection inlines, string line)
        {
            int position = 0;
            foreach (Match match in EmphasisPattern.Matches(line))
            {
                if (match.Index > position)
                {
                    inlines.Add(new Run(line.Substring(position, match.Index - position)));
                }

                if (match.Groups[1].Success)
                {
                    inlines.Add(new Bold(new Run(match.Groups[1].Value)));
                }
                else
                {
                    // Group 2 is the *italic* form and group 3 the _italic_ form; one of them
                    // succeeded because group 1 did not.
                    inlines.Add(new Italic(new Run(match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value)));
                }

                // Moving past the closing marker makes the next plain gap start right after it.
                position = match.Index + match.Length;
            }

            if (position < line.Length)
            {
                inlines.Add(new Run(line.Substring(position)));
            }
        }
    }
}
