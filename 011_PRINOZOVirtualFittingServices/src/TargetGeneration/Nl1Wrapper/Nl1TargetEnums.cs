namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Nl1Wrapper
{
	/// <summary>
	///     Type of coupler to measure on.
	/// </summary>
	public enum CouplerType
	{
		HearingAid1ccCoupler,
		/// <summary>
		/// The name is spelled this way in the enum, and renaming it would break code that refers
		/// to it.
		/// </summary>
		HeaingAid2ccCoupler
	}

	public enum CompressionSpeed
	{
		Slow,
		Fast,
		DualIntermediateAdaptive
	}

}
