using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    /// <summary>
    /// Implementation of the <see cref="IVolumeControlFeaturePreset"/>.  Adds the volume control gain to the adjustable
    /// parameters in the preset.
    /// </summary>
    public class VolumeControlFeaturePreset : IVolumeControlFeaturePreset
    {
        /// <summary>
        /// Gets the gain.
        /// </summary>
        public IAdjustment<int> Gain => _gain;

        /// <summary>
        /// Gets the adjustments.
        /// </summary>
        public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments
        {
            get
            {
                // The list is built once and cached, so later changes to the gain are not
                // reflected in it. Null entries are filtered out.
                return _orderedAdjustments ??= new IIndexedAdjustment[]
                {
                    _gain,
                }.Where(a => a != null).AsReadOnlyList();
            }
        }

        /// <summary>
        /// Gets the index for this preset.
        /// </summary>
        public int PresetIndex { get; }

        #region IDependencyResolutionListener members

        /// <summary>
        /// Called when all <see cref="NeedsDependencyAttribute"/> dependencies have been resolved.
        /// </summary>
        public void OnDependenciesResolved()
        {
            // need to link changes of the volume control feature's shared gain to the preset gain
            if (Gain != null)
            {
                // The handler runs for every position change of the feature's shared gain, so each
                // preset follows the shared gain. It is only attached after dependency resolution
                // has set _volumeControlFeature.
                _volumeControlFeature.Gain.PositionChanged += (sender, args) => { Gain.Position = args.NewPosition; };
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeControlFeaturePreset"/> class.
        /// </summary>
        public VolumeControlFeaturePreset(
            int presetIndex,
            IPositionMap<int> gainPositionMap,
            IAdjustmentFactory adjustmentFactory,
            Logger logger)
        {
            // The map is checked before the index so that a null map is reported even when the
            // index is also invalid.
            gainPositionMap.ThrowIfNull(nameof(gainPositionMap));

            PresetIndex = presetIndex.ThrowIfNegative(nameof(presetIndex));
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            // Every gain adjustment created here logs under this class's category.
            var categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(nameof(VolumeControlFeaturePreset));

            // The preset index is passed so that each preset's gain adjustment is distinct from
            // the shared feature gain, which is created without an index.
            _gain = adjustmentFactory.CreateAdjustment<int>(
                gainPositionMap,
                nameof(IVolumeControlFeaturePreset),
                nameof(Gain),
                presetIndex,
                categorizedLogger);
        }

        #region Private fields

        /// <summary>
        /// The gain adjustment
        /// </summary>
        private readonly IIndexedAdjustment<int> _gain;

        /// <summary>
        /// Cached version of the ordered adjustments collection
        /// </summary>
        private IReadOnlyList<IIndexedAdjustment> _orderedAdjustments;

        /// <summary>
        /// The volume control feature
        /// </summary>
        [NeedsDependency]
        private readonly IVolumeControlFeature _volumeControlFeature;

        #endregion
    }
}
