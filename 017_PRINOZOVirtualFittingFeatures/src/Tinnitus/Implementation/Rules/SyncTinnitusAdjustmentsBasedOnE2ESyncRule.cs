/*
 * Brings both ears' tinnitus step size, reserve output and attenuation limit to common values.
 * This happens when ear-to-ear sync applies through TV control or through the other side's
 * tinnitus level function. Apply returns at once while deserializing, and throws if this side's
 * reserve output exists but is disabled. It syncs only when the other side's reserve output exists
 * and is enabled. SyncPositions chooses the smaller step size, the smaller reserve output and the
 * larger attenuation limit, and writes them to both sides inside a transaction opened on this
 * side.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation.Rules
{
	public class SyncTinnitusAdjustmentsBasedOnE2ESyncRule
	{
		private readonly ITinnitusFeature _thisSideTinnitusFeature;
		private readonly ITinnitusFeature _otherSideTinnitusFeature;
		private readonly IUserControlsFeature _userControlsFeature;
		private readonly ITinnitusTransactionAccess _thisSideTinnitusTransaction;

		public SyncTinnitusAdjustmentsBasedOnE2ESyncRule(
			ITinnitusFeature tinnitusFeature,
			ITinnitusFeature otherSideTinnitusFeature,
			IUserControlsFeature userControlsFeature,
            ITinnitusTransactionAccess tinnitusTransactionAccess)
		{
			_thisSideTinnitusFeature = tinnitusFeature.ThrowIfNull(nameof(tinnitusFeature));
			_otherSideTinnitusFeature = otherSideTinnitusFeature.ThrowIfNull(nameof (otherSideTinnitusFeature));
			_userControlsFeature = userControlsFeature.ThrowIfNull(nameof (userControlsFeature));
			_thisSideTinnitusTransaction = tinnitusTransactionAccess.ThrowIfNull(nameof(tinnitusTransactionAccess));
        }

		public void Apply(bool isDeserializing)
		{
			if (isDeserializing)
			{
				return;
			}

			bool syncForTvControl = _userControlsFeature.IsUserControlEarToEarSet(UserControlFunctionType.TvControl) ||
			                        _userControlsFeature.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.TinnitusLevel);
			
			if (syncForTvControl)
			{
				// Comparing with == false is true only when ReserveOutput exists and is disabled;
				// a null ReserveOutput passes this check.
				if (_thisSideTinnitusFeature.ReserveOutput?.Enabled == false)
				{
					throw new InvalidOperationException("Tinnitus volume control adjustments should be enabled prior to attempting E2E sync.");
				}
			}
			
			// tv control (sync where the other side sync values need to be more conservative),
			// the tinnitus level user control function (sync to other ear is enabled),
			// and generally around the settings
			if (syncForTvControl)
			{
				// A null or disabled reserve output on the other side skips syncing without error.
				if (_otherSideTinnitusFeature.ReserveOutput?.Enabled ?? false)
				{
					SyncPositions();
				}
			}
		}

		private void SyncPositions()
		{
			// Reserve output and attenuation limit are captured before step size is synced, so
			// they are compared as they stood when Apply was entered.
			int? thisSideReserveOutput = _thisSideTinnitusFeature.ReserveOutput?.Position;
			int? thisSideAttenuationlLimit = _thisSideTinnitusFeature.AttenuationLimit?.Position;

			int? otherSideReserveOutput = _otherSideTinnitusFeature.ReserveOutput?.Position;
			int? otherSideAttenuationLimit = _otherSideTinnitusFeature.AttenuationLimit?.Position;

			using (_thisSideTinnitusTransaction.BeginTinnitusTransaction())
			{
				if (this._thisSideTinnitusFeature.StepSize != null &&
				    this._otherSideTinnitusFeature.StepSize != null)
				{
					// The smaller step size wins on both sides. For example, 4 here and 2 there
					// sets this side to 2. When the sizes are equal, the else branch writes the
					// same value to the other side.
					if(this._thisSideTinnitusFeature.StepSize.Position > 
						this._otherSideTinnitusFeature.StepSize.Position){
						this._thisSideTinnitusFeature.StepSize.TrySetPosition(
							this._otherSideTinnitusFeature.StepSize.Position);
					}
					else{
						this._otherSideTinnitusFeature.StepSize.TrySetPosition(
							this._thisSideTinnitusFeature.StepSize.Position);
					}

				}

				if (thisSideReserveOutput.HasValue &&
				    otherSideReserveOutput.HasValue)
				{
					// The smaller reserve output wins. For example, 6 and 8 set both sides to 6.
					// TrySetPosition results are not checked, so a rejected value leaves that side
					// unchanged.
					int reserveOutput = Math.Min(thisSideReserveOutput.Value, otherSideReserveOutput.Value);

					_thisSideTinnitusFeature.ReserveOutput.TrySetPosition(reserveOutput);
					_otherSideTinnitusFeature.ReserveOutput.TrySetPosition(reserveOutput);
				}

				if (thisSideAttenuationlLimit.HasValue &&
				    otherSideAttenuationLimit.HasValue)
				{
					// The larger attenuation limit wins. For example, 10 and 12 set both sides to
					// 12.
					int attenuationLimit = Math.Max(thisSideAttenuationlLimit.Value, otherSideAttenuationLimit.Value);

					_thisSideTinnitusFeature.AttenuationLimit.TrySetPosition(attenuationLimit);
					_otherSideTinnitusFeature.AttenuationLimit.TrySetPosition(attenuationLimit);
				}
			}
		}
	}
}
