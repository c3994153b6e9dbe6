using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace ProFit.Framework.Utils
{
    public static class MarkdownUtils
    {
        /// <summary>
        /// Uses Markdown's reference-style link pattern to create a URL that is safe for rendering in Markdown.
        /// </summary>
        /// <remarks>
        /// Inline-style links don't work well when the linked URL contains a colon, and produce incorrect output when used inside a presentation viewer.
        /// </remarks>
        /// <param name="url"></param>
        /// <param name="linkText"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static string BuildMarkdownReferenceStyleLink(string url, string linkText, string description)
        {
            // The escaped text is lowercased and spaces become hyphens to form the reference
            // label, so "My Link" gives label "my-link"; two links whose text escapes to the same
            // label will collide.
            string name = EscapeMarkdown(linkText).ToLowerInvariant().Replace(" ", "-");
            // Embedded double quotes are backslash-escaped so they cannot close the quoted title
            // early; a blank description adds no title at all.
            string hoverText = string.IsNullOrWhiteSpace(description) ? "" : $" \"{description.Replace(@"""", @"\""")}\"";

            // The blank line keeps the link definition apart from the link text so it parses as a
            // reference definition rather than inline text.
            return $"[{EscapeMarkdown(linkText)}][{name}]\n\n[{name}]: {url}{hoverText}";
        }

        public static string EscapeMarkdown(this string input)
        {
            // Null and empty input are returned as they are, so callers may get null back.
            if (string.IsNullOrEmpty(input))
                return input;

            // handle reverse slashes
            input = input.Replace(@"\", @"\\");
            
            // handle '#' , '-', '+', indent code, numbered lists, blockquote
            input = Regex.Replace(input, @"(?m)(^\s*)([-+#>])", @"$1\$2");
            // Only a dot that follows leading digits at the start of a line is escaped, so "1.
            // item" is not turned into a numbered list.
            input = Regex.Replace(input, @"(?m)(^\s*(\d+))\.", @"$1\.");

            // embedded images - escape the '!'
            input = Regex.Replace(input, @"!(?=\[)", @"\!", RegexOptions.Multiline);

            // strikethrough - ~~some text~~
            input = Regex.Replace(input, @"~{2,}", m => string.Concat(m.Value.Select(c => @"\" + c)), RegexOptions.Multiline);

            /* Other:
             * - For headings/titles (lines containing only '=' or '-' following a line of text), simply avoided this, there is too much incorrectly escaped otherwise.
             * Alternatively can replace '-' with '&#8259;'
             * - Ignored HTML-specific tokens like '<' and '>'
            */
            // symbols/special symbols/strings that can wrap text and need to be escaped - *, _, [], (), {}
            input = Regex.Replace(input, @"([`*_{}\[\]()])", @"\$1");
            // Each tab becomes four non-breaking spaces so a leading tab cannot start an indented
            // code block.
            input = Regex.Replace(input, @"\t", "&nbsp;&nbsp;&nbsp;&nbsp;");

            // avoid making new paragraphs
            return input.Replace(Environment.NewLine, @"  " + Environment.NewLine);
        }

        /// <summary>
        /// Appends plain text escaped for Markdown, its line breaks kept.
        /// </summary>
        public static System.Text.StringBuilder AppendMarkdown(this System.Text.StringBuilder builder, string text)
        {
            return builder.Append(text.EscapeMarkdown());
        }

        /// <summary>
        /// Appends plain text escaped for Markdown, then a Markdown line break.
        /// </summary>
        public static System.Text.StringBuilder AppendLineMarkdown(this System.Text.StringBuilder builder, string text)
        {
            return builder.AppendMarkdown(text).Append(@"  " + Environment.NewLine);
        }
    }
}
