/*
 * Maps a user-facing volume control indicator to a hidden counterpart taken from a name-keyed
 * dictionary, then copies whichever of the public indicator's adjustments just changed onto that
 * counterpart. Apply is the entry point. It resolves the counterpart through
 * GetPrivateVCIndicator, which picks one of three lookup tables by which keys the dictionary
 * holds, and then copies a single Position across. The increase and no-increase tables are keyed
 * by the reserve gain level from GetVCPositionByReserveGain; the steps table ignores it. The
 * dictionary handed to the constructor is the only state and is only read here.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules {
    using System;
    using System.Collections.Generic;
    using PRINOZO.Common.Extensions.System;
    using VirtualFitting.Features.Framework.Adjustments;

    /// <summary>
    /// This rule updates the hidden backend control that forces internal reserve gain to a position that matches the user facing control.
    /// This is designed so user can experience different internal reserve gain values including dynamic, without having to change the
    /// user facing volume control from a dropdown to a stepped increment/decrement adjustment.
    /// </summary>
    public class UpdateHiddenVCIndicatorsRule : IHiddenVCIndicatorProvider {
        /// <summary>
        /// Levels by reserve gain
        /// </summary>
        private enum ReserveGainLevel {
            /// <summary>
            /// Not one of these
            /// </summary>
            Invalid = -1,

            /// <summary>
            /// Max reserve gain
            /// </summary>
            MaxReserveGain = 0,

            /// <summary>
            /// High reserve gain
            /// </summary>
            HighReserveGain = 1,

            /// <summary>
            /// Normal reserve gain
            /// </summary>
            NormalReserveGain = 2,

            /// <summary>
            /// Low reserve gain
            /// </summary>
            LowReserveGain = 3,

            /// <summary>
            /// Zero Reserve Gain
            /// </summary>
            ZeroReserveGain = 4,
        }

        /// <summary>
        /// Hidden indicators keyed by fixed names such as "PrivateVCMax" or "PrivateVCSteps".
        /// Whether "PrivateVCSteps" or "PrivateVCIncrease" is present decides which lookup table
        /// GetPrivateVCIndicator uses. Each table indexes the dictionary directly, so every name a
        /// table can return must be present.
        /// </summary>
        private IReadOnlyDictionary<string, IIndicator> _privateVcIndicators;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateHiddenVCIndicatorsRule"/> class.
        /// </summary>
        /// <param name="privateVcIndicators">Private Vc indicators.</param>
        public UpdateHiddenVCIndicatorsRule(
            IReadOnlyDictionary<string, IIndicator> privateVcIndicators
        )
        {
            privateVcIndicators.ThrowIfNull(nameof(privateVcIndicators));
            _privateVcIndicators = privateVcIndicators;
        }

        /// <summary>
        /// Applies the rule
        /// </summary>
        /// <param name="changingAdjustment">The adjustment that just changed</param>
        /// <param name="changingIndicator">The indicator that owns the adjustment that just changed</param>
        /// <param name="isDeserializing">Indicates if the calling operation is deserializing</param>
        public void Apply(
                object changingAdjustment,
                IIndicator changingIndicator,
                bool isDeserializing
        )
        {
            // Nothing is copied while deserializing, so the lookup below, which can throw, is not
            // run for stored state.
            if (isDeserializing)
            {
                return;
            }

            // The counterpart is resolved before any comparison. An unmapped indicator type or a
            // missing dictionary key therefore fails here, even for a change that would not have
            // been copied.
            var privateVcIndicator = GetPrivateVCIndicator(changingIndicator);

            // changingAdjustment is typed object, so == compares references: the block runs only
            // when the changed adjustment is this exact Enabled instance. The checks run in a
            // fixed order and each returns after copying, so at most one Position is copied per
            // call. If none matches, or the hidden counterpart lacks that adjustment, nothing
            // changes.
            if (privateVcIndicator.Enabled != null && changingIndicator.Enabled == changingAdjustment)
            {
                privateVcIndicator.Enabled.Position = changingIndicator.Enabled.Position;
                return;
            }

            if (privateVcIndicator.Frequency != null && changingIndicator.Frequency == changingAdjustment)
            {
                privateVcIndicator.Frequency.Position = changingIndicator.Frequency.Position;
                return;
            }

            if (privateVcIndicator.IndicatorStyle != null && changingIndicator.IndicatorStyle == changingAdjustment)
            {
                privateVcIndicator.IndicatorStyle.Position = changingIndicator.IndicatorStyle.Position;
                return;
            }

            // Level is copied the same way: the hidden indicator receives the public Position as
            // is, with no scaling or mapping.
            if (privateVcIndicator.Level != null && changingIndicator.Level == changingAdjustment)
            {
                privateVcIndicator.Level.Position = changingIndicator.Level.Position;
                return;
            }

            if (privateVcIndicator.PreCueEnabled != null && changingIndicator.PreCueEnabled == changingAdjustment)
            {
                privateVcIndicator.PreCueEnabled.Position = changingIndicator.PreCueEnabled.Position;
                return;
            }
        }

        /// <summary>
        /// Gets the private VC indicator.
        /// </summary>
        /// <param name="publicIndicator">The public indicator.</param>
        /// <returns>IIndicator.</returns>
        /// <exception cref="System.InvalidOperationException">
        /// Null public indicator passed into GetPrivateVCIndicator()
        /// or
        /// Unable to calculate VCPositionByReserveGain for indicator {publicIndicator.IndicatorStyle}
        /// or
        /// Unable to find hidden indicator for indicator {publicIndicator.IndicatorStyle} and VCPositionByReserveGain {vcPositionByReserveGain}
        /// </exception>
        public IIndicator GetPrivateVCIndicator(IIndicator publicIndicator)
        {
            // This check runs before anything reads publicIndicator. A null changingIndicator
            // passed to Apply therefore ends here with InvalidOperationException rather than a
            // null dereference.
            if (publicIndicator == null)
            {
                throw new InvalidOperationException($"Null public indicator passed into GetPrivateVCIndicator()");
            }

            var vcPositionByReserveGain = GetVCPositionByReserveGain();
            // Invalid is the enum's sentinel, and no table below has a case for it, so it is
            // rejected before any lookup.
            if (vcPositionByReserveGain == ReserveGainLevel.Invalid)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Unable to calculate VCPositionByReserveGain for indicator {publicIndicator.IndicatorStyle}"));
            }

            IIndicator privateIndicator;
            // The branch order sets priority: a dictionary holding both "PrivateVCSteps" and
            // "PrivateVCIncrease" uses the steps table. Example at NormalReserveGain: a public
            // VCDecrease has no match in the steps table, maps to "PrivateVCIncrease" in the
            // increase table, and has no case in the no-increase table, so in that last case it
            // throws below.
            if (_privateVcIndicators.ContainsKey("PrivateVCSteps"))
            {
                privateIndicator = GetHiddenIndicatorHasSteps(publicIndicator);
            }
            else if (_privateVcIndicators.ContainsKey("PrivateVCIncrease"))
            {
                privateIndicator = GetHiddenIndicatorHasIncrease(vcPositionByReserveGain, publicIndicator);
            }
            else
            {
                privateIndicator = GetHiddenIndicatorNoIncrease(vcPositionByReserveGain, publicIndicator);
            }

            // Each table returns null for an indicator type it does not handle, or for a level
            // with no case. That surfaces here as InvalidOperationException naming the style and
            // level.
            if (privateIndicator == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Unable to find hidden indicator for indicator {publicIndicator.IndicatorStyle} and VCPositionByReserveGain {vcPositionByReserveGain}"));
            }

            return privateIndicator;
        }

        /// <summary>
        /// Returns NormalReserveGain on every call, so the Normal cases are the ones
        /// GetPrivateVCIndicator actually uses. A different result would route through the other
        /// cases, and a level with no case in the chosen table would make it throw.
        /// </summary>
        private static ReserveGainLevel GetVCPositionByReserveGain()
        {
            // For now hard coding this to be normal reserve gain because older applications do not send external reserve gain
            return ReserveGainLevel.NormalReserveGain;
        }

        /// <summary>
        /// Used when the dictionary has neither "PrivateVCSteps" nor "PrivateVCIncrease". Only
        /// VCMax, VCProgrammed and VCMin are mapped, and only at Max, Normal and Zero reserve gain.
        /// High or Low reserve gain, or any other indicator type, falls through to null. It can
        /// return "PrivateVCMax", "PrivateVCProgrammed" and "PrivateVCMin", so those three keys
        /// must exist.
        /// </summary>
        private IIndicator GetHiddenIndicatorNoIncrease(
            ReserveGainLevel vcPositionByReserveGain,
            IIndicator publicIndicator
        )
        {
            if (publicIndicator.IndicatorType == IndicatorEvent.VCMax)
            {
                switch (vcPositionByReserveGain)
                {
                    case ReserveGainLevel.MaxReserveGain:
                    case ReserveGainLevel.NormalReserveGain:
                        // Normal max
                        return _privateVcIndicators["PrivateVCMax"];
                    case ReserveGainLevel.ZeroReserveGain:
                        // Zero max
                        return _privateVcIndicators["PrivateVCProgrammed"];
                }
            }
            else if (publicIndicator.IndicatorType == IndicatorEvent.VCProgrammed)
            {
                // At NormalReserveGain each type maps to its same-named hidden indicator. Max
                // reserve gain shifts VCProgrammed to PrivateVCMin, and Zero shifts it to
                // PrivateVCMax.
                switch (vcPositionByReserveGain)
                {
                    case ReserveGainLevel.MaxReserveGain:
                        return _privateVcIndicators["PrivateVCMin"];
                    case ReserveGainLevel.NormalReserveGain:
                        // Normal max
                        return _privateVcIndicators["PrivateVCProgrammed"];
                    case ReserveGainLevel.ZeroReserveGain:
                        return _privateVcIndicators["PrivateVCMax"];
                }
            }
            else if (publicIndicator.IndicatorType == IndicatorEvent.VCMin)
            {
                switch (vcPositionByReserveGain)
                {
                    case ReserveGainLevel.MaxReserveGain:
                        return _privateVcIndicators["PrivateVCProgrammed"];
                    case ReserveGainLevel.NormalReserveGain:
                    case ReserveGainLevel.ZeroReserveGain:
                        return _privateVcIndicators["PrivateVCMin"];
                }
            }

            return null;
        }

        /// <summary>
        /// Used when "PrivateVCIncrease" is present without "PrivateVCSteps". It covers all five
        /// reserve gain levels for VCMax, VCIncrease, VCProgrammed, VCDecrease and VCMin, and can
        /// return PrivateVCMax, PrivateVCMin, PrivateVCProgrammed, PrivateVCIncrease or
        /// PrivateVCDecrease. At NormalReserveGain, VCMax maps to PrivateVCMax, VCIncrease to
        /// PrivateVCMin, VCProgrammed to PrivateVCProgrammed, VCDecrease to PrivateVCIncrease and
        /// VCMin to PrivateVCDecrease.
        /// </summary>
        private IIndicator GetHiddenIndicatorHasIncrease(
            ReserveGainLevel vcPositionByReserveGain,
            IIndicator publicIndicator
        )
        {
            if (publicIndicator.IndicatorType == IndicatorEvent.VCMax)
            {
                switch (vcPositionByReserveGain)
                {
                    case ReserveGainLevel.MaxReserveGain:
                    case ReserveGainLevel.HighReserveGain:
                    case ReserveGainLevel.NormalReserveGain:
                        // Normal max
                        return _privateVcIndicators["PrivateVCMax"];
                    case ReserveGainLevel.LowReserveGain:
                        // Low PV max
                        return _privateVcIndicators["PrivateVCMin"];
                    case ReserveGainLevel.ZeroReserveGain:
                        // Zero max
                        return _privateVcIndicators["PrivateVCProgrammed"];
                }
            }
            else if (publicIndicator.IndicatorType == IndicatorEvent.VCIncrease)
            {
                switch (vcPositionByReserveGain)
                {
                    case ReserveGainLevel.MaxReserveGain:
                    case ReserveGainLevel.HighReserveGain:
                    case ReserveGainLevel.NormalReserveGain:
                        // Normal max
                        return _privateVcIndicators["PrivateVCMin"];
                    case ReserveGainLevel.LowReserveGain:
                        // Low PV Max
                        return _privateVcIndicators["PrivateVCMax"];
                    case ReserveGainLevel.ZeroReserveGain:
                        // Zero max
                        return _privateVcIndicators["PrivateVCMin"];
                }
            }
            else if (publicIndicator.IndicatorType == IndicatorEvent.VCProgrammed)
            {
                switch (vcPositionByReserveGain)
                {
                    case ReserveGainLevel.MaxReserveGain:
                        return _privateVcIndicators["PrivateVCDecrease"];
                    case ReserveGainLevel.HighReserveGain:
                    case ReserveGainLevel.NormalReserveGain:
                    case ReserveGainLevel.LowReserveGain:
                        // Low PV Max - same as normal max
                        return _privateVcIndicators["PrivateVCProgrammed"];
                    case ReserveGainLevel.ZeroReserveGain:
                        // Zero max
                        return _privateVcIndicators["PrivateVCMax"];
                }
            }
            else if (publicIndicator.IndicatorType == IndicatorEvent.VCDecrease)
            {
                // VCDecrease resolves to PrivateVCIncrease at every level except HighReserveGain,
                // which picks PrivateVCDecrease.
                switch (vcPositionByReserveGain)
                {
                    case ReserveGainLevel.MaxReserveGain:
                        // Normal max
                        return _privateVcIndicators["PrivateVCIncrease"];
                    case ReserveGainLevel.HighReserveGain:
                        // High Reserve Gain
                        return _privateVcIndicators["PrivateVCDecrease"];
                    case ReserveGainLevel.NormalReserveGain:
                    case ReserveGainLevel.LowReserveGain:
                    case ReserveGainLevel.ZeroReserveGain:
                        // Normal VC Trim
                        return _privateVcIndicators["PrivateVCIncrease"];
                }
            }
            else if (publicIndicator.IndicatorType == IndicatorEvent.VCMin)
            {
                switch (vcPositionByReserveGain)
                {
                    case ReserveGainLevel.MaxReserveGain:
                        return _privateVcIndicators["PrivateVCProgrammed"];
                    case ReserveGainLevel.HighReserveGain:
                        return _privateVcIndicators["PrivateVCIncrease"];
                    case ReserveGainLevel.NormalReserveGain:
                    case ReserveGainLevel.LowReserveGain:
                    case ReserveGainLevel.ZeroReserveGain:
                        return _privateVcIndicators["PrivateVCDecrease"];
                }
            }

            return null;
        }

        /// <summary>
        /// A one-to-one mapping that ignores reserve gain. VCMax, VCProgrammed, VCSteps and VCMin
        /// go to their same-named hidden indicators. Any other type, including VCIncrease and
        /// VCDecrease, returns null and so throws in GetPrivateVCIndicator.
        /// </summary>
        private IIndicator GetHiddenIndicatorHasSteps(
            IIndicator publicIndicator
        )
        {
            // There will be a stepped style UI control
            
            if (publicIndicator.IndicatorType == IndicatorEvent.VCMax)
            {
                return _privateVcIndicators["PrivateVCMax"];
            }
            else if (publicIndicator.IndicatorType == IndicatorEvent.VCProgrammed)
            {
                return _privateVcIndicators["PrivateVCProgrammed"];
            }
            else if (publicIndicator.IndicatorType == IndicatorEvent.VCSteps)
            {
                return _privateVcIndicators["PrivateVCSteps"];
            }
            else if (publicIndicator.IndicatorType == IndicatorEvent.VCMin)
            {
                return _privateVcIndicators["PrivateVCMin"];
            }

            return null;
        }
    }
}
