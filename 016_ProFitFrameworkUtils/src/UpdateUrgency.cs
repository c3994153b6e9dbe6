namespace ProFit.Framework.Utils
{
	/// <summary>
	/// The urgency of the update
	/// </summary>
	public enum UpdateUrgency
	{
		/// <summary>
		/// The user may choose to update, but doesn't have to
		/// </summary>
		Optional,

		/// <summary>
		/// The user SHOULD update, but doesn't have to (to prevent major functional issues).
		/// </summary>
		Critical,

		/// <summary>
		/// The user MUST update - or risk serious effects, such as major application/firmware issues.
		/// </summary>
		Required
	}
}
