/*
 * Keeps a hearing aid fitting's acoustic plumbing choices as adjustments: receiver type, vent,
 * earpiece, earbud, BTE connector, tube size and fit depth. Each adjustment is built only when its
 * position map is supplied, and all but fit depth share one event batcher. The public properties
 * expose the batched adjustments, while the handlers and dependency rules attach to the unbatched
 * ones. Vent, earbud, connector and tube size changes recompute one acoustic plumbing id and write
 * it to an optional parameter value provider; outside writes to that provider select matching
 * connector and tube positions, with a flag blocking the echo. Connector and tube changes also
 * refresh a measured spectrum and a connector parameter set. Rules are wired in the constructor
 * and in OnDependenciesResolved, then re-applied after each deserialization and on the first
 * qualifying audiogram change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.FitType;
using PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using ManufacturerDataArea = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation
{
    /// <summary>
    /// The listener interfaces bring in the callbacks that run after construction:
    /// OnDependenciesResolved, AfterMatrixChanged and the reset-to-factory transaction. Several
    /// public members are declared through IModelInputAcousticPlumbingData and
    /// IBteConnectorParameterSetProvider.
    /// </summary>
    public class AcousticOptionsFeature : IAcousticOptionsFeature, IFeature, IModelChangeNotifier, IModelInputAcousticPlumbingData, IBteConnectorParameterSetProvider, IDependencyResolutionListener, IMatrixChangeListener, IResetToFactorySettingsListener
    {
        #region Fields and initialization

        /// <summary>
        /// None of the NeedsDependency fields is assigned in the constructor. The code reads them
        /// only from event handlers and listener callbacks, after the dependencies are in place.
        /// </summary>
        [NeedsDependency]
        private readonly IAcousticPlumbingMeasurementProvider _acousticPlumbingMeasurementProvider;
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInfo;
        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        [NeedsDependency]
        private readonly IDeserializationNotifier _deserializationNotifier;
        [NeedsDependency]
        private readonly IRicReceiverDataProvider _ricReceiverDataProvider;
        /// <summary>
        /// These three dependencies are optional. Code that uses the provider and the measured data
        /// feature first checks them against null, directly or with ?.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IMatrixDefiningParameterValuesProvider _matrixDefiningParameterValuesProvider;
        [NeedsDependency(Required = false)]
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;
        [NeedsDependency(Required = false)]
        private readonly IMeasuredRealEarDataFeature _measuredRealEarDataFeature;

        /// <summary>
        /// Set by UpdateAcousticPlumbingSpectrum. It stays null for an adult earhook, or a thin
        /// tube with ThickTube13. AcousticPlumbingItemGain hands out a rounded copy, never this
        /// instance.
        /// </summary>
        private Spectrum _acousticPlumbingMeasurementSpectrum;

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        /// <summary>
        /// Holds the real parameter values taken from the current connector row.
        /// UpdateBteConnectorParameterSet clears and refills it.
        /// </summary>
        public AnchoredInstrumentValues BteConnectorParameterSet { get; } = new AnchoredInstrumentValues();

        /// <summary>
        /// Not readonly, because AfterMatrixChanged replaces it with the new configuration after
        /// re-enabling receiver types and earbuds.
        /// </summary>
        private IHearingAidConfiguration _hearingAidConfiguration;

        /// <summary>
        /// Optional. When it is null, no plumbing id is computed or read back, and the BTE
        /// connector map is matched by its MDA id column instead.
        /// </summary>
        private readonly IParameterValueProvider<uint> _acousticPlumbingIdPvp;
        private readonly IFitTypeParameterProcessor _fitTypeParameterProcessor;

        /// <summary>
        /// Column indices into a position item's ParameterValues, each looked up once in the
        /// constructor. An index stays 0 when its map is absent or the condition guarding its
        /// lookup is false.
        /// </summary>
        private readonly int _vent_ConsideredOpenIndex;
        private readonly int _vent_VentIdIndex;
        private readonly int _earbud_ConsideredOpenIndex;
        private readonly int _earbud_MdaEarbudIdIndex;
        private readonly int _tubeSize_AcousticPlumbingIdOpenIndex;
        private readonly int _tubeSize_AcousticPlumbingIdOccludedIndex;
        private readonly int _earpiece_EarpieceIndex;
        private readonly int _earpiece_AcousticPlumbingIdOpenIndex;
        private readonly int _earpiece_AcousticPlumbingIdOccludedIndex;
        private readonly int _bteConnector_AcousticPlumbingIdIndex;
        private readonly int _bteConnector_MdaIdIndex;

        /// <summary>
        /// Built in OnDependenciesResolved and kept in fields so the deserialization and audiogram
        /// handlers can apply them again later.
        /// </summary>
        private EarbudDependsOnEarpieceRule _earbudDependsOnEarpieceRule;
        private EarpieceDependsOnRicReceiverTypeRule _earpieceDependsOnRicReceiverTypeRule;
        private VentPositionDependsOnAudiogramRule _ventPositionDependsOnAudiogramRule;
        private VentEnabledDependsOnEarpieceRule _ventEnabledDependsOnEarpieceRule;
        private EarbudPositionDependsOnAudiogramForStockCicRule _earbudPositionDependsOnAudiogramForStockCicRule;

        /// <summary>
        /// Gates the noise generator level work in the first deserialization and in
        /// AfterMatrixChanged.
        /// </summary>
        private readonly bool _canSetNoiseGenLevel;
        /// <summary>
        /// Second element of each DecorateAdjustmentForBatch tuple. Handlers, DependsOn rules and
        /// all internal reads go through these, not through the batched public properties.
        /// </summary>
        private readonly IAdjustment<RicReceiverType> _unbatchedRicReceiverType;
        private readonly IAdjustment<ModelingVent> _unbatchedModelingVent;
        private readonly IAdjustment<Earbud> _unbatchedEarbud;
        private readonly IAdjustment<BteConnector> _unbatchedBteConnector;
        private readonly IAdjustment<TubeSize> _unbatchedTubeSize;
        private readonly IAdjustment<Earpiece> _unbatchedEarpiece;

        /// <summary>
        /// Re-entrance guard. It is true only while RecalculateAcousticPlumbingId writes the
        /// provider, so AcousticPlumbingIdPvpParameterValueChanged ignores that write.
        /// </summary>
        private bool _thisClassCurrentlySettingAcousticPlumbingPvp = false;

        /// <summary>
        /// Maps a connector column index to its '#'-prefixed identifier. It stays null when no
        /// connector map was supplied, which UpdateBteConnectorParameterSet treats as nothing to
        /// do.
        /// </summary>
        private Dictionary<int, ParameterIdentifier> _bteConnectorExtraParameters;

        public AcousticOptionsFeature(
            IHearingAidConfiguration hearingAidConfiguration,
            IPositionMap<RicReceiverType> positionMapForRicReceiverType,
            IPositionMap<ModelingVent> positionMapForModelingVent,
            IPositionMap<Earpiece> positionMapForEarpiece,
            IPositionMap<Earbud> positionMapForEarbud,
            IPositionMap<BteConnector> positionMapForBteConnector,
            IPositionMap<TubeSize> positionMapForTubeSize,
            IPositionMap<FitDepth> positionMapForFitDepth,
            IParameterValueProvider<uint> acousticPlumbingIdPvp,
            IFitTypeParameterProcessor fitTypeParameterProcessor,
            IAdjustmentFactory adjustmentFactory,
            IPositionMapFactory positionMapFactory,
            ParameterIdentifier earbudParameterIdentifier,
            ParameterIdentifier earpieceParameterIdentifier,
            ParameterIdentifier ventIdParameterIdentifier,
            bool canSetNoiseGenLevel,
            Logger logger)
        {
            // Only these three, plus hearingAidConfiguration and fitTypeParameterProcessor, are
            // checked. Every position map and the plumbing id provider may be null.
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            positionMapFactory.ThrowIfNull(nameof(positionMapFactory));
            logger.ThrowIfNull(nameof(logger));

            ICategorizedLogger log = logger.BindCategory(nameof(AcousticOptionsFeature));


            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            _acousticPlumbingIdPvp = acousticPlumbingIdPvp;
            _fitTypeParameterProcessor = fitTypeParameterProcessor.ThrowIfNull(nameof(fitTypeParameterProcessor));
            _canSetNoiseGenLevel = canSetNoiseGenLevel;

            // One batcher is shared by all batched adjustments. FitDepth is created directly and
            // is never decorated.
            IAdjustmentEventBatcher batcher = adjustmentFactory.CreateNewEventBatcher();

            // The handler maps an outside plumbing id onto connector and tube size positions.
            if (_acousticPlumbingIdPvp != null)
            {
                _acousticPlumbingIdPvp.ParameterValueChanged += AcousticPlumbingIdPvpParameterValueChanged;
            }

            // Each block runs only when its map was supplied, so any adjustment property may stay
            // null; most later code checks for this.
            if (positionMapForRicReceiverType != null)
            {
                (RicReceiverType, _unbatchedRicReceiverType) = batcher.DecorateAdjustmentForBatch(adjustmentFactory.CreateAdjustment(positionMapForRicReceiverType, nameof(IAcousticOptionsFeature), nameof(RicReceiverType)));
            }

            if (positionMapForModelingVent != null)
            {
                IPositionMap<ModelingVent> ventPositionMapToUse = positionMapForModelingVent;

                // Only multi-column vent maps get the vent id index and the custom best-position
                // search. For single-column maps _vent_VentIdIndex stays 0 and the map's own
                // behavior is kept.
                if (positionMapForModelingVent.NumberOfValuesPerItem > 1)
                {
                    _vent_VentIdIndex = positionMapForModelingVent.GetParameterIndex(ventIdParameterIdentifier);
                    ventPositionMapToUse = positionMapFactory.OverrideFindBestPositionBehavior(positionMapForModelingVent, VentFindBestPositionOverride);
                }

                (ModelingVent, _unbatchedModelingVent) = batcher.DecorateAdjustmentForBatch(adjustmentFactory.CreateAdjustment(ventPositionMapToUse, nameof(IAcousticOptionsFeature), nameof(ModelingVent), log));
                // Looked up on the original map, whose columns the override wrapper reads by the
                // same indices.
                _vent_ConsideredOpenIndex = positionMapForModelingVent.GetParameterIndex("#ConsideredOpen");

                // Subscribed on the unbatched adjustment, so the handler sees each change directly
                // rather than through the batcher.
                _unbatchedModelingVent.PositionChanged += ModelingVent_PositionChanged;
            }

            if (positionMapForEarpiece != null)
            {
                // Earpiece lookups always go through the override, which matches rows by the
                // earpiece id column.
                IPositionMap<Earpiece> earpiecePositionMapToUse = positionMapFactory.OverrideFindBestPositionBehavior(
                    positionMapForEarpiece, EarpieceFindBestPositionOverride);

                (Earpiece, _unbatchedEarpiece) = batcher.DecorateAdjustmentForBatch(adjustmentFactory.CreateAdjustment(earpiecePositionMapToUse, nameof(IAcousticOptionsFeature), nameof(Earpiece), log));

                _earpiece_EarpieceIndex = positionMapForEarpiece.GetParameterIndex(earpieceParameterIdentifier);

                // The open and occluded plumbing id columns are only needed when a plumbing id
                // provider exists; otherwise both indices stay 0.
                if (_acousticPlumbingIdPvp != null)
                {
                    _earpiece_AcousticPlumbingIdOpenIndex = positionMapForEarpiece.GetParameterIndex("#MDAAcousticPlumbingId_Open");
                    _earpiece_AcousticPlumbingIdOccludedIndex = positionMapForEarpiece.GetParameterIndex("#MDAAcousticPlumbingId_Occluded");
                }
            }

            if (positionMapForEarbud != null)
            {
                IPositionMap<Earbud> earbudPositionMapToUse = positionMapFactory.OverrideFindBestPositionBehavior(
                    positionMapForEarbud, EarbudFindBestPositionOverride);

                (Earbud, _unbatchedEarbud) = batcher.DecorateAdjustmentForBatch(adjustmentFactory.CreateAdjustment(earbudPositionMapToUse, nameof(IAcousticOptionsFeature), nameof(Earbud), log));
                _unbatchedEarbud.PositionChanged += Earbud_PositionChanged;

                _earbud_MdaEarbudIdIndex = positionMapForEarbud.GetParameterIndex(earbudParameterIdentifier);
                _earbud_ConsideredOpenIndex = positionMapForEarbud.GetParameterIndex("#ConsideredOpen");
            }

            if (positionMapForBteConnector != null)
            {

                if (_acousticPlumbingIdPvp != null)
                {
                    // With a provider, the connector row's plumbing id column is used both to
                    // derive the id and to find a connector from an outside id.
                    _bteConnector_AcousticPlumbingIdIndex =
                        positionMapForBteConnector.GetParameterIndex("#MDAAcousticPlumbingId");
                }
                else
                {
                    // Only look up the index of BteConnector when not using the AcousticPlumbingIdPvp
                    _bteConnector_MdaIdIndex =
                        positionMapForBteConnector.GetParameterIndex(ManufacturerDataArea.Mda.BteConnectorId);
                    // Reassigning the parameter means the batched adjustment and
                    // CollectBteConnectorExtraParameters both get the overriding map.
                    positionMapForBteConnector = positionMapFactory.OverrideFindBestPositionBehavior(
                        positionMapForBteConnector, BteConnectorFindBestPositionOverride);
                }

                (BteConnector, _unbatchedBteConnector) = batcher.DecorateAdjustmentForBatch(
                    adjustmentFactory.CreateAdjustment(
                        positionMapForBteConnector, 
                        nameof(IAcousticOptionsFeature), 
                        nameof(BteConnector),
                        log));

                // Fires on every connector change, including deserialization, to refresh the
                // spectrum and parameter set.
                _unbatchedBteConnector.PositionChanged += BteConnector_PositionChanged;

                // Runs after the index lookups above, because it skips the plumbing id column by
                // its index.
                CollectBteConnectorExtraParameters(positionMapForBteConnector);
            }

            if (positionMapForTubeSize != null)
            {
                (TubeSize, _unbatchedTubeSize) = batcher.DecorateAdjustmentForBatch(adjustmentFactory.CreateAdjustment(positionMapForTubeSize, nameof(IAcousticOptionsFeature), nameof(TubeSize), log));
                // The tube size handler refreshes the spectrum and the plumbing id.
                _unbatchedTubeSize.PositionChanged += TubeSize_PositionChanged;

                if (_acousticPlumbingIdPvp != null)
                {
                    // Same open and occluded column pair as the earpiece, chosen by fit type in
                    // RecalculateAcousticPlumbingId.
                    _tubeSize_AcousticPlumbingIdOpenIndex = positionMapForTubeSize.GetParameterIndex("#MDAAcousticPlumbingId_Open");
                    _tubeSize_AcousticPlumbingIdOccludedIndex = positionMapForTubeSize.GetParameterIndex("#MDAAcousticPlumbingId_Occluded");
                }
            }

            if (positionMapForFitDepth != null)
            {
                // Fit depth gets no handler and takes no part in the plumbing id or the rules.
                FitDepth = adjustmentFactory.CreateAdjustment(positionMapForFitDepth, nameof(IAcousticOptionsFeature), nameof(FitDepth));
            }

            // Only the connector-based rules are wired here. The rest need injected features and
            // wait for OnDependenciesResolved.
            ApplyRules();
        }
        /// <summary>
        /// Finds the vent whose id column equals the incoming id. Exactly one match is returned
        /// even when disabled. With several matches, the first enabled one in OrderedPositions
        /// order wins. With no match, or none enabled, the current position is kept. Example: id 5
        /// matches rows A (disabled) and B (enabled), so B is returned.
        /// </summary>
        private ModelingVent VentFindBestPositionOverride(IPositionMap<ModelingVent> positionMap, IEnumerable<object> parameterValues)
        {
            // Convert.ToInt32 with the invariant culture accepts boxed numbers or numeric strings
            // alike, so the row and the incoming value compare as integers.
            int mdaVentId = Convert.ToInt32(parameterValues.ElementAt(_vent_VentIdIndex),
                CultureInfo.InvariantCulture);

            ModelingVent[] valuesToTryFirst = positionMap.OrderedPositions
                .Where(pos =>
                    Convert.ToInt32(
                        positionMap[pos].ParameterValues[_vent_VentIdIndex],
                        CultureInfo.InvariantCulture) == mdaVentId)
                .ToArray();

            // A single match is returned without checking Enabled.
            if (valuesToTryFirst.Length == 1)
            {
                return valuesToTryFirst[0];
            }

            ModelingVent enabled = valuesToTryFirst.FirstOrDefault(pos => positionMap[pos].Enabled);

            if (enabled != null)
            {
                return enabled;
            }

            // Keeping the current position means an unmatched id leaves the vent unchanged.
            return _unbatchedModelingVent.Position;
        }

        /// <summary>
        /// Same search as the vent override, keyed by the earpiece id column: a single match is
        /// returned even when disabled, otherwise the first enabled match, otherwise the current
        /// earpiece.
        /// </summary>
        private Earpiece EarpieceFindBestPositionOverride(IPositionMap<Earpiece> positionMap, IEnumerable<object> paramValues)
        {
            int mdaEarpieceId = Convert.ToInt32(paramValues.ElementAt(_earpiece_EarpieceIndex),
                CultureInfo.InvariantCulture);

            Earpiece[] valuesToTryFirst = positionMap.OrderedPositions
                .Where(pos =>
                    Convert.ToInt32(
                        positionMap[pos].ParameterValues[_earpiece_EarpieceIndex],
                        CultureInfo.InvariantCulture) == mdaEarpieceId)
                .ToArray();

            if (valuesToTryFirst.Length == 1)
            {
                return valuesToTryFirst[0];
            }

            Earpiece enabled = valuesToTryFirst.FirstOrDefault(pos => positionMap[pos].Enabled);

            if (enabled != null)
            {
                return enabled;
            }

            return _unbatchedEarpiece.Position;
        }

        /// <summary>
        /// Unlike the vent and earpiece overrides, only enabled positions are searched. The first
        /// whose MDA earbud id column matches wins, and a single disabled match is never chosen.
        /// With no match the current earbud is kept.
        /// </summary>
        private Earbud EarbudFindBestPositionOverride(IPositionMap<Earbud> positionMap, IEnumerable<object> paramValues)
        {
            int mdaEarbudId = Convert.ToInt32(paramValues.ElementAt(_earbud_MdaEarbudIdIndex),
                CultureInfo.InvariantCulture);

            return positionMap.GetEnabledPositions().FirstOrDefault(pos =>
                       Convert.ToInt32(
                           positionMap[pos].ParameterValues[_earbud_MdaEarbudIdIndex],
                           CultureInfo.InvariantCulture) == mdaEarbudId)
                   ?? _unbatchedEarbud.Position;
        }

        /// <summary>
        /// Used only when no plumbing id provider exists. It searches enabled connectors for the
        /// first matching MDA connector id and otherwise keeps the current connector.
        /// </summary>
        private BteConnector BteConnectorFindBestPositionOverride(
            IPositionMap<BteConnector> positionMap, IEnumerable<object> paramValues)
        {
            int mdaBteConnectorId = Convert.ToInt32(paramValues.ElementAt(_bteConnector_MdaIdIndex), CultureInfo.InvariantCulture);

            return positionMap.GetEnabledPositions().FirstOrDefault(pos =>
                       Convert.ToInt32(
                           positionMap[pos].ParameterValues[_bteConnector_MdaIdIndex],
                           CultureInfo.InvariantCulture) == mdaBteConnectorId)
                   ?? _unbatchedBteConnector.Position;
        }

        private void ApplyRules()
        {
            // Tube size enabling follows the connector; it is wired only when both maps were
            // supplied.
            if (_unbatchedBteConnector != null && _unbatchedTubeSize != null)
            {
                _unbatchedTubeSize.DependsOn(_unbatchedBteConnector, TubeSizePositionEnabledDependsOnBteConnectorPositionRule.Common);
            }

            if (_unbatchedEarpiece != null && _unbatchedBteConnector != null)
            {
                // The earpiece also follows the connector, using the shared Common rule instance.
                _unbatchedEarpiece.DependsOn(_unbatchedBteConnector, EarpieceDependsOnBteConnectorRule.Common);
            }
        }

        /// <summary>
        /// Skipped while deserializing, so loaded values are not overwritten. Otherwise it
        /// recomputes the plumbing id, because the earbud decides open or occluded, and then pushes
        /// fit-type parameters unless a factory reset is running.
        /// </summary>
        private void Earbud_PositionChanged(object sender, PositionChangedEventArgs<Earbud> e)
        {
            if (e.IsDeserializing)
            {
                return;
            }

            RecalculateAcousticPlumbingId();
            if (!IsResetToFactorySettingsInProgress)
            {
                _fitTypeParameterProcessor.SetParametersDependentOnFitType(FitTypeBasedOnCurrentVentOrEarbud());
            }
        }

        private void ModelingVent_PositionChanged(object sender, PositionChangedEventArgs<ModelingVent> e)
        {
            if (e.IsDeserializing)
            {
                return;
            }

            // The fit type is set only on the transition from an Unknown vent to a known one. The
            // new position with a null earbud is passed in, so the result depends only on the
            // new vent row's ConsideredOpen value.
            if ((e.OldPosition == PRINOZO.VirtualFitting.ComponentFramework.Data.ModelingVent.Unknown &&
                 (e.NewPosition != PRINOZO.VirtualFitting.ComponentFramework.Data.ModelingVent.Unknown)))
            {
                // During a factory reset neither the fit type nor the dependent parameters are
                // written.
                if (IsResetToFactorySettingsInProgress == false)
                {
                    _fitTypeParameterProcessor.SetFitType(FitTypeBasedOnVentOrEarbud(null, e.NewPosition));
                }
            }

            // Runs for every non-deserializing vent change, since the vent can flip the fit type
            // and so switch between the open and occluded plumbing id columns.
            RecalculateAcousticPlumbingId();
            if (!IsResetToFactorySettingsInProgress)
            {
                _fitTypeParameterProcessor.SetParametersDependentOnFitType(FitTypeBasedOnCurrentVentOrEarbud());
            }
        }

        /// <summary>
        /// The spectrum and the parameter set are refreshed even while deserializing, so loaded
        /// connector data yields a matching model input. Only the plumbing id write is skipped
        /// then.
        /// </summary>
        private void BteConnector_PositionChanged(object sender, PositionChangedEventArgs<BteConnector> e)
        {
            UpdateAcousticPlumbingSpectrum();
            UpdateBteConnectorParameterSet();
            if (e.IsDeserializing)
            {
                return;
            }

            RecalculateAcousticPlumbingId();
        }

        /// <summary>
        /// As with the connector, the spectrum is refreshed even during deserialization and only
        /// the id recompute is skipped.
        /// </summary>
        private void TubeSize_PositionChanged(object sender, PositionChangedEventArgs<TubeSize> e)
        {
            // Relies on both the connector and tube size adjustments existing, because
            // UpdateAcousticPlumbingSpectrum reads both positions.
            UpdateAcousticPlumbingSpectrum();

            if (e.IsDeserializing)
            {
                return;
            }

            RecalculateAcousticPlumbingId();
        }

        /// <summary>
        /// Batched views built in the constructor. Each is null when its position map was not
        /// supplied.
        /// </summary>
        public IAdjustment<RicReceiverType> RicReceiverType { get; }

        public IAdjustment<ModelingVent> ModelingVent { get; }

        public IAdjustment<Earbud> Earbud { get; }

        public IAdjustment<BteConnector> BteConnector { get; }

        public IAdjustment<TubeSize> TubeSize { get; }

        public IAdjustment<Earpiece> Earpiece { get; }

        public IAdjustment<FitDepth> FitDepth { get; }

        #endregion

        #region Measurements

        /// <summary>
        /// When a V1 optimization sub-feature has measured vent correction enabled, the earbud
        /// comes from the VentVector lookup for the measured index and shell code. Otherwise it is
        /// Unknown when the earbud adjustment is missing or disabled, and the current earbud in all
        /// other cases.
        /// </summary>
        public Earbud EarbudForVentOut
        {
            get
            {
                if (_measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV1SubFeature acousticModelOptimizationV1SubFeature && acousticModelOptimizationV1SubFeature.IsMeasuredVentCorrectionEnabled)
                {
                    VentVector.LookupAcousticConfigurationForShellCode(acousticModelOptimizationV1SubFeature.MeasuredVentVectorIndex, _hearingAidConfiguration.ShellCode, out ModelingVent _, out Earbud earbud, out RicReceiverType _, out Earpiece _);
                    return earbud;
                }
                else if (!(_unbatchedEarbud?.Enabled ?? false))
                {
                    return PRINOZO.VirtualFitting.ComponentFramework.Data.Earbud.Unknown;
                }

                return _unbatchedEarbud.Position;
            }
        }

        /// <summary>
        /// Same three-way choice as EarbudForVentOut, taking the vent from the measured lookup,
        /// Unknown, or the current vent.
        /// </summary>
        public ModelingVent ModelingVentForVentOut
        {
            get
            {
                if (_measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV1SubFeature acousticModelOptimizationV1SubFeature && acousticModelOptimizationV1SubFeature.IsMeasuredVentCorrectionEnabled)
                {
                    VentVector.LookupAcousticConfigurationForShellCode(acousticModelOptimizationV1SubFeature.MeasuredVentVectorIndex, _hearingAidConfiguration.ShellCode, out ModelingVent modelingVent, out Earbud _, out RicReceiverType _, out Earpiece _);
                    return modelingVent;
                }
                else if (!(_unbatchedModelingVent?.Enabled ?? false))
                {
                    return PRINOZO.VirtualFitting.ComponentFramework.Data.ModelingVent.Unknown;
                }

                return _unbatchedModelingVent.Position;
            }
        }

        /// <summary>
        /// Same three-way choice for the receiver type: measured lookup, Unknown when missing or
        /// disabled, otherwise the current receiver.
        /// </summary>
        public RicReceiverType RicReceiverTypeForVentOut
        {
            get
            {
                if (_measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV1SubFeature acousticModelOptimizationV1SubFeature && acousticModelOptimizationV1SubFeature.IsMeasuredVentCorrectionEnabled)
                {
                    VentVector.LookupAcousticConfigurationForShellCode(acousticModelOptimizationV1SubFeature.MeasuredVentVectorIndex, _hearingAidConfiguration.ShellCode, out ModelingVent _, out Earbud _, out RicReceiverType ricReceiverType, out Earpiece _);
                    return ricReceiverType;
                }
                else if (!(_unbatchedRicReceiverType?.Enabled ?? false))
                {
                    return PRINOZO.VirtualFitting.ComponentFramework.Data.RicReceiverType.Unknown;
                }

                return _unbatchedRicReceiverType.Position;
            }
        }

        #endregion

        #region IModelInputAcousticPlumbingData

        /// <summary>
        /// Decides openness from one earbud, vent and earpiece set. The measured set is used when
        /// includeMeasuredData is true and the V1 sub-feature reports measured data active. Note
        /// this tests IsMeasuredDataActive, not the vent correction flag the ForVentOut properties
        /// use. Otherwise the current adjustments are used.
        /// </summary>
        public bool IsOpen(bool includeMeasuredData = true)
        {
            Earbud earbud;
            ModelingVent modelingVent;
            Earpiece earpiece;

            // The cast to the base interface reaches IsMeasuredDataActive through
            // IAcousticModelOptimizationSubFeature.
            if (includeMeasuredData && _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV1SubFeature acousticModelOptimizationV1SubFeature && ((IAcousticModelOptimizationSubFeature)acousticModelOptimizationV1SubFeature).IsMeasuredDataActive)
            {
                VentVector.LookupAcousticConfigurationForShellCode(acousticModelOptimizationV1SubFeature.MeasuredVentVectorIndex, _hearingAidConfiguration.ShellCode, out modelingVent, out earbud, out RicReceiverType _, out earpiece);
            }
            else
            {
                earbud = _unbatchedEarbud.GetEarbud();
                modelingVent = _unbatchedModelingVent.GetModelingVent();
                earpiece = _unbatchedEarpiece.GetEarpiece(_hearingAidConfiguration.ShellCode);
            }

            // With an Earbud earpiece the dome decides. Any other earpiece is open only when the
            // vent is exactly Open.
            if (earpiece == PRINOZO.VirtualFitting.ComponentFramework.Data.Earpiece.Earbud)
            {
                return earbud.IsOpenDome;
            }

            return modelingVent == PRINOZO.VirtualFitting.ComponentFramework.Data.ModelingVent.Open;
        }

        /// <summary>
        /// Returns a new Spectrum on each read, with levels rounded to two decimals, e.g. 12.3456
        /// becomes 12.35. Math.Round rounds exact midpoints to even by default. The result is null
        /// while no measurement spectrum is cached.
        /// </summary>
        public Spectrum AcousticPlumbingItemGain => _acousticPlumbingMeasurementSpectrum == null
            ? null
            : new Spectrum(
                _acousticPlumbingMeasurementSpectrum.Levels
                    .SelectToArray(a => Math.Round(a, 2)), _acousticPlumbingMeasurementSpectrum.Definition);

        #endregion

        /// <summary>
        /// Picks the first nonzero id in a fixed order: tube size, then BTE connector, then
        /// earpiece. Zero means nothing selected, and a zero result is still written to the
        /// provider.
        /// </summary>
        private void RecalculateAcousticPlumbingId()
        {
            if (_acousticPlumbingIdPvp == null)
            {
                return;
            }

            uint acousticPlumbingId = 0;

            if (_unbatchedTubeSize != null)
            {
                // The tube row's first column acts as the test for a real tube. If it is 0, the
                // tube is treated as none and the connector is tried.
                IPositionItem tubeSizePositionMap = _unbatchedTubeSize.PositionMap[_unbatchedTubeSize.Position];
                if (Convert.ToInt32(tubeSizePositionMap.ParameterValues[0],
                        CultureInfo.InvariantCulture) != 0)
                {
                    // Example: a tube row whose first column is nonzero with a fit type of Open
                    // yields its open column, e.g. 42; otherwise the occluded column.
                    acousticPlumbingId = Convert.ToUInt32(FitTypeBasedOnCurrentVentOrEarbud() == FitType.FitType.Open
                        ? tubeSizePositionMap.ParameterValues[_tubeSize_AcousticPlumbingIdOpenIndex]
                        : tubeSizePositionMap.ParameterValues[_tubeSize_AcousticPlumbingIdOccludedIndex],
                        CultureInfo.InvariantCulture);
                }
            }

            // The connector contributes only when the tube gave nothing and its own plumbing id
            // column is nonzero.
            if (acousticPlumbingId == 0 && _unbatchedBteConnector != null)
            {
                IPositionItem bteConnectorPositionMap =
                    _unbatchedBteConnector.PositionMap[_unbatchedBteConnector.Position];
                if (Convert.ToInt32(bteConnectorPositionMap.ParameterValues[_bteConnector_AcousticPlumbingIdIndex],
                        CultureInfo.InvariantCulture) != 0)
                {
                    acousticPlumbingId =
                        Convert.ToUInt32(bteConnectorPositionMap.ParameterValues[
                                _bteConnector_AcousticPlumbingIdIndex],
                            CultureInfo.InvariantCulture);
                }
            }

            // The earpiece is the last fallback and is taken even if its value is 0, choosing the
            // open or occluded column like the tube.
            if (acousticPlumbingId == 0 && _unbatchedEarpiece != null)
            {
                IPositionItem earpiecePositionMap =
                    _unbatchedEarpiece.PositionMap[_unbatchedEarpiece.Position];
                acousticPlumbingId = Convert.ToUInt32(FitTypeBasedOnCurrentVentOrEarbud() == FitType.FitType.Open
                        ? earpiecePositionMap.ParameterValues[_earpiece_AcousticPlumbingIdOpenIndex]
                        : earpiecePositionMap.ParameterValues[_earpiece_AcousticPlumbingIdOccludedIndex],
                    CultureInfo.InvariantCulture);
            }

            // The flag makes AcousticPlumbingIdPvpParameterValueChanged ignore this write. The
            // finally clears it even if the setter throws.
            _thisClassCurrentlySettingAcousticPlumbingPvp = true;
            try
            {
                _acousticPlumbingIdPvp.ParameterValue = acousticPlumbingId;
            }
            finally
            {
                _thisClassCurrentlySettingAcousticPlumbingPvp = false;
            }
        }

        /// <summary>
        /// Feeds the current positions, or null for a missing adjustment, into the shared decision
        /// below.
        /// </summary>
        private FitType.FitType FitTypeBasedOnCurrentVentOrEarbud()
        {
            return FitTypeBasedOnVentOrEarbud(_unbatchedEarbud?.Position, _unbatchedModelingVent?.Position);
        }

        /// <summary>
        /// The earbud's ConsideredOpen column decides when an earbud adjustment exists and an
        /// earbud is given. The one exception is an Unknown earbud alongside a known vent, where
        /// the vent's ConsideredOpen column decides. Example: earbud Unknown and vent null still
        /// uses the earbud row. The vent handler passes a null earbud, so the vent always decides
        /// there.
        /// </summary>
        private FitType.FitType FitTypeBasedOnVentOrEarbud(Earbud earbud, ModelingVent modelingVent)
        {
            if (_unbatchedEarbud != null && earbud != null &&
                ((earbud == PRINOZO.VirtualFitting.ComponentFramework.Data.Earbud.Unknown && modelingVent != null &&
                  modelingVent != PRINOZO.VirtualFitting.ComponentFramework.Data.ModelingVent.Unknown)
                 == false))
            {
                return Convert.ToBoolean(_unbatchedEarbud.PositionMap[earbud].ParameterValues[_earbud_ConsideredOpenIndex],
                    CultureInfo.InvariantCulture)
                    ? FitType.FitType.Open
                    : FitType.FitType.Occluded;
            }

            // With no usable earbud, a vent adjustment and a vent value are required; otherwise
            // this throws.
            if (_unbatchedModelingVent == null || modelingVent == null)
            {
                throw new InvalidOperationException("Earbud and Vent should not both be null.");
            }

            return Convert.ToBoolean(
                _unbatchedModelingVent.PositionMap[modelingVent].ParameterValues[_vent_ConsideredOpenIndex],
                CultureInfo.InvariantCulture)
                ? FitType.FitType.Open
                : FitType.FitType.Occluded;
        }

        /// <summary>
        /// Applies a plumbing id written from outside. It skips this class's own writes and zero
        /// values, then selects a matching BTE connector or a matching tube size.
        /// </summary>
        private void AcousticPlumbingIdPvpParameterValueChanged(object sender, EventArgs e)
        {
            if (_thisClassCurrentlySettingAcousticPlumbingPvp)
            {
                return;
            }

            // Ignore the zero value.  Keep the current state.
            if (_acousticPlumbingIdPvp.ParameterValue == 0)
            {
                return;
            }

            uint acousticPlumbingId = _acousticPlumbingIdPvp.ParameterValue;

            if (_unbatchedBteConnector != null)
            {
                // SingleOrDefault throws InvalidOperationException if more than one connector row
                // carries the same id, so ids are expected to be unique in that column.
                BteConnector bteConnectorToSelect = _unbatchedBteConnector.PositionMap.OrderedPositions.SingleOrDefault(
                    pos => Convert.ToUInt32(_unbatchedBteConnector.PositionMap[pos].ParameterValues[_bteConnector_AcousticPlumbingIdIndex],
                        CultureInfo.InvariantCulture) == acousticPlumbingId);

                if (bteConnectorToSelect != null)
                {
                    // A connector match ends the handler, leaving tube size untouched.
                    _unbatchedBteConnector.Position = bteConnectorToSelect;
                    return;
                }

                // Could not find the value, so see if 'none' tubing contained the selected value
                BteConnector noBteConnector = _unbatchedBteConnector.PositionMap.OrderedPositions.SingleOrDefault(pos => 
                    Convert.ToUInt32(_unbatchedBteConnector.PositionMap[pos].ParameterValues[_bteConnector_AcousticPlumbingIdIndex],
                        CultureInfo.InvariantCulture) == 0);

                if (noBteConnector != null)
                {
                    _unbatchedBteConnector.Position = noBteConnector;
                }
            }

            if (_unbatchedTubeSize != null)
            {
                // A tube row matches if either of its first two columns equals the id. No change
                // is made when nothing matches, and duplicate matches make SingleOrDefault throw.
                TubeSize tubeSizeToSelect = _unbatchedTubeSize.PositionMap.OrderedPositions.SingleOrDefault(pos =>
                    Convert.ToUInt32(_unbatchedTubeSize.PositionMap[pos].ParameterValues[0],
                        CultureInfo.InvariantCulture) == acousticPlumbingId ||
                    Convert.ToUInt32(_unbatchedTubeSize.PositionMap[pos].ParameterValues[1],
                        CultureInfo.InvariantCulture) == acousticPlumbingId);

                if (tubeSizeToSelect != null)
                {
                    _unbatchedTubeSize.Position = tubeSizeToSelect;
                }
            }

        }

        /// <summary>
        /// Chooses the spectrum from the connector and tube size. An adult earhook, or a thin tube
        /// with ThickTube13, clears it. A pediatric earhook takes precedence over the tube size,
        /// and each remaining thin tube size maps to its own spectrum type.
        /// </summary>
        private void UpdateAcousticPlumbingSpectrum()
        {
            if (_unbatchedBteConnector.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.BteConnector.AdultEarhook
                || (_unbatchedBteConnector.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.BteConnector.ThinTube
                    && _unbatchedTubeSize.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.TubeSize.ThickTube13))
            {
                _acousticPlumbingMeasurementSpectrum = null;
            }
            else
            {
                SpectrumType spectrumType;
                if (_unbatchedBteConnector.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.BteConnector.PediatricEarhook)
                {
                    spectrumType = SpectrumType.PediatricEarhook;
                }
                else if (_unbatchedTubeSize.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.TubeSize.ThinTubeExtraShort0And1)
                {
                    // ThinTubeExtraShort0And1 uses the ThinTubeExtraShort1 spectrum.
                    spectrumType = SpectrumType.ThinTubeExtraShort1;
                }
                else if (_unbatchedTubeSize.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.TubeSize.ThinTubeShort2)
                {
                    spectrumType = SpectrumType.ThinTubeShort2;
                }
                else if (_unbatchedTubeSize.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.TubeSize.ThinTubeMedium3)
                {
                    spectrumType = SpectrumType.ThinTubeMedium3;
                }
                else if (_unbatchedTubeSize.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.TubeSize.ThinTubeDeepMedium3Plus)
                {
                    spectrumType = SpectrumType.ThinTubeDeepMedium3Plus;
                }
                else if (_unbatchedTubeSize.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.TubeSize.ThinTubeLong4)
                {
                    spectrumType = SpectrumType.ThinTubeLong4;
                }
                else if (_unbatchedTubeSize.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.TubeSize.ThinTubeDeepLong4Plus)
                {
                    spectrumType = SpectrumType.ThinTubeDeepLong4Plus;
                }
                else if (_unbatchedTubeSize.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.TubeSize.ThinTubeExtraLong5)
                {
                    spectrumType = SpectrumType.ThinTubeExtraLong5;
                }
                else if (_unbatchedTubeSize.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.TubeSize.ThinTubeDeepExtraLong5Plus)
                {
                    spectrumType = SpectrumType.ThinTubeDeepExtraLong5Plus;
                }
                else
                {
                    // Any tube size not listed above, with a connector that is not an adult
                    // earhook, stops the update here with an exception, before ModelChanged is
                    // raised.
                    throw new InvalidOperationException("Code does not handle TubeSize of " + _unbatchedTubeSize.Position);
                }

                _acousticPlumbingMeasurementSpectrum = _acousticPlumbingMeasurementProvider.GetAcousticPlumbingSpectrum(_hearingAidConfiguration.HearingAidConfigurationId, spectrumType);
            }

            // Raised after every successful update, even when the spectrum did not change, with a
            // global model input source.
            ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
        }

        public event EventHandler BteConnectorParameterSetChanged;

        private void CollectBteConnectorExtraParameters(IPositionMap<BteConnector> positionMapForBteConnector)
        {
            // Built once at construction, from the map the adjustment was finally created with.
            _bteConnectorExtraParameters = new Dictionary<int, ParameterIdentifier>();

            for (int i = 0; i < positionMapForBteConnector.ParameterIdentifiers.Count; i++)
            {
                // With a provider, the plumbing id column is internal data and is kept out of the
                // set written to the instrument.
                if (_acousticPlumbingIdPvp != null && i == _bteConnector_AcousticPlumbingIdIndex)
                {
                    continue;
                }

                // Only '#'-prefixed columns are carried. For example, a column named "#Foo" at
                // index 3 is stored as 3 and later written as parameter "Foo".
                if (positionMapForBteConnector.ParameterIdentifiers[i].Name.StartsWith("#", StringComparison.OrdinalIgnoreCase))
                {
                    _bteConnectorExtraParameters.Add(i, positionMapForBteConnector.ParameterIdentifiers[i]);
                }
            }
        }

        private void UpdateBteConnectorParameterSet()
        {
            // No connector map was supplied, so there is no set to maintain.
            if (_bteConnectorExtraParameters == null)
            {
                return;
            }

            IPositionItem bteConnectorPositionMap = _unbatchedBteConnector.PositionMap[_unbatchedBteConnector.Position];

            // Clearing first drops values belonging to the previous connector before the current
            // row's values are added.
            BteConnectorParameterSet.Clear();
            foreach (KeyValuePair<int, ParameterIdentifier> extraParameter in _bteConnectorExtraParameters)
            {
                ParameterIdentifier bteParamId;
                if (extraParameter.Value.Preset == null)
                {
                    // Without a preset, the name minus its '#' is parsed as an identifier. With a
                    // preset, the identifier is built from the name and that preset.
                    bteParamId = ParameterIdentifier.Parse(extraParameter.Value.Name.Substring(1));
                }
                else
                {
                    bteParamId = new ParameterIdentifier(extraParameter.Value.Name.Substring(1), extraParameter.Value.Preset.Value);
                }

                BteConnectorParameterSet.Add(bteParamId,
                    bteConnectorPositionMap.ParameterValues[extraParameter.Key]);
            }

            // Raised after the whole set has been rebuilt, never part-way.
            this.BteConnectorParameterSetChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called once the NeedsDependency fields are set, and it wires the rules that need them.
        /// With a vent, the vent follows the earpiece through a rule wrapping the audiogram rule;
        /// without a vent, a stock CIC earbud rule is kept instead. The earbud follows the
        /// earpiece, and the earpiece follows the receiver type.
        /// </summary>
        public void OnDependenciesResolved()
        {
            // Every later deserialization re-applies the rules and fit-type parameters through
            // this handler.
            _deserializationNotifier.DeserializationCompleted += DeserializationNotifierOnDeserializationCompleted;

            if (_unbatchedModelingVent != null)
            {
                _ventPositionDependsOnAudiogramRule = new VentPositionDependsOnAudiogramRule(_fittingConfigurationFeature, _patientInfo, _unbatchedEarbud);
                _ventEnabledDependsOnEarpieceRule = new VentEnabledDependsOnEarpieceRule(_ventPositionDependsOnAudiogramRule);

                if (_unbatchedEarpiece != null)
                {
                    _unbatchedModelingVent.DependsOn(_unbatchedEarpiece, _ventEnabledDependsOnEarpieceRule);
                }
            }
            else
            {
                _earbudPositionDependsOnAudiogramForStockCicRule = new EarbudPositionDependsOnAudiogramForStockCicRule(_fittingConfigurationFeature, _patientInfo);
            }

            if (_unbatchedEarpiece != null)
            {
                if (_unbatchedEarbud != null)
                {
                    _earbudDependsOnEarpieceRule = new EarbudDependsOnEarpieceRule(_hearingAidConfiguration, _fittingConfigurationFeature, _patientInfo, _unbatchedRicReceiverType);
                    _unbatchedEarbud.DependsOn(_unbatchedEarpiece, _earbudDependsOnEarpieceRule);
                }

                if (_unbatchedRicReceiverType != null)
                {
                    _earpieceDependsOnRicReceiverTypeRule = new EarpieceDependsOnRicReceiverTypeRule(_fittingConfigurationFeature, _patientInfo);
                    _unbatchedEarpiece.DependsOn(_unbatchedRicReceiverType, _earpieceDependsOnRicReceiverTypeRule);
                }
            }
        }

        /// <summary>
        /// Separates the one-time steps of the first deserialization from the steps repeated on
        /// every deserialization.
        /// </summary>
        private bool _alreadyDeserializedOnce = false;

        /// <summary>
        /// Each completion re-applies the earpiece, vent and earbud rules and the fit-type
        /// parameters. The first completion also sets the factory noise generator level when
        /// allowed, subscribes to audiogram changes, and applies the vent audiogram rule.
        /// </summary>
        private void DeserializationNotifierOnDeserializationCompleted(object sender, EventArgs e)
        {
            if (!_alreadyDeserializedOnce && 
                _matrixDefiningParameterValuesProvider != null &&
                _canSetNoiseGenLevel)
            {
                // Runs only on the first completion, when the optional provider exists and noise
                // level setting is enabled.
                double noiseGeneratorLevel = _matrixDefiningParameterValuesProvider.GetNoiseGeneratorLevelParameterValue(_hearingAidConfiguration, _firmwareConfigurationVersion);
                
                FitType.FitType fitType = GetFitTypeUsedForDefaultNoiseGeneratorLevel(_hearingAidConfiguration);

                _fitTypeParameterProcessor.InitializeFactoryDefaultNoiseGeneratorLevel(noiseGeneratorLevel, fitType);
            }

            // need to redo the EarpieceDependsOnRicReceiverTypeRule because RICLoadout could be still enabled that disables the Earpiece options
            if (_unbatchedRicReceiverType != null && _unbatchedEarpiece != null)
            {
                // Old and new positions are both the current receiver, with the flag true, so the
                // rule re-evaluates without a real change. The rule field is set in
                // OnDependenciesResolved under this same condition.
                _earpieceDependsOnRicReceiverTypeRule.Apply(_unbatchedRicReceiverType, new PositionChangedEventArgs<PRINOZO.VirtualFitting.ComponentFramework.Data.RicReceiverType>(_unbatchedRicReceiverType.Position, _unbatchedRicReceiverType.Position, true), _unbatchedEarpiece);
            }

            if (_unbatchedEarpiece != null)
            {
                // need to redo the VentEnabledDependsOnEarpieceRule and the EarbudDependsOnEarpieceRule because RICLoadout could be enabled that then disables these rules.
                _ventEnabledDependsOnEarpieceRule?.Apply(_unbatchedEarpiece, new PositionChangedEventArgs<Earpiece>(null, null, true), _unbatchedModelingVent);
                _earbudDependsOnEarpieceRule?.Apply(_unbatchedEarpiece, new PositionChangedEventArgs<Earpiece>(null, null, true), _unbatchedEarbud);
            }

            // need to redo the SetParametersDependentOnFitType because RICLoadout could be enabled that then disables this.
            _fitTypeParameterProcessor.SetParametersDependentOnFitType(FitTypeBasedOnCurrentVentOrEarbud());

            if (_alreadyDeserializedOnce)
            {
                return;
            }

            // Audiogram changes are only listened to after the first load, so loaded data does not
            // trigger the audiogram rules.
            _patientInfo.AudiogramChanged += OnAudiogramChanged;
            // Applied with true here, while the audiogram handler uses false.
            _ventPositionDependsOnAudiogramRule?.Apply(_unbatchedModelingVent, true);

            _alreadyDeserializedOnce = true;
        }

        /// <summary>
        /// Set only when OnAudiogramChanged actually applied its rules.
        /// </summary>
        private bool _audiogramSetOnce = false;

        private void OnAudiogramChanged(object sender, AudiogramChangedEventArgs e)
        {
            // Applies the audiogram rules once, for non-custom products, and only while no
            // acoustic options prompt has occurred. Changes skipped for either reason leave
            // _audiogramSetOnce false.
            if (_hearingAidConfiguration.ProductType != ProductType.Custom && (!_audiogramSetOnce) && (!_fittingConfigurationFeature.AcousticOptionsPromptOccurred))
            {
                _ventPositionDependsOnAudiogramRule?.Apply(_unbatchedModelingVent, false);
                _earbudDependsOnEarpieceRule?.Apply(_unbatchedEarpiece, new PositionChangedEventArgs<Earpiece>(null, null, false), _unbatchedEarbud);
                _earbudPositionDependsOnAudiogramForStockCicRule?.Apply(_unbatchedEarbud, false);
                _audiogramSetOnce = true;
            }
        }

        /// <summary>
        /// Picks the fit type used for the default noise generator level. RIC is Open when either
        /// CtOpen or TotalOpenPC is allowed, otherwise Occluded. BteReceiverInTheEar is always
        /// Open, and any other shell code is Occluded.
        /// </summary>
        private static FitType.FitType GetFitTypeUsedForDefaultNoiseGeneratorLevel(IHearingAidConfiguration hearingAidConfiguration)
        {
            if (hearingAidConfiguration.ShellCode == ShellCode.RIC)
            {
                // HasFlag is true only when every bit of the given flag is set in
                // AllowedRicReceiverTypes.
                if (hearingAidConfiguration.AllowedRicReceiverTypes.HasFlag(AllowedRicReceiverTypes.CtOpen)
                    || hearingAidConfiguration.AllowedRicReceiverTypes.HasFlag(AllowedRicReceiverTypes.TotalOpenPC))
                {
                    // Open is used as the default fit type here.
                    return FitType.FitType.Open;
                }

                return FitType.FitType.Occluded;
            }
            else if (hearingAidConfiguration.ShellCode == ShellCode.BteReceiverInTheEar)
            {
                // Open is used as the default fit type here.
                return FitType.FitType.Open;
            }

            return FitType.FitType.Occluded;
        }

        /// <summary>
        /// Applies a new RIC matrix by re-enabling receiver types and earbuds, then storing the
        /// configuration and, when allowed, seeding initial noise level values. Non-RIC
        /// configurations throw.
        /// </summary>
        public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, PRINOZO.VirtualFitting.ComponentFramework.Data.RicReceiverType newReceiver)
        {
            if (newHearingAidConfiguration.ShellCode != ShellCode.RIC)
            {
                throw new NotSupportedException("Changing the matrix for Non-RIC case not handled.");
            }

            // Uses the new configuration before _hearingAidConfiguration is replaced, and passes
            // the batched adjustment so an unsupported current receiver is moved.
            EnableSupportedRicReceiverTypeOnPositionMap(
                newHearingAidConfiguration,
                _ricReceiverDataProvider,
                RicReceiverType.PositionMap,
                RicReceiverType);

            // A requested receiver that is not enabled is replaced by the current position, which
            // the call above may have just moved to the first supported type.
            if (!_unbatchedRicReceiverType.GetEnabledPositions().Contains(newReceiver))
            {
                newReceiver = RicReceiverType.Position;
            }

            // Earbuds are enabled for the receiver finally chosen, not necessarily the one
            // requested.
            EnableSupportedEarbudsOnPositionMap(newReceiver, Earbud.PositionMap, Earbud);

            _hearingAidConfiguration = newHearingAidConfiguration;

            if (this._canSetNoiseGenLevel)
            {
                if (newReceiver != null)
                {
                    // The provider is optional, so a null result skips seeding the new matrix's
                    // values.
                    double? noiseGenLevel = _matrixDefiningParameterValuesProvider?.GetNoiseGeneratorLevelParameterValue(newHearingAidConfiguration, _firmwareConfigurationVersion);

                    if (noiseGenLevel != null)
                    {
                        FitType.FitType fitTypeToUse = GetFitTypeUsedForDefaultNoiseGeneratorLevel(newHearingAidConfiguration);
                        this._fitTypeParameterProcessor.SetInitialValuesForNewMatrix(fitTypeToUse, noiseGenLevel.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Enables exactly the receiver types supported by the configuration. If the adjustment's
        /// current type is unsupported, the first supported type is enabled and selected before the
        /// loop resets every position's Enabled flag.
        /// </summary>
        public static void EnableSupportedRicReceiverTypeOnPositionMap(
            IHearingAidConfiguration hearingAidConfiguration,
            IRicReceiverDataProvider ricReceiverData,
            IPositionMap<RicReceiverType> ricReceiverTypePositionMap,
            IAdjustment<RicReceiverType> ricReceiverTypeAdjustment = null)
        {
            IReadOnlyCollection<RicReceiverType> supportedRicReceiverTypes =
                ricReceiverData.GetSupportedRicReceiverTypes(hearingAidConfiguration.HearingAidConfigurationId);

            if (supportedRicReceiverTypes.Count == 0)
            {
                // A RIC configuration with no supported receiver types is treated as invalid data.
                throw new InvalidDataException(
                    $"Invalid data for a RIC aid.  There are no Receiver Types found for HearingAidConfiguration: {hearingAidConfiguration}");
            }

            if (ricReceiverTypeAdjustment != null && !supportedRicReceiverTypes.Contains(ricReceiverTypeAdjustment.Position))
            {
                RicReceiverType supportedRicReceiverTypeToUse = supportedRicReceiverTypes.First();
                // The chosen type is enabled before the adjustment is moved onto it, so it is not
                // selected while still marked disabled.
                ricReceiverTypePositionMap[supportedRicReceiverTypeToUse].Enabled = true;
                ricReceiverTypeAdjustment.Position = supportedRicReceiverTypeToUse;
            }

            // Every position is set, so previously enabled but unsupported types become disabled.
            foreach (RicReceiverType ricReceiverType in ricReceiverTypePositionMap.OrderedPositions)
            {
                ricReceiverTypePositionMap[ricReceiverType].Enabled = supportedRicReceiverTypes.Contains(ricReceiverType);
            }
        }

        /// <summary>
        /// Same scheme as for receiver types: the earbuds supported by the receiver are enabled and
        /// all others disabled, and an unsupported current earbud is replaced first.
        /// </summary>
        public static void EnableSupportedEarbudsOnPositionMap(
            RicReceiverType ricReceiverType,
            IPositionMap<Earbud> earbudPositionMap,
            IAdjustment<Earbud> earbudAdjustment = null)
        {
            List<Earbud> supportedEarbuds = PRINOZO.VirtualFitting.ComponentFramework.Data.Earbud.GetSupportedEarbuds(ricReceiverType);

            if (supportedEarbuds.Count == 0)
            {
                throw new InvalidDataException($"Invalid data for a RIC aid. There are no Earbuds found for RIC receiver type: {ricReceiverType}");
            }

            if (earbudAdjustment != null && !supportedEarbuds.Contains(earbudAdjustment.Position))
            {
                // Unknown is never chosen as the replacement. First throws if Unknown is the only
                // supported earbud.
                Earbud supportedEarbudToUse = supportedEarbuds.First(x=>x != PRINOZO.VirtualFitting.ComponentFramework.Data.Earbud.Unknown);
                earbudPositionMap[supportedEarbudToUse].Enabled = true;
                earbudAdjustment.Position = supportedEarbudToUse;
            }

            foreach (Earbud earbud in earbudPositionMap.OrderedPositions)
            {
                earbudPositionMap[earbud].Enabled = supportedEarbuds.Contains(earbud);
            }
        }

        #region IResetToFactorySettingsListener

        /// <summary>
        /// Saves the previous flag, sets it true, and gives the transaction an action restoring the
        /// saved value. Nested transactions restore correctly only if disposed in reverse order.
        /// Example: outer saves false, inner saves true; inner dispose leaves true, outer dispose
        /// restores false.
        /// </summary>
        public IDisposable BeginResetToFactorySettingsTransaction()
        {
            var currentIsResetToFactorySettingsInProgress = IsResetToFactorySettingsInProgress;

            IsResetToFactorySettingsInProgress = true;

            return new DisposableTransaction(() =>
            {
                IsResetToFactorySettingsInProgress = currentIsResetToFactorySettingsInProgress;
            });
        }

        /// <summary>
        /// Read by the vent and earbud handlers to skip writing the fit type and its dependent
        /// parameters while a reset runs.
        /// </summary>
        public bool IsResetToFactorySettingsInProgress { get; private set; }

        #endregion IResetToFactorySettingsListener
    }
}
