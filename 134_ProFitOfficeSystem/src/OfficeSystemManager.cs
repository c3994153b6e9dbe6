namespace ProFit.OfficeSystem
{
	/// <summary>Static class used to provide easy access to the current instance of an <see cref="IOfficeSystemRoot"/>.</summary>
	/// <remarks>
	///    This class is used mainly for legacy compatability.
	/// </remarks>
	public static class OfficeSystemManager
	{
		/// <summary>Gets the current instance of the <see cref="IOfficeSystemRoot"/>.</summary>
		/// <remarks>
		///    This is the primary object that can be used within the legacy environment to access
		///    the database.
		/// </remarks>
		public static IOfficeSystemRoot CurrentRoot
		{
			// Always hands back the shared root instance.
			get { return OfficeSystemRoot.Instance; }
		}
	}
}
