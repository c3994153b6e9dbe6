/*
 * Wraps a TextWriter and prefixes each non-empty line with the indent string repeated Indent
 * times. Write splits text on any newline style and sends each break through WriteLine, which sets
 * _atLineStart so that the next text gets indented. Regions from EnterIndentedRegion optionally
 * write an opening line and raise Indent by one. On Dispose they lower Indent and write the
 * closing line, so they are meant to be nested in using blocks and disposed in reverse order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRINOZO.Common.Extensions.System
{
    public class IndentedMultilineTextWriter
    {
        private readonly string _indentString;
        private readonly TextWriter _textWriter;

        private int _indentLevel;
        public int Indent
        {
            get => _indentLevel;
            // Negative values clamp to 0, so an unbalanced decrement never yields a negative
            // level.
            set => _indentLevel = Math.Max(0, value);
        }

        /// <summary>
        /// Starts true so the very first text written is indented.
        /// </summary>
        private bool _atLineStart = true;

        public IndentedMultilineTextWriter(TextWriter textWriter, string indentString = "\t")
        {
            textWriter.ThrowIfNull(nameof(textWriter));
            indentString.ThrowIfNull(nameof(indentString));
            _textWriter = textWriter;
            _indentString = indentString;
        }

        public void Write(string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // Formatting (tabbing) must be done differently with embedded newlines
            WriteCore(value);
        }

        public void WriteLine()
        {
            // The break uses the underlying writer's NewLine, whatever newline style the input
            // text had.
            _textWriter.WriteLine();
            _atLineStart = true;
        }

        public void WriteLine(string? value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                Write(value);
            }

            WriteLine();
        }

        public IDisposable EnterIndentedRegion()
        {
            return EnterIndentedRegion(IndentKind.None);
        }

        public IDisposable EnterIndentedRegion(IndentKind kind)
        {
            var (open, close) = GetBrackets(kind);
            return new Region(this, openString: open, closeString: close);
        }

        public IDisposable EnterIndentedRegion(string open, string close)
        {
            return new Region(this, openString: open, closeString: close);
        }

        private void WriteCore(string text)
        {
            var isFirst = true;
            // Example: "a\nb" at Indent 1 with a tab writes "\ta", a newline, then "\tb". A
            // trailing "\n" yields an empty last piece, which still ends the line.
            foreach (var line in EnumerateLines(text))
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    WriteLine();
                }

                // Empty pieces get no indent, so blank lines carry no trailing whitespace.
                if (!string.IsNullOrEmpty(line))
                {
                    WriteIndentIfNeeded();
                    _textWriter.Write(line);
                }
            }
        }

        private static IEnumerable<string> EnumerateLines(string? text)
        {
            return text?.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None) ?? Enumerable.Empty<string>();
        }

        private void WriteIndentIfNeeded()
        {
            // The indent is written once per line; later Writes on the same line append without
            // it.
            if (_atLineStart && _indentLevel > 0)
            {
                for (var i = 0; i < _indentLevel; i++)
                {
                    _textWriter.Write(_indentString);
                }

                _atLineStart = false;
            }
        }

        public override string ToString()
        {
            // For a StringWriter, this returns the accumulated text.
            return _textWriter.ToString();
        }

        private static (string? Open, string? Close) GetBrackets(IndentKind kind)
        {
            return kind switch
            {
                IndentKind.Curly => ("{", "}"),
                IndentKind.Parentheses => ("(", ")"),
                IndentKind.Square => ("[", "]"),
                IndentKind.Angle => ("<", ">"),
                IndentKind.None => (null, null),
                _ => throw new ArgumentOutOfRangeException(nameof(kind)),
            };
        }

        private class Region : IDisposable
        {
            private readonly IndentedMultilineTextWriter _indentedMultilineTextWriter;
            private readonly string? _closeString;
            private bool _disposed;

            internal Region(IndentedMultilineTextWriter indentedMultilineTextWriter, string? openString = null, string? closeString = null)
            {
                indentedMultilineTextWriter.ThrowIfNull(nameof(indentedMultilineTextWriter));
                _indentedMultilineTextWriter = indentedMultilineTextWriter;
                _closeString = closeString;

                if (!string.IsNullOrEmpty(openString))
                {
                    _indentedMultilineTextWriter.WriteLine(openString);
                }

                // The opening text is written before Indent rises, so it sits at the outer level
                // and the body one level deeper.
                _indentedMultilineTextWriter.Indent++;
            }

            public void Dispose()
            {
                if (_disposed)
                {
                    // A second Dispose throws rather than lowering the indent twice.
                    throw new ObjectDisposedException(nameof(Region));
                }

                // Indent is lowered before the closing text, so it lines up with the opening text.
                _indentedMultilineTextWriter.Indent--;

                if (!string.IsNullOrEmpty(_closeString))
                {
                    _indentedMultilineTextWriter.WriteLine(_closeString);
                }

                _disposed = true;
            }
        }
    }
}
