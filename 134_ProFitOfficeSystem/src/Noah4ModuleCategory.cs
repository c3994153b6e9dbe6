namespace ProFit.OfficeSystem
{
	/// <summary>
	/// The category a module is registered under in Noah 4 (passed to the registration as a number).
	/// </summary>
	public enum Noah4ModuleCategory
	{
		Unspecified	= 0,
		None		= 1,
		Fitting		= 2,
		Primary		= 3,
		Standard	= 4,
		Other		= 5,
		Noah_Bixmed	= 6,
	}
}
