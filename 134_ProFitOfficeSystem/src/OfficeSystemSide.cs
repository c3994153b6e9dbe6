namespace ProFit.OfficeSystem
{
	public enum OfficeSystemSide
	{
		/// <summary>
		/// Unknown is -1, so Left and Right keep 0 and 1.
		/// </summary>
		Unknown = -1,
        Left = 0,
        Right = 1
    }// public enum OfficeSystemSide
}// namespace ProFit.OfficeSystem
