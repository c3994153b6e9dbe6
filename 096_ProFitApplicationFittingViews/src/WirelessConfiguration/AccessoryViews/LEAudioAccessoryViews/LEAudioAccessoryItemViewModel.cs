/*
 * Base for LE Audio accessory rows. It turns two per-side pairing flags, supplied by subclasses,
 * into the slot states the accessory list uses. The paired and completely-paired states count only
 * sides included in Side. The unpaired state looks at both flags regardless of Side.
 */
using System.Windows.Input;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews
{
	public abstract class LEAudioAccessoryItemViewModel : AccessoryItemViewModel
	{
		protected const string BaseImagePath = "pack://application:,,,/ProFit.App;Component/WirelessConfiguration/Images/";

		public sealed override bool IsPairedSlot
		{
			get
			{
				// True when any side that is both included and paired exists.
				if (base.Side.IsSideIncluded(FittingSide.Left) && IsLeftPaired)
				{
					return true;
				}
				if (base.Side.IsSideIncluded(FittingSide.Right) && IsRightPaired)
				{
					return true;
				}
				return false;
			}
		}

		public sealed override bool IsSlotCompletelyPaired
		{
			get
			{
				// True only when Left and Right are both included in Side and both are paired.
				if (base.Side.IsSideIncluded(FittingSide.Left) && IsLeftPaired)
				{
					return base.Side.IsSideIncluded(FittingSide.Right) && IsRightPaired;
				}
				return false;
			}
		}

		/// <summary>
		/// Also true when nothing is paired, because any slot that is not completely paired counts
		/// as mixed.
		/// </summary>
		public sealed override bool IsMixedSlot => !IsSlotCompletelyPaired;

		public sealed override bool IsUnpairedSlot
		{
			get
			{
				// Looks only at the flags, not at Side, so it is true exactly when neither side is
				// paired.
				if (!IsLeftPaired)
				{
					return !IsRightPaired;
				}
				return false;
			}
		}

		public abstract bool IsLeftPaired { get; }

		public abstract bool IsRightPaired { get; }

		public abstract string AccessoryName { get; }

		public abstract string AccessoryTypeForDataTracking { get; }

		public abstract string ImagePath { get; }

		protected LEAudioAccessoryItemViewModel(FittingSide side, ICommand pairingCommand, ICommand unpairingCommand)
			: base(side, pairingCommand, unpairingCommand)
		{
		}
	}
}
