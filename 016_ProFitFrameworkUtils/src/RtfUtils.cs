using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace ProFit.Framework.Utils
{
	public static class RtfUtils
	{
		public static byte[]? ToRTF(this string? str)
		{
			// Null, empty or whitespace-only input yields null rather than an empty RTF document.
			if (string.IsNullOrWhiteSpace(str)) return null;

			if (ToRTFString(str) is not { } rtf) return null;

			return Encoding.UTF8.GetBytes(rtf);
		}

		public static byte[]? MarkdownToRTF(this string? markdown)
		{
			static string UnescapeMarkdown(string text)
			{
				/*
				 * Four non-breaking space entities are converted into a standard RTF tab character.
				 */
				text = Regex.Replace(text, @"&nbsp;&nbsp;&nbsp;&nbsp;", "\t");

				/*
				 * Markdown supports the "escaping" of characters.
				 * We turn those literal appearances (eg, "\[...\]") into non-processed (eg, "[...]") before making the Markdown -> RTF conversion.
				 */
				return Regex.Replace(text,
					@"\\([`\*_\{\}\[\]\(\)#\+\-\.\!>\\])",
					"$1");
			}

			// Null, empty or whitespace-only markdown yields null, matching ToRTF.
			if (string.IsNullOrWhiteSpace(markdown)) return null;

			var stringBuilder = new StringBuilder();

			/*
			 * It's important to note that the font size values used in this document are "half-point units".
			 * See http://www.biblioscape.com/rtf15_spec.htm under "fs" for more information.
			 */

			stringBuilder.Append(@"{\rtf1\ansi\fs" + 12 * 2 + @"{\fonttbl{\f0 Calibri;}}\f0");

			/*
			 * In Markdown, two spaces at the end of a line signify a line break.
			 *
			 * So, we drop those trailing spaces; every line is ended with \line below.
			 */
			markdown = markdown.Replace("  " + Environment.NewLine, Environment.NewLine);

			/*
			 * Each Markdown line is converted on its own.
			 */

			string[] lines = markdown.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
			// Lines split on Environment.NewLine only, so text using a different line ending stays
			// a single line.
			for (int i = 0; i < lines.Length; i++)
			{
				/*
				 * ########Headings#########
				 */

				string line = lines[i];

				// A line of seven or more '#' characters fails the level check and is treated as
				// normal text.
				if (line.StartsWith("#")
					&& line.TakeWhile(c => c == '#').Count() is var headingLevel
					&& headingLevel <= 6)
				{
					// This recount repeats the value already captured by the pattern above.
					headingLevel = line.TakeWhile(c => c == '#').Count();
					string heading = line.Substring(headingLevel).Trim();

					heading = UnescapeMarkdown(heading);

					/*
					 * Markdown # headings are a "heading level". # is highest-level, ## is next-level, etc.
					 *
					 * We assume 12pt as the base size, and set the
					 * heading levels relative to it.
					 */
					int fontSize = 12;
					// Level 4 keeps the 12pt base; e.g. level 1 gives 15pt, written as \fs30 in
					// half-points.
					switch (headingLevel)
					{
						case 1:
							fontSize += 3;
							break;
						case 2:
							fontSize += 2;
							break;
						case 3:
							fontSize += 1;
							break;
						case 5:
							fontSize -= 1;
							break;
						case 6:
							fontSize -= 2;
							break;
					}

					/*
					 * Headings are written bold, in their own group, followed by a line break.
					 */
					stringBuilder.Append(FormattableString.Invariant($@"{{\fs{fontSize * 2}\b {ToRTFString(heading, true)}\b0}}\line "));

					continue;
				}

				/*
				 * ########Other characters/sequences#########
				 */

				/*
				 * Just normal text. Process bold and italic tags.
				 *
				 * **All "emphasis indicators" are removed.**
				 */
				var processedLine = new string(
					line.Where(
						c => !_emphasisIndicators.Contains(c))
					.ToArray());


				/*
				 * Bold with asterisks.
				 *
				 * Text must start with a character not equal to a space.
				 * This is to distinguish between "bold" marks and
				 * "list item / multiplication" marks in Markdown.
				 */
				processedLine = Regex.Replace(
					processedLine,
					@"(?<!\\)((?:\\\\)*)\*\*(?=[^\s])(.+?)(?<!\\)((?:\\\\)*)\*\*",
					match => $"{match.Groups[1].Value}{_boldStart}{match.Groups[2].Value}{match.Groups[3].Value}{_boldEnd}");

				/*
				 * Bold with underscores.
				 *
				 * Text must start with a character not equal to a space.
				 * This is to distinguish between "bold" marks and
				 * "list item" marks in Markdown.
				 */
				processedLine = Regex.Replace(
					processedLine,
					@"(?<!\\)((?:\\\\)*)__(?=[^\s])(.+?)(?<!\\)((?:\\\\)*)__",
					match => $"{match.Groups[1].Value}{_boldStart}{match.Groups[2].Value}{match.Groups[3].Value}{_boldEnd}");

				/*
				 * Italics with asterisks
				 *
				 * Text must start with a character not equal to a space.
				 * This is to distinguish between "italic" and
				 * "list item / multiplication" marks in Markdown.
				 */
				processedLine = Regex.Replace(
					processedLine,
					@"(?<!\\)((?:\\\\)*)\*(?=[^\s])(.+?)(?<!\\)((?:\\\\)*)\*",
					match => $"{match.Groups[1].Value}{_italicStart}{match.Groups[2].Value}{match.Groups[3].Value}{_italicEnd}");

				/*
				 * Italics with underscores
				 *
				 * Text must start with a character not equal to a space.
				 * This is to distinguish between "italic" and
				 * "list item" marks in Markdown.
				 */
				processedLine = Regex.Replace(
					processedLine,
					@"(?<!\\)((?:\\\\)*)_(?=[^\s])(.+?)(?<!\\)((?:\\\\)*)_",
					match => $"{match.Groups[1].Value}{_italicStart}{match.Groups[2].Value}{match.Groups[3].Value}{_italicEnd}");

				// Unescaping runs after the emphasis passes so that escaped marks such as \* are
				// not read as emphasis.
				processedLine = UnescapeMarkdown(processedLine);

				/*
				 * The emphasis indicators are passed through unchanged;
				 * everything else is escaped for RTF.
				 */
				processedLine = ToRTFString(processedLine, true, _emphasisIndicators);

				/*
				 * Bold-start/end and italic-start/end characters are
				 * unknown to a generic *ToRTFString*. We use them as
				 * unique indicators that there is upcoming emphasis.
				 */
				processedLine = processedLine.Replace(_boldStart, @"\b ");
				// The markers are swapped for RTF control words only after escaping, since
				// ToRTFString passes them through unchanged.
				processedLine = processedLine.Replace(_boldEnd, @"\b0 ");
				processedLine = processedLine.Replace(_italicStart, @"\i ");
				processedLine = processedLine.Replace(_italicEnd, @"\i0 ");

				stringBuilder.Append(processedLine);

				/*
				 * Each converted line is ended with an RTF line break.
				 */
				stringBuilder.Append(@"\line ");
			}

			// Closes the group opened by the \rtf1 header.
			stringBuilder.Append('}');

			var rtf = stringBuilder.ToString();

			/*
			 * We don't want a huge list of Newlines and paragraphs in a row, so we
			 * convert multiple \line and \par in a row into a single \line followed by a \par.
			 */
			rtf = Regex.Replace(rtf, @"(\\line|\\par)(?:[\s]*(\\line|\\par))+", @"\line\par");

			// A run such as "\line \line \line" collapses to "\line\par", so blank lines become
			// one paragraph break.
			return Encoding.UTF8.GetBytes(rtf);
		}

		private static string? ToRTFString(
			this string? str,
			bool isFragment = false,
			char[]? skipCharacters = null)
		{
			// Null passes through as null; an empty string still yields the header and brace when
			// isFragment is false.
			if (str == null) return null;

			var result = new StringBuilder();
			if (!isFragment) result.Append(@"{\rtf1\ansi ");

			/*
			 * Loop over each line, adding '\line' between lines.
			 */
			var linesInStr = str.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
			for (int lineIndex = 0; lineIndex < linesInStr.Length; lineIndex++)
			{
				string line = linesInStr[lineIndex];

				for (int i = 0; i < line.Length; i++)
				{
					var c = line[i];

					/*
					 * skipCharacters allows specified characters to go through
					 * unchanged: ie, as characters not escaped or otherwise
					 * changed on the way to RTF.
					 */
					if (skipCharacters != null && skipCharacters.Contains(c))
					{
						result.Append(c);
						continue;
					}

					// Braces and backslashes are RTF syntax and must be backslash-escaped to
					// appear literally.
					switch (c)
					{
						case '{':
						case '}':
						case '\\':
							result.Append('\\');
							result.Append(c);
							break;
						default:
							if (c == '\t')
							{
								result.Append(@"\tab ");
							}
							else if (c == '\u00A0')
							{
								// A non-breaking space becomes the RTF non-breaking space control
								// symbol.
								result.Append(@"\~");
							}
							else if (c > 31)
							{
								// Not ASCII control character, append.
								if (c > 127)
								{
									/*
									 * If the value of c is above 127, it is not a normal character.
									 * We must include the notation "\u###?" for this character,
									 * where "###" is the number of the char, to include this character.
									 *
									 * See RTF spec.
									 */
									result.Append(FormattableString.Invariant(
										$"\\u{((int)c)}?"));
								}
								else
								{
									// Control characters below 32 other than tab fall through all
									// branches and are dropped.
									result.Append(c);
								}
							}
							break;
					}
				}

				if (lineIndex < (linesInStr.Length - 1))
				{
					/*
					 * For lines before last line, insert \line sequence separating
					 * modified lines.
					 */
					result.Append(@"\line ");
				}
			}

			if (!isFragment) result.Append('}');
			return result.ToString();
		}
		/// <summary>
		/// These control characters act as emphasis placeholders; markdown input containing them is
		/// stripped first, so they cannot collide with text.
		/// </summary>
		private static readonly string _boldStart = new('\u0001', 1);
		private static readonly string _boldEnd = new('\u0002', 1);
		private static readonly string _italicStart = new('\u0003', 1);
		private static readonly string _italicEnd = new('\u0004', 1);

		private static readonly char[] _emphasisIndicators = new[] { '\u0001', '\u0002', '\u0003', '\u0004' };
	}
}
