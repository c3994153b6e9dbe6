namespace ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews
{
	using System.Windows.Input;

	using Framework.Components;

	/// <summary>
	/// Class for handling an empty LE Audio accessory item
	/// </summary>
	public class EmptyAccessoryItemViewModel : LEAudioAccessoryItemViewModel
	{
		#region Constructor(s)

		/// <summary>
		/// Has no unpairing command, so CanUnpair is always false.
		/// </summary>
		public EmptyAccessoryItemViewModel(FittingSide side, string accessoryName, ICommand pairingCommand) : base(side, pairingCommand, null)
		{
			this.AccessoryName = accessoryName;
		}
		#endregion

		/// <inheritdoc />
		public override bool IsLeftPaired => false;

		/// <inheritdoc />
		public override bool IsRightPaired => false;

		/// <inheritdoc />
		public override string AccessoryName { get; }

		/// <inheritdoc />
		public override string AccessoryTypeForDataTracking => "None";

		/// <inheritdoc />
		public override string ImagePath => string.Empty;

		// All empty accessory items are considered equal
		public override bool Equals(object obj) => obj is EmptyAccessoryItemViewModel;

		/// <summary>
		/// All empty accessory items share the same hash, matching Equals.
		/// </summary>
		public override int GetHashCode() => 
			typeof(EmptyAccessoryItemViewModel).GetHashCode();
	}
}
