/*
 * Returns caller details that the compiler fills in at each call site, either raw or wrapped in
 * bracketed tags for log messages. The tags are built with the invariant culture, so the numbers
 * don't vary by locale.
 */
using System.Runtime.CompilerServices;

using static System.FormattableString;

namespace PRINOZO.Common.Logging
{
	public static class CallerInfo
	{
		/// <summary>
		/// The compiler supplies the argument only when the caller omits it; if a value is passed
		/// explicitly, that value is returned instead.
		/// </summary>
		public static string CallerMemberName([CallerMemberName] string compilerFilledCallerMemberName = "")
		{
			return compilerFilledCallerMemberName;
		}

		public static string CallerFilePath([CallerFilePath] string compilerFilledCallerFilePath = "")
		{
			return compilerFilledCallerFilePath;
		}

		public static int CallerLineNumber([CallerLineNumber] int compilerFilledCallerLineNumber = default(int))
		{
			return compilerFilledCallerLineNumber;
		}

		// caller info "macros"
		public static string InMethodAndFileWithLineNumber([CallerMemberName] string callingMethod = "", [CallerFilePath] string callingFilePath = "", [CallerLineNumber] int callingFileLineNumber = 0)
		{
			return Invariant($"[in {callingMethod} {callingFilePath}:line {callingFileLineNumber}]");
		}

		public static string InFileWithLineNumber([CallerFilePath] string callingFilePath = "", [CallerLineNumber] int callingFileLineNumber = 0)
		{
			return Invariant($"[in {callingFilePath}:line {callingFileLineNumber}]");
		}

		public static string InFilePath([CallerFilePath] string callingFilePath = "")
		{
			return Invariant($"[in {callingFilePath}]");
		}

		public static string InMethod([CallerMemberName] string callingMethod = "")
		{
			return Invariant($"[in {callingMethod}]");
		}

		public static string AtLineNumber([CallerLineNumber] int callingFileLineNumber = 0)
		{
			return Invariant($"[@Line:{callingFileLineNumber}]");
		}
	}
}
