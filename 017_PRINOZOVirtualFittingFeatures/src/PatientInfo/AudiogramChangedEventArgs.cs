namespace PRINOZO.VirtualFitting.Features.PatientInfo
{
	using System;
	using PRINOZO.Common.ComponentFramework.Data;

	/// <summary>
	/// Event args when Audiogram has been changed.
	/// </summary>
	public class AudiogramChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AudiogramChangedEventArgs"/> class.
		/// </summary>
		/// <param name="side">The side.</param>
		public AudiogramChangedEventArgs(Side side)
		{
			// Side is stored as given; no check limits it to Left or Right.
			this.Side = side;
		}

		/// <summary>
		/// Gets the side.
		/// </summary>
		public Side Side { get; }
	}
}
