/*
 * Enables or disables a volume control feature's step size, reserve gain and attenuation limit
 * adjustments, following its CanAnythingControlVolume value each time Apply runs. Absent
 * adjustments are skipped. Outside deserialization and open transactions, each change also
 * computes fresh positions from the feature and writes them through the transaction access in a
 * single update call.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
	public class VolumeControlAdjustmentsDependOnIfAnythingCanControlVolumeRule
	{
		private readonly IVolumeControlFeature _volumeControlFeature;
		private readonly IVolumeControlTransactionAccess _volumeControlTransactionAccess;

		public VolumeControlAdjustmentsDependOnIfAnythingCanControlVolumeRule(
			IVolumeControlFeature volumeControlFeature,
			IVolumeControlTransactionAccess volumeControlTransactionAccess)
		{
			_volumeControlFeature = volumeControlFeature.ThrowIfNull(nameof(volumeControlFeature));
			_volumeControlTransactionAccess = volumeControlTransactionAccess.ThrowIfNull(nameof(volumeControlTransactionAccess));
		}

		/// <summary>
		/// Both branches handle isDeserializing and an open transaction the same way: only Enabled
		/// flags change, and no new positions are computed or written.
		/// </summary>
		public void Apply(bool isDeserializing)
		{
			if (_volumeControlFeature.CanAnythingControlVolume)
			{
				EnableVolumeControlFeatureAdjustments(isDeserializing);
				return;
			}

			DisableVolumeControlFeatureAdjustments(isDeserializing);
		}

		private void EnableVolumeControlFeatureAdjustments(bool isDeserializing)
		{
			if (_volumeControlFeature == null)
			{
				return;
			}

			IAdjustment<int> stepSize = _volumeControlFeature.StepSize;
			IAdjustment<int> reserveGain = _volumeControlFeature.ReserveGain;
			IAdjustment<int> attenuationLimit = _volumeControlFeature.AttenuationLimit;

			if (isDeserializing || _volumeControlTransactionAccess.TransactionInProgress)
			{
				if (stepSize != null)
				{
					// Under digital rotary rules, step size stays disabled even while volume can
					// be controlled.
					stepSize.Enabled = !_volumeControlFeature.ShouldFollowDigitalRotaryRules;
				}

				if (reserveGain != null)
				{
					reserveGain.Enabled = true;
				}

				if (attenuationLimit != null)
				{
					attenuationLimit.Enabled = true;
				}

				return;
			}

			// A value stays null for an absent adjustment. It also stays null for step size under
			// digital rotary rules, where that adjustment is left untouched rather than enabled.
			int? newStepSize = null;
			int? newReserveGain = null;
			int? newAttenuationLimit = null;

			if (stepSize != null && !_volumeControlFeature.ShouldFollowDigitalRotaryRules)
			{
				stepSize.Enabled = true;
				newStepSize = _volumeControlFeature.GetNewStepSize();
			}

			if (reserveGain != null)
			{
				reserveGain.Enabled = true;
				newReserveGain = _volumeControlFeature.GetNewReserveGain();
			}

			if (attenuationLimit != null)
			{
				attenuationLimit.Enabled = true;
				newAttenuationLimit = _volumeControlFeature.GetDefaultAttenuationLimit();
			}
			
			// Adjustments are enabled before this call, so the new positions land on enabled
			// adjustments in one transaction.
			_volumeControlTransactionAccess.UpdateVolumeControlAdjustmentPositionsInATransaction(newStepSize, newReserveGain, newAttenuationLimit);
		}

		private void DisableVolumeControlFeatureAdjustments(bool isDeserializing)
		{
			IAdjustment<int> stepSize = _volumeControlFeature?.StepSize;
			IAdjustment<int> reserveGain = _volumeControlFeature?.ReserveGain;
			IAdjustment<int> attenuationLimit = _volumeControlFeature?.AttenuationLimit;

			if (isDeserializing || _volumeControlTransactionAccess.TransactionInProgress)
			{
				if (stepSize != null)
				{
					stepSize.Enabled = false;
				}

				if (reserveGain != null)
				{
					reserveGain.Enabled = false;
				}

				if (attenuationLimit != null)
				{
					attenuationLimit.Enabled = false;
				}

				return;
			}

			int? newStepSize = null;
			int? newReserveGain = null;
			int? newAttenuationLimit = null;

			// Only adjustments that are still enabled get new positions; one that is already
			// disabled keeps null.
			if (stepSize != null && stepSize.Enabled)
			{
				newStepSize = _volumeControlFeature.GetNewStepSize();
			}

			if (reserveGain != null && reserveGain.Enabled)
			{
				newReserveGain = _volumeControlFeature.GetNewReserveGain();
			}

			if (attenuationLimit != null && attenuationLimit.Enabled)
			{
				newAttenuationLimit = _volumeControlFeature.GetDefaultAttenuationLimit();
			}

			_volumeControlTransactionAccess.UpdateVolumeControlAdjustmentPositionsInATransaction(newStepSize, newReserveGain, newAttenuationLimit);
			
			// Disabling happens after the update, so positions are written while the adjustments
			// are still enabled.
			if (stepSize != null && stepSize.Enabled)
			{
				stepSize.Enabled = false;
			}

			if (reserveGain != null && reserveGain.Enabled)
			{
				reserveGain.Enabled = false;
			}

			if (attenuationLimit != null && attenuationLimit.Enabled)
			{
				attenuationLimit.Enabled = false;
			}
		}
	}
}
