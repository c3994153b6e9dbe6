/*
 * Keeps a linked flag for each preset plus a one-way linking flag, and saves or restores them as a
 * versioned entity keyed by preset index. Serializers are looked up in the shared application
 * cache by the runtime type of the serialization strategy. Turning linking off is scoped through
 * disposable transactions. When the other side's feature is also a PresetLinkingFeature and
 * other-side suppression is requested, one wrapper transaction covers both sides and disposes both
 * together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.PresetLinking.Implementation
{
    /// <summary>
    /// Pairs one suppression transaction per side so that a single Dispose call ends suppression on
    /// both hearing aids.
    /// </summary>
    class BinauralSuppressedPresetLinkingTransaction : IDisposable
    {
        private readonly IDisposable _firstSideSuppressedPresetLinkingTransaction;
        private readonly IDisposable _secondSideSuppressedPresetLinkingTransaction;
        /// <summary>
        /// Together with _isDisposing, makes Dispose idempotent: after the first full run, later
        /// calls return at once.
        /// </summary>
        private bool _isDisposed;
        private bool _isDisposing;

        internal BinauralSuppressedPresetLinkingTransaction(PresetLinkingFeature firstSidePresetLinkingFeature, PresetLinkingFeature secondSidePresetLinkingFeature,
            bool alsoIncludeOneWayLinking)
        {
            // Both sides are checked before either inner transaction is built, so a null second
            // side throws before the first side's transaction exists.
            firstSidePresetLinkingFeature.ThrowIfNull(nameof(firstSidePresetLinkingFeature));
            secondSidePresetLinkingFeature.ThrowIfNull(nameof(secondSidePresetLinkingFeature));
            _firstSideSuppressedPresetLinkingTransaction = new SuppressedPresetLinkingTransaction(firstSidePresetLinkingFeature, alsoIncludeOneWayLinking);
            _secondSideSuppressedPresetLinkingTransaction = new SuppressedPresetLinkingTransaction(secondSidePresetLinkingFeature, alsoIncludeOneWayLinking);
        }

        public void Dispose()
        {
            // _isDisposing also stops a nested call that arrives while the inner transactions are
            // being disposed from disposing them a second time.
            if (_isDisposed || _isDisposing)
            {
                return;
            }

            _isDisposing = true;
            // First side is disposed before second side, matching the order of construction.
            _firstSideSuppressedPresetLinkingTransaction.Dispose();
            _secondSideSuppressedPresetLinkingTransaction.Dispose();
            // Set only after both inner Dispose calls return; if one throws, _isDisposing stays
            // true, so later calls still return early.
            _isDisposed = true;
            _isDisposing = false;
        }
    }

    /// <summary>
    /// Implements preset linking feature
    /// </summary>
    public class PresetLinkingFeature : FeatureWithPresetsBase<IPresetLinkingFeaturePreset>,
        IPresetLinkingFeature, IPresetLinkingSuppression
    {
        #region Fields
        /// <summary>
        /// When null, GetSerializer registers only PresetLinkingFeatureEntityV1. When set, the list
        /// replaces that default instead of adding to it, so it must itself contain the entity
        /// type.
        /// </summary>
        private readonly IEnumerable<Type> _serializableTypesOverride;
        [NeedsDependency]
        private readonly IApplicationCache _applicationCache;
        /// <summary>
        /// Not required, so it may be null; it is used only when it is a concrete
        /// PresetLinkingFeature.
        /// </summary>
        [NeedsBinauralDependency(Required = false)]
        private readonly IPresetLinkingFeature _otherSidePresetLinkingFeature;
        #endregion

        #region Construction
        /// <summary>
        /// Creates an instance of <see cref="PresetLinkingFeature"/>
        /// </summary>
        /// <param name="featurePresets">Feature preset set.</param>
        /// <param name="adjustmentFactory">Adjustment factory.</param>
        /// <param name="logger">A logger.</param>
        /// <param name="serializableTypesOverride">Optional, may pass in a list of <see cref="Type"/>s which are serializable. Useful when you have custom adjustments that provide custom serialized types.</param>
        public PresetLinkingFeature(IEnumerable<IPresetLinkingFeaturePreset> featurePresets, IAdjustmentFactory adjustmentFactory, Logger logger,
            IEnumerable<Type> serializableTypesOverride = null
            ) : base(featurePresets)
        {
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            ICategorizedLogger categorizedLogger = logger.BindCategory(nameof(PresetLinkingFeature));

            _serializableTypesOverride = serializableTypesOverride;
            // Two position items, false and true, neither carrying parameter values. Together with
            // the empty value-provider list below, the one-way adjustment is not bound to any
            // parameters.
            var positionMap = new PositionMap<bool>(
                new Dictionary<bool, IPositionItem>
                {
                    {
                        false, new PositionItem(Enumerable.Empty<object>())
                    },
                    {
                        true, new PositionItem(Enumerable.Empty<object>())
                    }
                });


            IsOneWayPresetLinkingActive = adjustmentFactory.CreateAdjustment(
                Enumerable.Empty<IParameterValueProvider>(),
                positionMap,
                nameof(IPresetLinkingFeature),
                nameof(IsOneWayPresetLinkingActive),
                logger: categorizedLogger);
        }
        #endregion

        #region IPresetLinkingFeature Implementation
        /// <inheritdoc />
        public IAdjustment<bool> IsOneWayPresetLinkingActive { get; }

        /// <inheritdoc />
        public IReadOnlyList<int> GetLinkedPresetIndexes() => FeaturePresets.Where(p => p.IsPresetLinked.Position).Select(p => p.PresetIndex).AsReadOnlyList();

        /// <inheritdoc />
        public bool HasAtLeastTwoLinkedPresets => FeaturePresets.Count(p => p.IsPresetLinked.Position) >= 2;
        #endregion

        #region ISerializable implementation
        /// <inheritdoc />
        public void Serialize(Stream target, ISerializationStrategy serializationStrategy)
        {
            // Entity holds the one-way flag plus one dictionary entry per preset. For example,
            // presets 0, 1 and 2 with linked flags true, false and true give {0:true, 1:false,
            // 2:true}.
            PresetLinkingFeatureEntityV1 serializableEntity = new PresetLinkingFeatureEntityV1
            {
                IsOneWayPresetLinkingActive = IsOneWayPresetLinkingActive.Position,
                LinkedPresets = new Dictionary<int, bool>()
            };
            foreach (var featurePreset in FeaturePresets)
            {
                // Assigning through the indexer means a repeated preset index overwrites its
                // earlier entry instead of throwing.
                serializableEntity.LinkedPresets[featurePreset.PresetIndex] = featurePreset.IsPresetLinked.Position;
            }

            var serializer = GetSerializer(serializationStrategy);
            serializer.Serialize(serializableEntity, target);
        }

        /// <inheritdoc />
        public void Deserialize(Stream source, ISerializationStrategy serializationStrategy)
        {
            // Uses the same cached serializer as Serialize, so both directions use the same
            // registered types for a given strategy type.
            var serializer = GetSerializer(serializationStrategy);
            var serializableEntity = serializer.Deserialize(source);

            // The one-way flag is restored before any per-preset flag.
            IsOneWayPresetLinkingActive.Position = serializableEntity.IsOneWayPresetLinkingActive;
            foreach (var serializablePresetEntity in serializableEntity.LinkedPresets)
            {
                var presetIndex = serializablePresetEntity.Key;
                var isLinkedPresent = serializablePresetEntity.Value;
                // Each stored key is used directly as the index into FeaturePresets.
                IAdjustment<bool> isPresetLinkedAdjustment = FeaturePresets[presetIndex].IsPresetLinked;
                // A disabled adjustment keeps its current position, and the stored value for that
                // preset is ignored.
                if (isPresetLinkedAdjustment.Enabled)
                {
                    isPresetLinkedAdjustment.Position = isLinkedPresent;
                }
            }
        }

        private ISerializer<PresetLinkingFeatureEntityV1> GetSerializer(ISerializationStrategy serializationStrategy)
        {
            // The cache key is only the strategy's runtime type, so every strategy instance of one
            // type shares the serializer the lambda builds first.
            return _applicationCache
                .GetCache<Type, ISerializer<PresetLinkingFeatureEntityV1>>("PresetLinkingFeatureSerializers", 1)
                .AddOrGetExisting(serializationStrategy.GetType(),
                    () => serializationStrategy
                        .GetSerializer<PresetLinkingFeatureEntityV1>(_serializableTypesOverride ?? new[] { typeof(PresetLinkingFeatureEntityV1) })
                );
        }
        #endregion

        #region IPresetLinkingSuppression Implementation

        /// <inheritdoc />
        public bool IsPresetLinkingSuppressed { get; internal set; }

        /// <inheritdoc />
        public IDisposable BeginPresetLinkingSuppressionTransaction(bool alsoIncludeOneWayLinking = false, bool suppressOtherSideLinking = true)
        {
            // Both conditions must hold for binaural suppression: the flag is set and the other
            // side resolved to a PresetLinkingFeature. Otherwise suppression covers this side
            // only.
            if (suppressOtherSideLinking && _otherSidePresetLinkingFeature is PresetLinkingFeature otherSide)
            {
                return new BinauralSuppressedPresetLinkingTransaction(this, otherSide, alsoIncludeOneWayLinking);
            }

            return new SuppressedPresetLinkingTransaction(this, alsoIncludeOneWayLinking);
        }
        #endregion
    }
}
