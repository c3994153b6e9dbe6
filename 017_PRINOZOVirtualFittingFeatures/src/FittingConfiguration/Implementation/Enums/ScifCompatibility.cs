namespace PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation.Enums
{
	/// <summary>
	/// Order runs from no support to full support.
	/// </summary>
	public enum ScifCompatibility
	{
		Unsupported,
		/// <summary>
		/// Allowed only with branding from the suite.
		/// </summary>
		RequiresBrandingFromSuite,
		FullySupported,
		/// <summary>
		/// The spelling several callers use for <see cref="Unsupported"/>.
		/// </summary>
		None = Unsupported,
		// 054: the names the reset and session-connect services use
		Optional = RequiresBrandingFromSuite,
		Required = FullySupported,

		// 042 Commands/Directors: the SCIF mode command's name for an aid that needs no permission
		MatchedFeatureSetOnly = FullySupported,
	}
}
