using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PRINOZO.Common.Extensions.System
{
    public static class StringExtensions
    {
        /// <summary>
        /// Throws an <see cref="ArgumentException"/> if <paramref name="input"/> is null or empty, and returns it otherwise.
        /// </summary>
        public static string ThrowIfNullOrEmpty(this string input, string parameterName)
        {
            parameterName.AssertParameterNameIsValid();
            if (string.IsNullOrEmpty(input))
            {
                throw new ArgumentException("Must not be null or empty.", parameterName);
            }

            return input;
        }

        /// <summary>
        /// Throws an <see cref="ArgumentException"/> if <paramref name="input"/> is null, empty or only white space, and returns it otherwise.
        /// </summary>
        public static string ThrowIfNullOrWhiteSpace(this string input, string parameterName)
        {
            parameterName.AssertParameterNameIsValid();
            if (string.IsNullOrWhiteSpace(input))
            {
                throw new ArgumentException("Must not be null, empty or white space.", parameterName);
            }

            return input;
        }

        /// <summary>
        /// A parameter name given to the argument checks must name something: null, empty or white
        /// space is a fault of the calling code.
        /// </summary>
        public static void AssertParameterNameIsValid(this string parameterName)
        {
            if (string.IsNullOrWhiteSpace(parameterName))
            {
                throw new ArgumentException("The parameter name must not be null, empty or white space.", nameof(parameterName));
            }
        }
    
        /// <summary>
        /// With includeByteOrderMark the UTF-8 byte order mark comes first.
        /// </summary>
        public static byte[] GetUtf8Bytes(this string text, bool includeByteOrderMark = false)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return includeByteOrderMark ? Encoding.UTF8.GetPreamble().Concat(bytes).ToArray() : bytes;
        }

        /// <summary>
        /// Two hex digits a byte, e.g. "0aFF" gives 0A FF; the separator, if any, is removed
        /// first, so "0a-ff" with '-' gives the same.
        /// </summary>
        public static byte[] GetBytesFromHexString(this string hexString, char? separator = null)
        {
            if (separator.HasValue)
            {
                hexString = hexString.Replace(separator.Value.ToString(), string.Empty);
            }

            if (hexString.Length % 2 != 0)
            {
                throw new FormatException(FormattableString.Invariant($"A hex string needs two digits a byte, but '{hexString}' has {hexString.Length}."));
            }

            var bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)((hexString[2 * i].ParseHexCharacterAsByte() << 4) | hexString[2 * i + 1].ParseHexCharacterAsByte());
            }

            return bytes;
        }

        /// <summary>
        /// string.Format with the invariant culture.
        /// </summary>
        public static string FormatInvariantCulture(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public static string FormatInvariant(this string format, params object[] args)
        {
            return format.FormatInvariantCulture(args);
        }

        public static string InvariantFormat(this string format, params object[] args)
        {
            return format.FormatInvariantCulture(args);
        }

        /// <summary>
        /// The longest start of the text whose encoding takes at most maxBytes bytes; a surrogate
        /// pair is never split.
        /// </summary>
        public static string TruncateToMaxBytes(this string text, int maxBytes, Encoding encoding)
        {
            if (encoding.GetByteCount(text) <= maxBytes)
            {
                return text;
            }

            int length = text.Length;
            while (length > 0 && encoding.GetByteCount(text.ToCharArray(), 0, length) > maxBytes)
            {
                length--;
                if (length > 0 && char.IsHighSurrogate(text[length - 1]))
                {
                    length--;
                }
            }

            return text.Substring(0, length);
        }

        /// <summary>
        /// Puts level tabs, the indent of <see cref="IndentedMultilineTextWriter"/>, before every line.
        /// </summary>
        public static string Indent(this string text, int level)
        {
            var indent = new string('\t', level);
            return string.Join(Environment.NewLine, text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Select(line => indent + line));
        }

        /// <summary>
        /// A hash of the text that is the same in every process and run (unlike <see cref="string.GetHashCode()"/>): the
        /// 64-bit FNV-1a hash of its UTF-16 code units. The BLE bond store (111) keys patients by it.
        /// </summary>
        public static long GetStableHashCode(this string text)
        {
            unchecked
            {
                var hash = (long)14695981039346656037UL;
                foreach (var c in text)
                {
                    hash = (hash ^ c) * 1099511628211L;
                }
                return hash;
            }
        }
    }
}
