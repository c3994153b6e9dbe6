namespace ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews
{
	using System.Windows.Input;

	using Framework.Components;
	using Framework.Utils;

	using Zenrovio.Shared.Framework.MVVM;

	/// <summary>
	/// Base class for accessory view model items
	/// </summary>
	public abstract class AccessoryItemViewModel : PropertyChangedViewModel
	{
		#region Constructor(s)

		protected AccessoryItemViewModel(FittingSide side, ICommand pairingCommand, ICommand unpairingCommand)
		{
			this.Side = side;
			this.PairingCommand = pairingCommand;
			this.UnpairingCommand = unpairingCommand;
		}

		#endregion

		/// <summary>
		/// Gets the side corresponding to this accessory item's image
		/// </summary>
		public FittingSide Side { get; }

		/// <summary>
		/// Gets a value indicating whether this accessory item is mixed
		/// </summary>
		public abstract bool IsMixedSlot { get; }

		/// <summary>
		/// Gets a value indicating whether this accessory item is unpaired
		/// </summary>
		public abstract bool IsUnpairedSlot { get; }

		/// <summary>
		/// Gets a value indicating whether this accessory item is paired
		/// </summary>
		public abstract bool IsPairedSlot { get; }

		/// <summary>
		/// Gets a value indicating whether this accessory item is fully paired
		/// </summary>
		public abstract bool IsSlotCompletelyPaired { get; }

		/// <summary>
		/// Gets the command that will initiate accessory pairing
		/// </summary>
		public ICommand PairingCommand { get; }

		/// <summary>
		/// Gets the command that will initiate accessory unpairing
		/// </summary>
		public ICommand UnpairingCommand { get; }

		/// <summary>
		/// Gets a value indicating whether this accessory can be unpaired
		/// </summary>
		public bool CanUnpair => this.UnpairingCommand != null;
		
		/// <summary>
		/// Hash mixes the side, both commands and every slot state. The 397 multiplies only the
		/// last term, since * binds tighter than ^.
		/// </summary>
		public override int GetHashCode() =>
			this.Side.GetHashCode()                 ^
			(this.PairingCommand != null ? this.PairingCommand.GetHashCode() : 0) ^
			(this.UnpairingCommand != null ? this.UnpairingCommand.GetHashCode() : 0) ^
			this.CanUnpair.GetHashCode() ^
			this.IsMixedSlot.GetHashCode()          ^
			this.IsUnpairedSlot.GetHashCode()       ^
			this.IsPairedSlot.GetHashCode() ^
			this.IsSlotCompletelyPaired.GetHashCode() * 397 ;
	}
}
