/*
 * Holds one immutable log record and renders it as a tab-delimited line whose columns match
 * Header. On the first read of Message, each continuation line of a multi-line message that
 * doesn't already start with whitespace gets a leading tab. That result is cached in the struct.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace PRINOZO.Common.Logging
{
	public struct LogEntry
	{
		// ReSharper disable once MemberCanBePrivate.Global
		public static readonly string Header = string.Format(CultureInfo.InvariantCulture, "Timestamp{0}Severity{0}Category{0}Message", Delimiter);

		public const char Delimiter = '\t';
		public readonly LogLevel Severity;
		public readonly string Category;
		public readonly DateTimeOffset UtcTimeStamp;
		private readonly string _message;
		private string _indentedMessage;

		public LogEntry(string category, LogLevel severity, string message, DateTimeOffset time = default(DateTimeOffset))
		{
			// A default time means "now", so a caller cannot record the default DateTimeOffset
			// itself.
			UtcTimeStamp = time == default(DateTimeOffset) ? DateTimeOffset.UtcNow : time;
			Category = category;
			_message = message ?? string.Empty;
			_indentedMessage = null;
			Severity = severity;
		}

		public string Message
		{
			get
			{
				if (_indentedMessage == null)
				{
					var sb = new StringBuilder(_message.Length);
					using (var sr = new StringReader(_message))
					{
						string line;
						while ((line = sr.ReadLine()) != null)
						{
							// The first line gets no break or tab, and because the test is on the
							// builder's length, leading empty lines add nothing and are dropped.
							// For example, "a\nb\n  c" becomes "a", "\tb" and "  c" on separate
							// lines.
							if (sb.Length > 0)
							{
								sb.AppendLine();
								if (line.Length > 0 && !char.IsWhiteSpace(line[0]))
								{
									sb.Append(Delimiter);
								}
							}

							sb.Append(line);
						}
					}

					_indentedMessage = sb.ToString();
				}

				return _indentedMessage;
			}
		}

		public override string ToString()
		{
			// The column order follows Header: local time in invariant format, upper-case
			// severity, category, then the indented message.
			return string.Format(CultureInfo.InvariantCulture, "{1}{0}{2}{0}{3}{0}{4}", Delimiter, UtcTimeStamp.ToLocalTime().ToString(CultureInfo.InvariantCulture), Severity.ToString().ToUpperInvariant(), Category, Message);
		}

		public bool Equals(LogEntry other)
		{
			// Equality compares the indented Message, so two entries whose raw texts differ only
			// in line endings compare as equal.
			return string.Equals(Category, other.Category) && UtcTimeStamp.Equals(other.UtcTimeStamp) && string.Equals(Message, other.Message) && Severity == other.Severity;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}

			return obj is LogEntry && Equals((LogEntry)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = Category != null ? Category.GetHashCode() : 0;
				hashCode = (hashCode * 397) ^ UtcTimeStamp.GetHashCode();
				hashCode = (hashCode * 397) ^ (Message != null ? Message.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (int)Severity;
				return hashCode;
			}
		}

		public static bool operator ==(LogEntry left, LogEntry right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(LogEntry left, LogEntry right)
		{
			return !left.Equals(right);
		}
	}
}
