/*
 * Builds the expansion adjustments for one preset and links them to the environment and to each
 * other. The constructor creates a standard expansion adjustment from its position map. It can
 * also create a private expansion adjustment and a unique-telecoil expansion adjustment, each only
 * when its position map is given. OnDependenciesResolved is called after the injected fields are
 * filled, and on its first call it registers the rules that keep these adjustments in step with
 * the environment. ExpansionRatio reads the ratio from the unique-telecoil provider when one
 * exists, and otherwise from the standard expansion provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules;
using Adjustments = PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PositionMaps = PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <seealso cref="PRINOZO.VirtualFitting.Features.Meco.IExpansionFeaturePreset" />
    public class ExpansionFeaturePreset : IExpansionFeaturePreset, IDependencyResolutionListener
    {
        [NeedsDependency] private readonly IExpansionFeature _expansionFeature;
        /// <summary>
        /// Optional dependency that may stay null; it is only handed to
        /// StandaloneExpansionDependsOnEnvironmentChangeRule.
        /// </summary>
        [NeedsDependency(Required = false)] private readonly IEnvironmentsFeature _environmentsFeature;
        [NeedsDependency] private readonly IEnvironmentsFeaturePreset _environmentsFeaturePreset;
        [NeedsDependency] private readonly PRINOZO.VirtualFitting.Features.PatientInfo.IPatientInformationFeature _patientInformationFeature;

        /// <summary>
        /// Makes OnDependenciesResolved register its rules on the first call only, so a repeated
        /// resolution does not add the same dependencies twice.
        /// </summary>
        private bool _areDependenciesResolvedAtLeastOnce = false;
        /// <summary>
        /// Stored only so it can be passed to StandaloneExpansionDependsOnEnvironmentChangeRule in
        /// OnDependenciesResolved.
        /// </summary>
        private readonly bool _isPiccolo;

        #region Standalone ER

        /// <summary>
        /// Assigned in CreateExpansionAdjustment and left null when no expansion position map is
        /// given.
        /// </summary>
        private Adjustments.IIndexedAdjustment<int> _expansion;
        /// <summary>
        /// Assigned only when the expansion map yields at least one parameter value provider; it is
        /// the provider at the map's expansion ratio index.
        /// </summary>
        private IParameterValueProvider<object> _expansionParameterValueProvider;

        /// <summary>
        /// Gets the expansion ratio parameter value that is currently in use in the VHA.
        /// </summary>
        public IReadOnlyList<double> ExpansionRatio
        {
            get
            {
                // A unique-telecoil provider exists only when its position map was passed to the
                // constructor, and it then takes priority over the standalone provider.
                if (_privateExpansionWithUniqueTelecoilParameterValueProvider == null)
                    return (IReadOnlyList<double>)_expansionParameterValueProvider.ParameterValue;
                else
                    return (IReadOnlyList<double>)_privateExpansionWithUniqueTelecoilParameterValueProvider.ParameterValue;
            }
        }

        /// <summary>
        /// Created only when a private expansion adjustment exists, on the first
        /// OnDependenciesResolved call.
        /// </summary>
        private StandaloneExpansionDependsOnEnvironmentChangeRule _expansionDependsOnEnvironmentChangeRule;

        #endregion

        #region Private ER

        /// <summary>
        /// Null when no private expansion position map is passed; every use goes through a null
        /// check.
        /// </summary>
        private readonly Adjustments.IIndexedAdjustment<int> _privateExpansion;

        #endregion

        #region Expansion With Unique Telecoil ER

        /// <summary>
        /// This field and the provider below are set together, and only when a unique-telecoil
        /// position map is given.
        /// </summary>
        private readonly Adjustments.IAdjustment<int> _privateExpansionWithUniqueTelecoilAdjustment;
        private readonly IParameterValueProvider<object> _privateExpansionWithUniqueTelecoilParameterValueProvider;

        #endregion

        /// <summary>
        /// Filled on the first read of OrderedAdjustments and reused after that.
        /// </summary>
        private IReadOnlyList<Adjustments.IIndexedAdjustment> _orderedAdjustments;

        //feature specific paramters
        private readonly bool _setMaxExpansionForTelecoilLoop = false;

        /// <summary>
        /// Required. Its ExpansionRatioParameter name is used to find the ratio inside the
        /// unique-telecoil map.
        /// </summary>
        private readonly IMecoControlsParameterIdentifierProvider ParameterIdentifierProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpansionFeaturePreset"/> class.
        /// </summary>
        /// <param name="presetIndex">Index of the Expansion preset.</param>
        /// <param name="adjustmentFactory">The adjustment factory.</param>
        /// <param name="expansionPositionMap">The expansion position map.</param>
        /// <param name="privateExpansionPositionMap">The private expansion position map.</param>
        /// <param name="mecoFeaturePresetParameterIdentifierProvider">The parameter identifier provider for Meco feature preset.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="ArgumentNullException">
        /// mecoFeaturePresetParameterIdentifierProvider
        /// </exception>
        public ExpansionFeaturePreset(int presetIndex, Adjustments.IAdjustmentFactory adjustmentFactory, PositionMaps.IPositionMap<int> expansionPositionMap, PositionMaps.IPositionMap<int> privateExpansionPositionMap, PositionMaps.IPositionMap<int> privateExpansionWithUniqueTelecoilPositionMap, IMecoControlsParameterIdentifierProvider mecoFeaturePresetParameterIdentifierProvider, bool setMaxExpansionForTelecoilLoop, bool isPiccolo, Logger logger = null)
        {
            // Falls back to the common logger when none is passed, so the adjustments below always
            // receive a categorized logger.
            logger = logger ?? Logger.Common();
            ICategorizedLogger loggerWithCategory = logger.BindCategory(nameof(ExpansionFeaturePreset));

            this.PresetIndex = presetIndex;
            // Checked before any adjustment is built, because the unique-telecoil branch reads the
            // parameter name from this provider.
            this.ParameterIdentifierProvider = mecoFeaturePresetParameterIdentifierProvider.ThrowIfNull(nameof(mecoFeaturePresetParameterIdentifierProvider));

            #region Expansion

            // Always called. The method itself returns early when the map is null.
            CreateExpansionAdjustment(presetIndex, adjustmentFactory, expansionPositionMap, loggerWithCategory);

            #endregion

            #region Private Expansion

            // Private expansion is optional. Without a map, the private-expansion rules in
            // OnDependenciesResolved are skipped.
            if (privateExpansionPositionMap != null)
            {
                this._privateExpansion = adjustmentFactory.CreateAdjustment<int>(
                    privateExpansionPositionMap,
                    interfaceName: nameof(IMecoFeaturePreset),
                    adjustmentName: "_privateExpansion",
                    presetIndex: presetIndex,
                    logger: loggerWithCategory);
            }

            #endregion

            #region Expansion With Unique Telecoil

            if (privateExpansionWithUniqueTelecoilPositionMap != null)
            {
                // The factory returns one provider per map parameter, so a parameter index from
                // GetParameterIndex also indexes this list.
                var privateExpansionWithUniqueTelecoilParameterValueProviders = adjustmentFactory.CreateParameterValueProviderListFromPositionMap(privateExpansionWithUniqueTelecoilPositionMap);
                var privateExpansionWithUniqueTelecoilPositionMapExpansionRatioIndex = privateExpansionWithUniqueTelecoilPositionMap.GetParameterIndex(ParameterIdentifierProvider.ExpansionRatioParameter.Name);
                // GetParameterIndex returns -1 when the name is absent. A missing ratio is treated
                // as bad feature data rather than a null provider.
                if (privateExpansionWithUniqueTelecoilPositionMapExpansionRatioIndex == -1)
                    throw new InvalidDataException($"The expansion ratio parameter {ParameterIdentifierProvider.ExpansionRatioParameter.Name} was not found in Melverex Meco feature data.");
                // The same provider list is passed to CreateAdjustment below, so ExpansionRatio
                // reads from a provider in the list that the adjustment was built with.
                _privateExpansionWithUniqueTelecoilParameterValueProvider = (IParameterValueProvider<object>)privateExpansionWithUniqueTelecoilParameterValueProviders[privateExpansionWithUniqueTelecoilPositionMapExpansionRatioIndex];

                this._privateExpansionWithUniqueTelecoilAdjustment = adjustmentFactory.CreateAdjustment<int>(
                    privateExpansionWithUniqueTelecoilParameterValueProviders,
                    privateExpansionWithUniqueTelecoilPositionMap,
                    interfaceName: nameof(IMecoFeaturePreset),
                    adjustmentName: "_privateExpansionWithUniqueTelecoilAdjustment",
                    presetIndex: presetIndex,
                    logger: loggerWithCategory);
            }

            #endregion

            // These flags are read only by OnDependenciesResolved, so setting them after the
            // adjustments are built is enough.
            _setMaxExpansionForTelecoilLoop = setMaxExpansionForTelecoilLoop;
            _isPiccolo = isPiccolo;
        }

        /// <summary>
        /// Creates the standard expansion adjustment and finds the ratio provider by trying several
        /// parameter names.
        /// </summary>
        private void CreateExpansionAdjustment(int presetIndex, Adjustments.IAdjustmentFactory adjustmentFactory, PositionMaps.IPositionMap<int> expansionPositionMap, ICategorizedLogger categorizedLogger)
        {
            // With a null map, both _expansion and _expansionParameterValueProvider stay null.
            if (expansionPositionMap == null) return;
            var parameterValueProviders = adjustmentFactory.CreateParameterValueProviderListFromPositionMap(expansionPositionMap);
            // An empty provider list skips the ratio lookup, but the adjustment is still created
            // with that empty list.
            if (parameterValueProviders.Count > 0)
            {
                // The names are tried in a fixed order and the first match wins. For example, a
                // map holding both "ExpansionRatio" and "ExpanderExpansionRatio" uses
                // "ExpansionRatio".
                var expansionPositionMapExpansionRatioIndex = expansionPositionMap.GetParameterIndex("ER");//Melverex
                if (expansionPositionMapExpansionRatioIndex == -1)
                    expansionPositionMapExpansionRatioIndex = expansionPositionMap.GetParameterIndex("ExpansionRatio");//Artemis
                if (expansionPositionMapExpansionRatioIndex == -1)
                    expansionPositionMapExpansionRatioIndex = expansionPositionMap.GetParameterIndex("ExpanderExpansionRatio");//Adept & Catalyst
                // When all three names return -1, the data is rejected instead of leaving the
                // provider null.
                if (expansionPositionMapExpansionRatioIndex == -1)
                    throw new InvalidDataException("The expansion ratio parameter was not found in Melverex data.");
                // The list holds non-generic providers, so the entry is cast to the object-typed
                // provider that ExpansionRatio reads.
                _expansionParameterValueProvider = (IParameterValueProvider<object>)parameterValueProviders[expansionPositionMapExpansionRatioIndex];
            }

            this._expansion = adjustmentFactory.CreateAdjustment<int>(parameterValueProviders,
                expansionPositionMap,
                interfaceName: nameof(IExpansionFeaturePreset),
                adjustmentName: "_expansion",
                presetIndex: presetIndex,
                logger: categorizedLogger);
        }

        /// <summary>
        /// Gets the expansion adjustment.
        /// </summary>
        /// <value>
        /// The expansion.
        /// </value>
        public Adjustments.IAdjustment<int> Expansion => this._expansion;

        /// <summary>
        /// Gets the ordered adjustments for MECO.
        /// Ordered as defined in the parameter data
        /// </summary>
        /// <value>
        /// The adjustments.
        /// </value>
        public IReadOnlyList<Adjustments.IIndexedAdjustment> OrderedAdjustments
        {
            // Builds a one-element array holding _expansion on the first read and returns that
            // same array afterwards.
            get
            {
                if (this._orderedAdjustments == null)
                {
                    this._orderedAdjustments = new Adjustments.IIndexedAdjustment[]
                    {
                        this._expansion
                    };
                }
                return this._orderedAdjustments;
            }
        }

        /// <summary>
        /// Gets the preset index.
        /// </summary>
        /// <value>
        /// The preset index.
        /// </value>
        public int PresetIndex { get; }

        /// <summary>
        /// Called when the feature host handles the dependency resolution.
        /// </summary>
        public void OnDependenciesResolved()
        {
            // The private-expansion rules are added only once. Both rule instances take the
            // environment and _expansion, and differ only in the type of the source they react to.
            if (!_areDependenciesResolvedAtLeastOnce)
            {
                this._privateExpansion?.DependsOn(this._expansion, new PrivateExpansionDependsOnExpansionAndEnvironmentRule<int>(this._environmentsFeaturePreset.Environment, this._expansion));
                this._privateExpansion?.DependsOn(this._environmentsFeaturePreset.Environment, new PrivateExpansionDependsOnExpansionAndEnvironmentRule<EnvironmentName>(this._environmentsFeaturePreset.Environment, this._expansion));
            }
            // The standalone environment rule for _expansion is added only when a private
            // expansion exists. It is ignored while deserializing, so loaded values are not
            // overwritten by environment changes.
            if (this._privateExpansion != null && !_areDependenciesResolvedAtLeastOnce)
            {
                _expansionDependsOnEnvironmentChangeRule = new StandaloneExpansionDependsOnEnvironmentChangeRule(_environmentsFeature, _expansionFeature, _patientInformationFeature, _setMaxExpansionForTelecoilLoop, _isPiccolo);
                this._expansion.DependsOn(this._environmentsFeaturePreset.Environment, _expansionDependsOnEnvironmentChangeRule.IgnoreWhenDeserializing());
            }
            // The two directions are split by serialization state. During normal edits, the rules
            // marked IgnoreWhenDeserializing push expansion and environment changes into the
            // unique-telecoil adjustment. During deserialization, only the rule marked
            // IgnoreWhenNotDeserializing copies the unique-telecoil value back into Expansion.
            if (this._privateExpansionWithUniqueTelecoilAdjustment != null && !_areDependenciesResolvedAtLeastOnce)
            {
                this._privateExpansionWithUniqueTelecoilAdjustment.DependsOn(this.Expansion, new UpdatePrivateExpansionWithUniqueTelecoilFromExpansionAdjustmentRule(this._environmentsFeaturePreset.Environment, null).IgnoreWhenDeserializing());
                this._privateExpansionWithUniqueTelecoilAdjustment.DependsOn(this._environmentsFeaturePreset.Environment, new UpdatePrivateExpansionWithUniqueTelecoilFromEnvironmentAdjustmentRule(this._expansion, null).IgnoreWhenDeserializing());
                this.Expansion.DependsOn(this._privateExpansionWithUniqueTelecoilAdjustment, new UpdateExpansionFromPrivateExpansionWithUniqueTelecoilRule(this._environmentsFeaturePreset.Environment).IgnoreWhenNotDeserializing());
            }
            // Set after the wiring, so every later call only sets this flag again.
            _areDependenciesResolvedAtLeastOnce = true;
        }
    }
}
