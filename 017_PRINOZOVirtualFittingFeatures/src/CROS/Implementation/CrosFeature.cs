/*
 * Holds a hearing aid's CROS device type and, when the device data supplies a balance map, a
 * BiCROS balance adjustment built from it. The constructor makes that balance depend on every
 * preset's CROS/BiCROS mode adjustment through one rule whose predicate tests for BiCROS. Once the
 * binaural framework has filled the other-side reference, the balance is tied to the other ear's
 * balance by a mirror rule. That link is released again on disconnect.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.CROS.Implementation
{
    /// <inheritdoc cref="ICrosFeature" />
    public class CrosFeature : FeatureWithPresetsBase<ICrosFeaturePreset>, ICrosFeature, IBinauralDependencyResolutionListener
    {
        /// <summary>
        /// Never assigned in this class; the binaural composition fills it through the attribute,
        /// and the resolution callback below reads it.
        /// </summary>
        [NeedsBinauralDependency]
        // ReSharper disable once UnusedMember.Local - this field is used by the binaural composition establishment
        private readonly ICrosFeature _otherSide;

        /// <summary>
        /// Handle for the mirror link to the other ear's balance; null while no link exists.
        /// </summary>
        private IDisposable _balanceChangedBinauralAdjustmentDependency;

        /// <summary>
        /// Initializes a new instance of the <see cref="CrosFeature"/> class.
        /// </summary>
        public CrosFeature(CrosDeviceType crosDeviceType, IReadOnlyCollection<ICrosFeaturePreset> crosFeaturePresets, IAdjustmentFactory adjustmentFactory, IPositionMap<int> biCrosBalancePositionMap, Logger logger)
            : base(crosFeaturePresets)
        {
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));

            CrosDeviceType = crosDeviceType;

            // A null map leaves BiCrosBalance null, and every later balance step, here and in the
            // binaural callback, is then skipped.
            if (biCrosBalancePositionMap != null)
            {
                BiCrosBalance = adjustmentFactory.CreateAdjustment(biCrosBalancePositionMap, nameof(ICrosFeature), nameof(BiCrosBalance), default(int?), logger.BindCategory(nameof(CrosFeature)));
            }

            // One rule instance is built over the mode adjustments of all presets and shared by
            // every link created below; its predicate is true only for a position equal to BiCros.
            var biCrosMode = new EnableIfAnyAdjustmentMatchesPredicateRule<CrosBiCrosMode, int>(
                crosFeaturePresets.Select(preset => preset.CrosBiCrosMode).ToArray(),
                changingAdjustment => changingAdjustment.Position == CrosBiCrosMode.BiCros);

            if (BiCrosBalance != null)
            {
                foreach (var preset in crosFeaturePresets)
                {
                    // Each preset's mode adjustment gets its own link with the shared rule, so a
                    // mode change in any preset reaches the balance.
                    BiCrosBalance.DependsOn(preset.CrosBiCrosMode, biCrosMode);
                }
            }
        }

        /// <inheritdoc />
        public CrosDeviceType CrosDeviceType { get; }

        /// <inheritdoc />
        public IAdjustment<int> BiCrosBalance { get; }

        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            // The balance is mirrored from the other ear. This assumes the other side has a balance
            // adjustment when this side has one.
            if (BiCrosBalance == null)
            {
                return;
            }

            // The handle is kept so the link can be removed on disconnect; _otherSide must have
            // been filled before this runs.
            _balanceChangedBinauralAdjustmentDependency = BiCrosBalance.DependsOn(
                _otherSide.BiCrosBalance,
                MirrorPositionRule<int>.Common);
        }

        public void OnBinauralDisconnectReferences()
        {
            // Disposing removes the mirror link; nulling makes a second call a no-op and lets a
            // later resolution store a fresh handle.
            _balanceChangedBinauralAdjustmentDependency?.Dispose();
            _balanceChangedBinauralAdjustmentDependency = null;
        }

        public void OnDependenciesResolved()
        {
        }
    }
}
