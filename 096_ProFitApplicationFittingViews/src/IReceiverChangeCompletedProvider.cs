using System;

namespace ProFit.Application.FittingViews
{
	/// <summary>
	/// Signals that receiver changes have completed
	/// </summary>
	public interface IReceiverChangeCompletedProvider
	{
		/// <summary>
		/// Raised once the receiver change has finished, so listeners refresh after the new
		/// receiver is in place.
		/// </summary>
		event EventHandler ReceiverChangeCompleted;
	}
}
