namespace ProFit.Application.FittingViews.AcousticOptions
{
	public enum DeviceType
	{
		RIC,
		BTE,
		Custom,
		StockCustom,
		/// <summary>
		/// None means no device type is set.
		/// </summary>
		None
	}

	public enum ReceiverChangeUpdateState
	{
		/// <summary>
		/// Pending and Updating come before Completed, which IReceiverChangeCompletedProvider
		/// signals.
		/// </summary>
		None,
		Completed,
		Pending,
		Updating,
		// the panel state of a side with no receiver change (next number)
		NotApplicable = 4,
	}

}
