namespace PRINOZO.Common.Logging
{
	/// <summary>
	/// Severity of an entry and threshold of a category. Lower values are more severe; None (Off)
	/// is only a threshold that lets nothing pass. The second names of a value are the spellings
	/// the callers use for the same level.
	/// </summary>
	public enum LogLevel
	{
		None = 0,
		Off = None,
		Fatal = 1,
		Critical = Fatal,
		Error = 2,
		Warning = 3,
		Warn = Warning,
		Info = 4,
		Information = Info,
		INFO = Info,
		Basic = Info,
		Debug = 5,
		Detail = Debug,
		Trace = 6,
		Verbose = Trace,
		DevLog = Trace
	}
}
