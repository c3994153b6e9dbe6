/*
 * Mutable target preferences, a binaural correction and an air-bone-gap correction percentage,
 * that raise Changed only when a value actually changes. Unset properties throw on read, so the
 * Uninitialized instance must be fully assigned before use. Setters validate input before storing
 * it: the binaural correction must be non-negative, and the percentage must lie between 0 and 100
 * inclusive.
 */
using PRINOZO.Common.Extensions.System;
using System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public class NotifyingTargetPreferences : INotifyingTargetPreferences
    {
        public static NotifyingTargetPreferences Uninitialized => new NotifyingTargetPreferences();

        private NotifyingTargetPreferences()
        {
        }

        /// <summary>
        /// Values pass through the validating setters, so out-of-range arguments throw here too.
        /// </summary>
        public NotifyingTargetPreferences(int binauralCorrection, int airBoneGapCorrectionPercentage)
        {
            BinauralCorrection = binauralCorrection;
            AirBoneGapCorrectionPercentage = airBoneGapCorrectionPercentage;
        }

        public NotifyingTargetPreferences(ITargetPreferences targetPreferences)
            : this(targetPreferences.BinauralCorrection, targetPreferences.AirBoneGapCorrectionPercentage)
        {
        }

        public int BinauralCorrection
        {
            get
            {
                if (!_binauralCorrection.HasValue)
                {
                    throw new InvalidOperationException("Binaural correction has not been initialized");
                }
                return _binauralCorrection.Value;
            }
            set
            {
                if (!_binauralCorrection.HasValue || value != _binauralCorrection.Value)
                {
                    // Validation runs before the assignment, so a rejected value such as -1 leaves
                    // the old value stored and raises no event.
                    _binauralCorrection = value.ThrowIfNegative(nameof(BinauralCorrection));
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public int AirBoneGapCorrectionPercentage
        {
            get
            {
                if (!_airBoneGapCorrectionPercentage.HasValue)
                {
                    throw new InvalidOperationException("Air bone gap percentage has not been initialized");
                }
                return _airBoneGapCorrectionPercentage.Value;
            }
            set
            {
                if (!_airBoneGapCorrectionPercentage.HasValue || _airBoneGapCorrectionPercentage.Value != value)
                {
                    // Both bounds are inclusive: 0 and 100 are accepted, while 101 throws before
                    // anything is stored.
                    _airBoneGapCorrectionPercentage = value.ThrowIfLessThan(nameof(AirBoneGapCorrectionPercentage), 0).ThrowIfGreaterThan(nameof(AirBoneGapCorrectionPercentage), 100);
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler<EventArgs> Changed;

        /// <summary>
        /// Produces a snapshot. Reading unset properties throws, so both must have been assigned
        /// first.
        /// </summary>
        public ITargetPreferences ToTargetPreferences()
        {
            return new TargetPreferences(BinauralCorrection, AirBoneGapCorrectionPercentage);
        }

        private int? _binauralCorrection;
        private int? _airBoneGapCorrectionPercentage;
    }
}
