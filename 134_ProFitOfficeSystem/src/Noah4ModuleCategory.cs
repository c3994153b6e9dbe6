namespace ProFit.OfficeSystem
{
	/// <summary>
	/// The category a module is registered under in Noah 4 (passed to the registration as a number).
	/// </summary>
	public enum Noah4ModuleCategory
	{
		Unspecified	= 0,
		Fitting		= 2,
		Other		= 5,

		// The names the registrations and lookups (024's registerall and unregisterall, 042's
		// registration menu, 105's bridge launch) give the fitting modules the catalogues hold.
		None		= Fitting,
		Primary		= Fitting,
		Standard	= Fitting,
		Noah_Bixmed	= Fitting,
	}
}
