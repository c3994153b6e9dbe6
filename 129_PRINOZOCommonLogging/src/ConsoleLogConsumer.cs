/*
 * Writes each log entry to the console as one tab-separated line, optionally prefixed by local
 * time, severity and category, and colored by severity. The current colors are saved first and
 * restored in a finally block, so a failing write still leaves the console colors as they were.
 */
using System;
using System.Linq;
using System.Text;
using static System.Console;


namespace PRINOZO.Common.Logging
{
	public class ConsoleLogConsumer : ILogConsumer
	{
		private readonly bool _writeTimeStamps;
		private readonly bool _writeSeverities;
		private readonly bool _writeCategories;

		public ConsoleLogConsumer(bool writeTimeStamps = true, bool writeSeverities = true, bool writeCategories = true)
		{
			_writeTimeStamps = writeTimeStamps;
			_writeSeverities = writeSeverities;
			_writeCategories = writeCategories;
		}


		public void ProcessLogEntry(LogEntry logEntry)
		{
			var colorForeground = ConsoleForegroundColor;
			var colorBackground = ConsoleBackgroundColor;

			var stringBuilder = new StringBuilder();

			if (_writeTimeStamps)
			{
				// The UTC stamp is shown in local time, formatted with the current culture's long
				// time pattern.
				stringBuilder.Append(logEntry.UtcTimeStamp.LocalDateTime.ToLongTimeString());
				stringBuilder.Append("\t");
			}

			if (_writeSeverities)
			{
				stringBuilder.Append(logEntry.Severity);
				stringBuilder.Append("\t");
			}

			if (_writeCategories)
			{
				stringBuilder.Append(logEntry.Category);
				stringBuilder.Append("\t");
			}

			// Message is the entry's indented form, so each continuation line of a multi-line
			// message starts on its own console line.
			stringBuilder.Append(logEntry.Message);

			try
			{
				SetConsoleColor(logEntry.Severity);
				WriteLine(stringBuilder.ToString());
			}
			finally
			{
				ConsoleForegroundColor = colorForeground;
				ConsoleBackgroundColor = colorBackground;
			}
		}

		private static ConsoleColor ConsoleForegroundColor
		{
			get => ForegroundColor;
			set => ForegroundColor = value;
		}

		private static ConsoleColor ConsoleBackgroundColor
		{
			get => BackgroundColor;
			set => BackgroundColor = value;
		}

		private static void SetConsoleColor(LogLevel severity)
		{
			// Every severity except Fatal sets the background to black, so a different background
			// set earlier is replaced during the write.
			ConsoleBackgroundColor = severity == LogLevel.Fatal
				? ConsoleColor.Red
				: ConsoleColor.Black;

			ConsoleForegroundColor = severity switch
			{
				LogLevel.Fatal => ConsoleColor.White,
				LogLevel.Error => ConsoleColor.Red,
				LogLevel.Warning => ConsoleColor.Yellow,
				LogLevel.Debug => ConsoleColor.Gray,
				_ => ConsoleColor.White
			};
		}
	}
}
