/*
 * Builds and wires one preset's MECO gain and maximum-output controls. The constructor creates
 * adjustment collections for soft, moderate and loud gain and for max output, each with translator
 * pipelines between positions and quantized parameter values. It also creates the threshold
 * kneepoint providers, the compression ratio 3 provider, and unconstrained and all-gains
 * adjustments layered over the gain collections. OnDependenciesResolved, which needs the injected
 * features in place, wires compression-constraint, mirror and volume-control rules between these
 * adjustments, but only once. When MPO boost current limits are given, building the max-output
 * position maps fills shared lists of OCL positions, boost offsets and peak modeled levels, and
 * later getters and translators read those lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.EAModel.Inputs.Factory;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Meco.Implementation.Translators;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.VirtualFitting.Features.VolumeControl;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{

  /// <summary>
  /// Base for MECO preset controls. Derived classes supply the music, environment, fitting formula
  /// and skip flags, and this class owns the adjustments and the rules between them.
  /// </summary>
  public abstract class MecoControlsBase : IMecoControls, IModelInputMecoPreset, IModelChangeNotifier, IHasPresetIndex, IMecoThresholdKneepointParameterAccess
  {
    /// <summary>
    /// Required feature, queried on every read of OclThresholdMaximumValue and OCLThreshold to
    /// learn whether MPO boost is enabled.
    /// </summary>
    [NeedsDependency]
    private readonly IMecoFeature _mecoFeature;

    /// <summary>
    /// Optional. When it reports an explicit output-referred OCL state, IsWideBandOclEnabled uses
    /// that state instead of the parameter provider.
    /// </summary>
    [NeedsDependency(Required = false)]
    private readonly IOclProvider _oclFeature;

    /// <summary>
    /// Optional. Passed as it is, possibly null, into the volume-control and mirror rules.
    /// </summary>
    [NeedsDependency(Required = false)]
    private readonly IPresetLinkingSuppression _presetLinkingSuppression;

    /// <summary>
    /// Optional. The volume-control rule is created only when this and the volume control feature
    /// are both present, and RemainingNoticeableGainFromMaximum reads its side.
    /// </summary>
    [NeedsDependency(Required = false)]
    private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

    /// <summary>
    /// Optional. A null value makes OnDeserializationCompleted treat the fitting as pediatric, and
    /// the WFA low-band check reads the audiogram from it.
    /// </summary>
    [NeedsDependency(Required = false)]
    private readonly IPatientInformationFeature _patientInfo;

    /// <summary>
    /// Read by ShouldIgnoreAllGainsAdjustmentOnOpenEar to decide whether the first channel is left
    /// out of the noticeable-gain search.
    /// </summary>
    [NeedsDependency(Required = false)]
    private readonly IAcousticOptionsFeature _acousticOptions;

    /// <summary>
    /// Source of the dynamic reserve gain map. Its last position becomes the headroom added to the
    /// remaining noticeable gain, and 0 is used when it is absent.
    /// </summary>
    [NeedsDependency(Required = false)]
    private readonly IDynamicReserveGainAccess _dynamicReserveGainAccess;

    /// <summary>
    /// Optional. Subscribed once, so that pediatric state and compression ratio 3 are refreshed
    /// after deserialization.
    /// </summary>
    [NeedsDependency(Required = false)]
    private readonly IDeserializationNotifier _deserializationNotifier;
    
    /// <summary>
    /// Optional. Its gain drives every AllGains adjustment through a conditional rule.
    /// </summary>
    [NeedsDependency(Required = false)]
    private readonly IVolumeControlFeature _volumeControlFeature;

    /// <summary>
    /// Holds one compression ratio per firmware channel. Every write from UpdateCompressionRatio3
    /// replaces the whole list.
    /// </summary>
    private readonly IParameterValueProvider<IReadOnlyList<double>> _compressionRatio3;
    /// <summary>
    /// Stays null unless output-referred OCL is supported and the ORO parameter has a non-empty
    /// name. A null value makes IsWideBandOclEnabled fall back to true.
    /// </summary>
    private readonly IParameterValueProvider<bool> _oroclParameterValueProvider;
    /// <summary>
    /// Filled by the max-output position-map delegate with one entry for each product channel whose
    /// map is built while boost current limits are present. These values may be negative.
    /// </summary>
    private readonly IList<int> _maxOCLPositions = new List<int>();
    /// <summary>
    /// Boost offset left after each product channel's extra positions are taken out. The boost
    /// translators read this through GetMpoBoostDecibelOffsets.
    /// </summary>
    private readonly IList<double> _mpoBoostOffsetsInDecibels = new List<double>();
    /// <summary>
    /// Peak modeled level for each firmware channel, keyed by firmware channel index and filled
    /// while the max-output maps are built.
    /// </summary>
    private readonly IDictionary<int, double> _mpoBoostPeakModeledLevelsInDecibels = new Dictionary<int, double>();
    /// <summary>
    /// Set at the end of the first full OnDependenciesResolved so that the gain constraint rules
    /// are attached only once.
    /// </summary>
    private bool _areDependenciesResolvedAtLeastOnce;
    /// <summary>
    /// Last position of the dynamic reserve gain map, recomputed on each OnDependenciesResolved, or
    /// 0 when there is no such map.
    /// </summary>
    private int _maximumDynamicVolumeControlHeadroom;

    private readonly IAdjustmentCollection<int, double> _gainSoft;
    private readonly IAdjustmentCollection<int, double> _gainModerate;
    private readonly IAdjustmentCollection<int, double> _gainLoud;
    private readonly IAdjustmentCollection<int, double> _maxOutput;
    /// <summary>
    /// A null value disables peak modeling, so the max-output maps are then only truncated to their
    /// computed length.
    /// </summary>
    private readonly IReadOnlyList<double> _mpoBoostCurrentLimits;
    /// <summary>
    /// Added to every max-output parameter value in OCLThreshold while boost is on and dedicated
    /// music is off. A value of about 0 also marks MPO boost as unsupported.
    /// </summary>
    private readonly double _mpoBoostOffsetInDecibels;
    private readonly IMecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper _mecoAdjustmentCreationHelper;
    /// <summary>
    /// These wrap the constrained gains with their own cloned position maps, and the mirror rules
    /// drive the constrained gains from them.
    /// </summary>
    private IReadOnlyList<IIndexedAdjustment<int>> _unconstrainedGainSoft;
    private IReadOnlyList<IIndexedAdjustment<int>> _unconstrainedGainModerate;
    private IReadOnlyList<IIndexedAdjustment<int>> _unconstrainedGainLoud;
    /// <summary>
    /// Guards against subscribing to DeserializationCompleted more than once.
    /// </summary>
    private bool _hasDeserializationNotifierBeenSubscribed;
    /// <summary>
    /// Guards against attaching the volume-control rule to AllGains more than once.
    /// </summary>
    private bool _volumeControlRulesHaveBeenCreated;

    /// <summary>
    /// One action per rule, four for each product channel. Each action re-applies a
    /// compression-ratio constraint on demand, outside of a position change.
    /// </summary>
    protected readonly IList<Action> CompressionRatioRules = new List<Action>();
    /// <summary>
    /// Receives the base (not pipelined) translators of the three gain collections, two per
    /// collection.
    /// </summary>
    protected readonly IList<IGainBasedValueTranslator<double>> GainTranslators = new List<IGainBasedValueTranslator<double>>();
    /// <summary>
    /// Receives the base translators of the max-output collection, the only collection built with a
    /// position-map delegate.
    /// </summary>
    protected readonly IList<IGainBasedValueTranslator<double>> OutputTranslators = new List<IGainBasedValueTranslator<double>>();

    protected readonly IChannelConfiguration ChannelConfiguration;
    /// <summary>
    /// Built lazily by OrderedAdjustments and then kept for the life of the instance.
    /// </summary>
    private IReadOnlyList<IIndexedAdjustment> _orderedAdjustments;
    protected readonly bool IsPiccolo;
    /// <summary>
    /// Stays false until deserialization completes. Until then the frequency-based exclusions in
    /// the noticeable-gain search apply.
    /// </summary>
    private bool _isPediatricFitting;
    /// <summary>
    /// Already-quantized maximum output values. Piccolo readers negate them before exposing them as
    /// OCL maxima.
    /// </summary>
    protected IReadOnlyList<double> QuantizedOclThresholdMaximumValue;

    /// <summary>
    /// Set only when MPO boost is supported. Together with the next field, it maps between adapted
    /// and nominal OCL threshold lists.
    /// </summary>
    private IMpoBoostThresholdTranslator _mpoBoostAdaptedToNominalOclThresholdTranslator;
    private IMpoBoostThresholdTranslator _mpoBoostNominalToAdaptedOclThresholdTranslator;
    
    /// <summary>
    /// Exposes each kneepoint's digital values as a list of doubles, multiplied by the Piccolo sign
    /// factor.
    /// </summary>
    private readonly CachedAcousticValuePairReadOnlyListProvider<double> _thresholdCachedReadonlyListProvider1;
    private readonly CachedAcousticValuePairReadOnlyListProvider<double> _thresholdCachedReadonlyListProvider2;
    private readonly CachedAcousticValuePairReadOnlyListProvider<double> _thresholdCachedReadonlyListProvider3;

    /// <summary>
    /// Per-firmware-channel providers for the three threshold kneepoints. The compression
    /// constraint rules read them.
    /// </summary>
    private readonly IParameterValueProviderCollection<IAcousticValuePair<double>> _thresholdKneepoint1;
    private readonly IParameterValueProviderCollection<IAcousticValuePair<double>> _thresholdKneepoint2;
    private readonly IParameterValueProviderCollection<IAcousticValuePair<double>> _thresholdKneepoint3;

    /// <summary>
    /// Raised with this preset's ModelInputSource whenever any constrained gain or max-output
    /// adjustment moves.
    /// </summary>
    public event EventHandler<ModelChangedEventArgs> ModelChanged;

    /// <summary>
    /// Gets whether or not dedicated music is enabled.
    /// </summary>
    /// <returns><c>true</c> if dedicated music is enabled;<c>false</c> otherwise.</returns>
    public abstract bool GetIsDedicatedMusicEnabled();

    /// <summary>
    /// Gets a value indicating whether or not any of the gain adjustments affect the <see cref="IReserveGainFeature.ReserveGain"/> position.
    /// </summary>
    public abstract bool AffectsReserveGain { get; }
    
    /// <summary>
    /// Gets the music feature preset.
    /// </summary>
    protected abstract IMusicFeaturePreset MusicFeaturePreset { get; }

    /// <summary>
    /// Gets a boolean indicating whether or not updates to the Compression Ratio 3 parameter should be skipped or not.  Derived classes can circumvent base logic.
    /// </summary>
    protected abstract bool SkipCompressionRatio3Updates { get; }

    /// <summary>
    /// Gets the expansion ratio parameter.
    /// </summary>
    /// <value>Gets the expansion ratio parameter.</value>
    public abstract IReadOnlyList<double> ExpansionRatio { get; }

    /// <summary>
    /// Some derived classes can skip constraining the gains according to the values indicated in derived class constructors.
    /// </summary>
    protected abstract bool SkipGainConstraints { get; }

    /// <summary>
    /// Gets the current environment.
    /// </summary>
    public abstract EnvironmentName GetCurrentEnvironment();

    /// <summary>
    /// Gets the current fitting formula.
    /// </summary>
    public abstract FittingFormulaName GetCurrentFittingFormula();

    /// <summary>
    /// Gets the provider of the MECO parameter identifiers.
    /// </summary>
    public IMecoControlsParameterIdentifierProvider ParameterIdentifierProvider { get; }

    /// <summary>
    /// Gets the preset index of this MECO preset.
    /// </summary>
    public int PresetIndex => ModelInputSource.ToOptionalPresetIndex().GetValueOrDefault();

    /// <summary>
    /// Gets the change in dB for each gain position
    /// </summary>
    public int ChangeInDbPerGainPosition { get; } = 2;

    /// <summary>
    /// Gets the default maximum compression ratio.
    /// </summary>
    public double DefaultMaximumCompressionRatio { get; } = 3;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="MecoControlsBase"/> class.
    /// </summary>
    public MecoControlsBase(
      MecoModelInputSource modelInputSource,
      IChannelConfiguration channelConfiguration,
      IModelInputCollection modelInputCollection,
      IReadOnlyList<double> mpoBoostCurrentLimitsValues,
      double mpoBoostOffsetInDecibels,
      int changeInDbPerGainPosition,
      double defaultMaximumCompressionRatio,
      IPositionMap<int> positionMapForGains,
      IReadOnlyList<double> maximumGainValues,
      IPositionMap<int> positionMapForMaxOutput,
      IReadOnlyList<double> minimumMaxOutputParameterValues,
      IReadOnlyList<double> maximumMaxOutputParameterValues,
      IReadOnlyList<double> maximumMaxOutputValues,
      IParameterValueProviderFactory parameterValueProviderFactory,
      IAdjustmentFactory adjustmentFactory,
      IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer,
      IParameterAvailabilityProvider parameterAvailabilityProvider,
      IMecoControlsParameterIdentifierProvider parameterIdentifierProvider,
      bool isOutputReferredOclSupported,
      Logger logger,
      IMecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper mecoAdjustmentCreationHelper,
      bool isPiccolo)
    {
      // Arguments are validated before any member is built, so a missing dependency fails at this
      // point rather than partway through construction.
      adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
      positionMapForGains.ThrowIfNull(nameof(positionMapForGains));
      maximumGainValues.ThrowIfNull(nameof(maximumGainValues));
      positionMapForMaxOutput.ThrowIfNull(nameof(positionMapForMaxOutput));
      minimumMaxOutputParameterValues.ThrowIfNull(nameof(minimumMaxOutputParameterValues));
      maximumMaxOutputValues.ThrowIfNull(nameof(maximumMaxOutputValues));
      parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));
      modelInputCollection.ThrowIfNull(nameof(modelInputCollection));

      // These assignments must precede the builders below, which read ParameterIdentifierProvider,
      // ChannelConfiguration, ModelInputSource and IsPiccolo.
      _mecoAdjustmentCreationHelper = mecoAdjustmentCreationHelper.ThrowIfNull(nameof(mecoAdjustmentCreationHelper));
      ChannelConfiguration = channelConfiguration.ThrowIfNull(nameof(channelConfiguration));
      ParameterIdentifierProvider = parameterIdentifierProvider.ThrowIfNull(nameof(parameterIdentifierProvider));
      // Rejects a source value that is not a defined member of its enum.
      ModelInputSource = modelInputSource.ThrowIfValueIsUndefined(nameof(ModelInputSource));
      _mpoBoostCurrentLimits = mpoBoostCurrentLimitsValues;
      _mpoBoostOffsetInDecibels = mpoBoostOffsetInDecibels;
      ChangeInDbPerGainPosition = changeInDbPerGainPosition;
      DefaultMaximumCompressionRatio = defaultMaximumCompressionRatio;
      IsPiccolo = isPiccolo;

      // Kneepoint 1 gets its own helper because it sets the provider flag differently for Piccolo.
      // Kneepoints 2 and 3 pass !isPiccolo directly.
      _thresholdKneepoint1 = GetThresholdKneepoint1(parameterValueProviderFactory);
      _thresholdKneepoint2 = parameterValueProviderFactory.CreateParameterValueProviderCollection<double>(
        ParameterIdentifierProvider.ThresholdKneepoint2Parameter,
        channelConfiguration.MecoFirmwareChannelCount,
        !isPiccolo);
      _thresholdKneepoint3 = parameterValueProviderFactory.CreateParameterValueProviderCollection<double>(
        ParameterIdentifierProvider.ThresholdKneepoint3Parameter,
        channelConfiguration.MecoFirmwareChannelCount,
        !isPiccolo);

      // Piccolo stores thresholds with the opposite sign. A digital value of 40 is therefore read
      // as -40 through the ThresholdKneepoint lists, and all other devices read it as 40.
      double signBit = isPiccolo ? -1 : 1;
      _thresholdCachedReadonlyListProvider1 = new CachedAcousticValuePairReadOnlyListProvider<double>(_thresholdKneepoint1,
        a => a.DigitalValue.ConvertTo<double>() * signBit);
      _thresholdCachedReadonlyListProvider2 = new CachedAcousticValuePairReadOnlyListProvider<double>(_thresholdKneepoint2,
        a => a.DigitalValue.ConvertTo<double>() * signBit);
      _thresholdCachedReadonlyListProvider3 = new CachedAcousticValuePairReadOnlyListProvider<double>(_thresholdKneepoint3,
        a => a.DigitalValue.ConvertTo<double>() * signBit);

      var categorizedLogger = logger.BindCategory("MecoFeaturePreset");

      // Besides building the collection, this sets GainMaximumValue, which
      // FindClosestPositionForGain and GetGainForPosition need.
      _gainSoft = CreateGainSoftAdjustmentAndValueTranslators(
        positionMapForGains,
        maximumGainValues,
        adjustmentFactory,
        digitalParameterValuesQuantizer,
        categorizedLogger);

      _gainModerate = CreateMecoAdjustmentCollectionAndMaximumValuesAndTranslators(
        ParameterIdentifierProvider.GainAtThresholdKneepoint2Parameter,
        positionMapForGains,
        maximumGainValues,
        nameof(GainModerate),
        adjustmentFactory,
        digitalParameterValuesQuantizer,
        logger: categorizedLogger);

      _gainLoud = CreateMecoAdjustmentCollectionAndMaximumValuesAndTranslators(
        ParameterIdentifierProvider.GainAtThresholdKneepoint3Parameter,
        positionMapForGains,
        maximumGainValues,
        nameof(GainLoud),
        adjustmentFactory,
        digitalParameterValuesQuantizer,
        logger: categorizedLogger);

      // The quantized maxima are passed on as the absolute maximum of max output and are also kept
      // in QuantizedOclThresholdMaximumValue.
      var quantizedMaximumOutputValues = QuantizeMaximumValues(
        maximumMaxOutputValues,
        ParameterIdentifierProvider.MaxOutputParameter,
        digitalParameterValuesQuantizer);

      // The delegate computes each channel's truncated map and fills the boost lists.
      // GetMpoBoostDecibelOffsets is passed as a method, so the boost translators read the offsets
      // list as it stands at call time, not at construction.
      _maxOutput = CreateMaxOutputAdjustmentAndValueTranslators(
        positionMapForMaxOutput,
        quantizedMaximumOutputValues,
        adjustmentFactory,
        CreateMaxOutputAdjustmentPositionMapFunc(minimumMaxOutputParameterValues, maximumMaxOutputParameterValues, quantizedMaximumOutputValues, mpoBoostOffsetInDecibels, modelInputCollection, isPiccolo),
        IsMpoBoostSupported(mpoBoostOffsetInDecibels),
        GetMpoBoostDecibelOffsets,
        mpoBoostOffsetInDecibels,
        digitalParameterValuesQuantizer,
        categorizedLogger);

      // Read-write provider that UpdateCompressionRatio3 overwrites.
      _compressionRatio3 = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(
        ParameterIdentifierProvider.CompressionRatio3Parameter,
        ParameterPermission.ReadWrite);

      // Both conditions must hold before a provider for the ORO parameter is created. Otherwise
      // the field stays null.
      if (isOutputReferredOclSupported)
      {
        if (!string.IsNullOrEmpty(parameterIdentifierProvider.OroclParameter.Name))
        {
          // DoNotWriteToAid permission: this value is only read here, in IsWideBandOclEnabled.
          _oroclParameterValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<bool>(
            parameterIdentifierProvider.OroclParameter,
            ParameterPermission.DoNotWriteToAid);
        }
      }

      // Must run after the three gain collections exist, because it wraps their adjustments.
      CreateUnconstrainedAdjustments(positionMapForGains, adjustmentFactory);
      // Subscribes only after all four collections are built, so each adjustment gets exactly one
      // handler.
      TrackWhenModelChanges();
    }

    /// <summary>
    /// Gets the source of the model input.
    /// </summary>
    public MecoModelInputSource ModelInputSource { get; }

    /// <summary>
    /// Gets the soft gain adjustments.
    /// </summary>
    public IAdjustmentCollection<int> GainSoft => _gainSoft;

    /// <summary>
    /// Gets the moderate gain adjustments.
    /// </summary>
    public IAdjustmentCollection<int> GainModerate => _gainModerate;

    /// <summary>
    /// Gets the loud gain adjustments.
    /// </summary>
    public IAdjustmentCollection<int> GainLoud => _gainLoud;

    /// <summary>
    /// Gets the maximum output adjustments.
    /// </summary>
    public IAdjustmentCollection<int> MaxOutput => _maxOutput;

    /// <summary>
    /// Gets the unconstrained soft gain adjustments.
    /// </summary>
    public IReadOnlyList<IAdjustment<int>> UnconstrainedGainSoft => _unconstrainedGainSoft;

    /// <summary>
    /// Gets the unconstrained moderate gain adjustments.
    /// </summary>
    public IReadOnlyList<IAdjustment<int>> UnconstrainedGainModerate => _unconstrainedGainModerate;

    /// <summary>
    /// Gets the unconstrained loud gain adjustments.
    /// </summary>
    public IReadOnlyList<IAdjustment<int>> UnconstrainedGainLoud => _unconstrainedGainLoud;

    /// <summary>
    /// Gets the adjustments moving all gains of a channel together.
    /// </summary>
    public IReadOnlyList<IAdjustment<int>> AllGains { get; private set; }

    /// <summary>
    /// Creates an adjustment for this MECO feature preset allowing access to gain parameter values of all channels.
    /// </summary>
    /// <param name="positionMapForGains">The initial position map to apply to each of the constructed <see cref="IAdjustment{T}"/> in the collection.</param>
    /// <param name="adjustmentFactory">The factory for creating the <see cref="IAdjustment{T}"/>.</param>
    private void CreateUnconstrainedAdjustments(IPositionMap<int> positionMapForGains, IAdjustmentFactory adjustmentFactory)
    {
      // Each wrapper gets its own clone of the gain position map, so the wrappers never share one
      // map instance with each other or with the source.
      _unconstrainedGainSoft = GainSoft.SelectToReadOnlyList(adjustment =>
        adjustmentFactory.CreatePositionTranslatingAdjustment(
          adjustment,
          positionMapForGains.Clone(),
          nameof(IMecoFeaturePreset),
          nameof(UnconstrainedGainSoft),
          ModelInputSource.ToOptionalPresetIndex()));

      _unconstrainedGainModerate = GainModerate.SelectToReadOnlyList(adjustment =>
        adjustmentFactory.CreatePositionTranslatingAdjustment(
          adjustment,
          positionMapForGains.Clone(),
          nameof(IMecoFeaturePreset),
          nameof(UnconstrainedGainModerate),
          ModelInputSource.ToOptionalPresetIndex()));

      _unconstrainedGainLoud = GainLoud.SelectToReadOnlyList(adjustment =>
        adjustmentFactory.CreatePositionTranslatingAdjustment(
          adjustment,
          positionMapForGains.Clone(),
          nameof(IMecoFeaturePreset),
          nameof(UnconstrainedGainLoud),
          ModelInputSource.ToOptionalPresetIndex()));

      // AllGains also wraps the soft gains. MoveAllGainsRule, attached in
      // InitializeGainConstraints, carries its moves to the moderate and loud unconstrained gains.
      AllGains = GainSoft.SelectToReadOnlyList(adjustment =>
        adjustmentFactory.CreatePositionTranslatingAdjustment(
          adjustment,
          positionMapForGains.Clone(),
          nameof(IMecoFeaturePreset),
          nameof(AllGains),
          ModelInputSource.ToOptionalPresetIndex()));
    }

    /// <summary>
    /// Keep track of each MECO adjustment so that an event can be thrown back to the MECO environment should any one of them change.
    /// </summary>
    private void TrackWhenModelChanges()
    {
      // Only the four constrained collections are watched. The unconstrained and AllGains
      // adjustments are not subscribed here.
      foreach (var adjustmentCollection in new[] { GainSoft, GainModerate, GainLoud, MaxOutput })
      {
        foreach (var adjustment in adjustmentCollection)
        {
          adjustment.PositionChanged += AnyAdjustment_PositionChanged;
        }
      }
    }

    /// <summary>
    /// Propagates changes from any <see cref="IAdjustment{T}"/> contained in the MECO preset.
    /// </summary>
    private void AnyAdjustment_PositionChanged(object sender, PositionChangedEventArgs<int> e)
    {
      // The event carries only the source, not which adjustment moved or its old and new
      // positions.
      ModelChanged?.Invoke(this, new ModelChangedEventArgs(ModelInputSource));
    }

    private static bool IsMpoBoostSupported(double mpoBoostDecibelOffset)
    {
      // An offset of 0 means no MPO boost, so 0 gives false and an offset of 6 gives true. The
      // comparison is approximate, so a tiny rounding residue also counts as 0.
      return !mpoBoostDecibelOffset.ApproximatelyEquals(0);
    }

    private IAdjustmentCollection<int, double> CreateGainSoftAdjustmentAndValueTranslators(
      IPositionMap<int> positionMapForGains,
      IReadOnlyList<double> maximumGainValues,
      IAdjustmentFactory adjustmentFactory,
      IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer,
      ICategorizedLogger categorizedLogger)
    {
      // Same construction as the moderate and loud collections, plus the GainMaximumValue side
      // effect below.
      var gainSoft = CreateMecoAdjustmentCollectionAndMaximumValuesAndTranslators(
        ParameterIdentifierProvider.GainAtThresholdKneepoint1Parameter,
        positionMapForGains,
        maximumGainValues,
        nameof(GainSoft),
        adjustmentFactory,
        digitalParameterValuesQuantizer,
        logger: categorizedLogger);

      // Quantizes the raw maximum gains again with the kneepoint 1 identifier. The result matches
      // the maxima used inside the collection's translators.
      GainMaximumValue = QuantizeMaximumValues(maximumGainValues, GainAtThresholdKneepoint1ParameterIdentifier, digitalParameterValuesQuantizer);

      return gainSoft;
    }

    private IAdjustmentCollection<int, double> CreateMaxOutputAdjustmentAndValueTranslators(
      IPositionMap<int> maxOutputPositionMap,
      IReadOnlyList<double> maximumOclThresholdValues,
      IAdjustmentFactory adjustmentFactory,
      Func<IPositionMap<int>, int, IPositionMap<int>> createPositionMapForAdjustmentFunc,
      bool isMpoBoostSupported,
      Func<IReadOnlyList<double>> getMpoBoostDecibelOffsets,
      double mpoBoostInDecibels,
      IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer,
      ICategorizedLogger categorizedLogger)
    {
      // These stay null when boost is unsupported, so the pipeline then holds only the gain-based
      // translators.
      IValueTranslator<IReadOnlyList<double>, IReadOnlyList<double>> mpoBoostAdaptedToNominalOclThresholdTranslator = null;
      IValueTranslator<IReadOnlyList<double>, IReadOnlyList<double>> mpoBoostNominalToAdaptedOclThresholdTranslator = null;

      if (isMpoBoostSupported)
      {
        // The translators are kept in fields as well as in locals, so they stay reachable after
        // construction.
        _mpoBoostAdaptedToNominalOclThresholdTranslator = MecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper.GetMpoBoostAdaptedToNominalOclThresholdTranslator(
          getMpoBoostDecibelOffsets,
          mpoBoostInDecibels,
          ChannelConfiguration.MecoProductChannels);

        _mpoBoostNominalToAdaptedOclThresholdTranslator = MecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper.GetMpoBoostNominalToAdaptedOclThresholdTranslator(
          getMpoBoostDecibelOffsets,
          mpoBoostInDecibels,
          ChannelConfiguration.MecoProductChannels);

        mpoBoostAdaptedToNominalOclThresholdTranslator = _mpoBoostAdaptedToNominalOclThresholdTranslator;
        mpoBoostNominalToAdaptedOclThresholdTranslator = _mpoBoostNominalToAdaptedOclThresholdTranslator;
      }

      // The boost translators are passed as the extra stages of the pipeline around the gain-based
      // translators.
      var maxOutput = CreateMecoAdjustmentCollectionAndMaximumValuesAndTranslators(
        ParameterIdentifierProvider.MaxOutputParameter,
        maxOutputPositionMap,
        maximumOclThresholdValues,
        nameof(MaxOutput),
        adjustmentFactory,
        digitalParameterValuesQuantizer,
        createPositionMapForAdjustmentFunc,
        mpoBoostAdaptedToNominalOclThresholdTranslator,
        mpoBoostNominalToAdaptedOclThresholdTranslator,
        categorizedLogger);

      // Stores the list the caller already quantized. It is not quantized again here.
      QuantizedOclThresholdMaximumValue = maximumOclThresholdValues;

      return maxOutput;
    }

    private IAdjustmentCollection<int, double> CreateMecoAdjustmentCollectionAndMaximumValuesAndTranslators(
      ParameterIdentifier parameterIdentifier,
      IPositionMap<int> positionMap,
      IReadOnlyList<double> absoluteMaximumValues,
      string adjustmentCollectionName,
      IAdjustmentFactory adjustmentFactory,
      IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer,
      Func<IPositionMap<int>, int, IPositionMap<int>> createPositionMapForAdjustmentFunc = null,
      IValueTranslator<IReadOnlyList<double>, IReadOnlyList<double>> additionalParameterToValueTranslator = null,
      IValueTranslator<IReadOnlyList<double>, IReadOnlyList<double>> additionalValueToParameterTranslator = null,
      ICategorizedLogger logger = null)
    {
      // The largest position is the single parameter value of the last ordered map item. Single
      // throws if that item holds more than one value.
      var maxPosition = (double)positionMap.OrderedPositionItems.Last().ParameterValues.Single();
      var hasPositionMapCreationFunc = createPositionMapForAdjustmentFunc != null;
      var quantizedAbsoluteMaximumValues = QuantizeMaximumValues(absoluteMaximumValues, parameterIdentifier, digitalParameterValuesQuantizer);

      // The helper is told whether a position-map delegate exists, which marks the max-output
      // case.
      var parameterToValueTranslator = _mecoAdjustmentCreationHelper.GetGainBasedParameterToValueTranslator(quantizedAbsoluteMaximumValues, maxPosition, hasPositionMapCreationFunc);
      // Parameter-to-value runs the extra stage first and the gain translator second.
      var parameterToValueTranslatorPipeline = additionalParameterToValueTranslator == null
        ? parameterToValueTranslator
        : additionalParameterToValueTranslator.FollowedBy(parameterToValueTranslator);

      var valueToParameterTranslator = _mecoAdjustmentCreationHelper.GetGainBasedValueToParameterTranslator(quantizedAbsoluteMaximumValues, maxPosition, hasPositionMapCreationFunc);
      // Value-to-parameter runs in the reverse order: the gain translator first and the extra
      // stage second. This keeps the two directions symmetric.
      var valueToParameterTranslatorPipeline = additionalValueToParameterTranslator == null
        ? valueToParameterTranslator
        : valueToParameterTranslator.FollowedBy(additionalValueToParameterTranslator);

      Func<int, IPositionMap<int>> positionMapCreationFunc = null;

      if (createPositionMapForAdjustmentFunc != null)
      {
        // Binds the template map so the factory only needs to supply an adjustment index.
        positionMapCreationFunc = index =>
          createPositionMapForAdjustmentFunc(positionMap, index);
      }

      // Builds one adjustment per MECO product channel over all firmware channels, anchored on
      // gain.
      var adjustmentCollectionValues = adjustmentFactory.CreateAdjustmentCollection(
        parameterIdentifier,
        parameterToValueTranslatorPipeline,
        valueToParameterTranslatorPipeline,
        ChannelConfiguration.MecoProductChannels,
        ChannelConfiguration.MecoFirmwareChannelCount,
        positionMap,
        AnchoredAcousticProperty.Gain,
        nameof(IMecoFeaturePreset),
        adjustmentCollectionName,
        positionMapCreationFunc,
        ModelInputSource.ToOptionalPresetIndex(),
        logger: logger);

      // The base translators are recorded, not the pipelines, so boost stages never appear in
      // these lists.
      if (hasPositionMapCreationFunc)
      {
        OutputTranslators.Add(parameterToValueTranslator);
        OutputTranslators.Add(valueToParameterTranslator);
      }
      else
      {
        GainTranslators.Add(parameterToValueTranslator);
        GainTranslators.Add(valueToParameterTranslator);
      }

      return adjustmentCollectionValues;
    }

    /// <summary>
    /// Returns a delegate that builds the max-output map of one product channel. It works out the
    /// map length from the channel's firmware channels and, when boost current limits exist,
    /// records the OCL position, the boost offset and the peak levels for that channel.
    /// </summary>
    private Func<IPositionMap<int>, int, IPositionMap<int>> CreateMaxOutputAdjustmentPositionMapFunc(
      IReadOnlyList<double> minimumMaxOutputParameterValues,
      IReadOnlyList<double> maximumMaxOutputParameterValues,
      IReadOnlyList<double> maximumMaxOutputValues,
      double mpoBoostOffsetInDecibels,
      IModelInputCollection modelInputCollection,
      bool isPiccolo)
    {
      return delegate (IPositionMap<int> positionMap, int adjustmentIndex)
      {
        // Starts at int.MinValue so that the first lower-bound limit takes the first channel's
        // length. The loop then keeps the largest length among the product channel's firmware
        // channels.
        var positionMapLengthPerProductChannel = int.MinValue;

        if (isPiccolo)
        {
          foreach (var channelIndex in ChannelConfiguration.MecoProductChannels[adjustmentIndex].FirmwareChannelIndexes)
          {
            // Piccolo: (max parameter - max output + 1) / step + 1. For example (40 - 10 + 1) / 2
            // = 15.5, which truncates to 15, giving a length of 16.
            var positionMapLengthForChannel = (int)((maximumMaxOutputParameterValues[channelIndex] - maximumMaxOutputValues[channelIndex] + 1) / ChangeInDbPerGainPosition) + 1;
            positionMapLengthPerProductChannel = positionMapLengthPerProductChannel.LimitByLowerBound(positionMapLengthForChannel);
          }
        }
        else
        {
          foreach (var channelIndex in ChannelConfiguration.MecoProductChannels[adjustmentIndex].FirmwareChannelIndexes)
          {
            // Other devices: (max output - boost offset - min parameter + 1) / step + 1. For
            // example (110 - 4 - 80 + 1) / 2 = 13.5, which truncates to 13, giving a length of 14.
            var positionMapLengthForChannel = (int)((maximumMaxOutputValues[channelIndex] - mpoBoostOffsetInDecibels - minimumMaxOutputParameterValues[channelIndex] + 1) / ChangeInDbPerGainPosition) + 1;
            positionMapLengthPerProductChannel = positionMapLengthPerProductChannel.LimitByLowerBound(positionMapLengthForChannel);
          }
        }

        // Without current limits no boost data is recorded, and the map is only cut to the
        // computed length.
        if (_mpoBoostCurrentLimits == null)
        {
          return GetPositionMap(positionMapLengthPerProductChannel, positionMap);
        }

        var systemSaturation = MecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper.GetSystemSaturation(modelInputCollection);
        var systemSaturationOclPlus = MecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper.GetSystemSaturationOCLPlus(modelInputCollection, systemSaturation);
        // The returned values line up with the product channel's firmware indexes in their listed
        // order. The loops below rely on that order.
        var mpoBoostPeakModeledValuesForDspChannels = MecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper.GetMpoBoostPeakModeledValuesForDspChannels(
          maximumMaxOutputValues,
          mpoBoostOffsetInDecibels,
          systemSaturation,
          systemSaturationOclPlus,
          _mpoBoostCurrentLimits,
          ChannelConfiguration.MecoProductChannels[adjustmentIndex].FirmwareChannelIndexes,
          ChannelConfiguration.MecoFirmwareChannels);
        
        // Dictionary.Add throws on a repeated key, so each firmware index can be recorded only
        // once across all delegate calls.
        for (var productChannelMultiBandIndex = 0; productChannelMultiBandIndex < ChannelConfiguration.MecoProductChannels[adjustmentIndex].FirmwareChannelIndexes.Count; productChannelMultiBandIndex++)
        {
          _mpoBoostPeakModeledLevelsInDecibels.Add(
            ChannelConfiguration.MecoProductChannels[adjustmentIndex].FirmwareChannelIndexes[productChannelMultiBandIndex],
            mpoBoostPeakModeledValuesForDspChannels[productChannelMultiBandIndex]);
        }

        // Only on the last product channel: firmware channels after the last mapped one, up to
        // MecoFirmwareChannelCount, also get peak levels. For example, with a last index of 13 and
        // a count of 16, channels 14 and 15 are filled.
        if (adjustmentIndex == ChannelConfiguration.MecoProductChannels.Count - 1)
        {
          var lastTrueMecoDspChannelId = ChannelConfiguration.MecoProductChannels[adjustmentIndex].FirmwareChannelIndexes.Last();
          var allMecoDspChannelId = ChannelConfiguration.MecoFirmwareChannelCount;

          if (lastTrueMecoDspChannelId < allMecoDspChannelId - 1)
          {
            var channels = new List<int>();

            for (var i = lastTrueMecoDspChannelId + 1; i < allMecoDspChannelId; i++)
            {
              channels.Add(i);
            }

            var femuMpoBoostPeakModeledValuesForDspChannels = MecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper.GetMpoBoostPeakModeledValuesForDspChannels(
              maximumMaxOutputValues,
              mpoBoostOffsetInDecibels,
              systemSaturation,
              systemSaturationOclPlus,
              _mpoBoostCurrentLimits,
              channels,
              ChannelConfiguration.MecoFirmwareChannels);

            for (var i = 0; i < channels.Count; i++)
            {
              _mpoBoostPeakModeledLevelsInDecibels.Add(channels[i], femuMpoBoostPeakModeledValuesForDspChannels[i]);
            }
          }
        }

        // These are starting caps in positions. Each firmware channel's candidate can only lower
        // them, so the channel with the least room sets the result.
        var adaptiveGainAdjustment = 6;
        var adaptiveMpoAdjustment = 2;
        var channelIndexPositions = 0;

        foreach (var channelIndex in ChannelConfiguration.MecoProductChannels[adjustmentIndex].FirmwareChannelIndexes)
        {
          // For example, with peak 112, offset 6, max output 110 and step 2: (112 + 6 - 110) / 2 =
          // 4, and 6 / 2 = 3, so the candidate is 3 and the gain cap drops from 6 to 3. The cast
          // truncates toward zero, so -0.5 becomes 0.
          var candidate = (int)Math.Min(
            (mpoBoostPeakModeledValuesForDspChannels[channelIndexPositions] + mpoBoostOffsetInDecibels - maximumMaxOutputValues[channelIndex]) / ChangeInDbPerGainPosition,
            mpoBoostOffsetInDecibels / ChangeInDbPerGainPosition);
          adaptiveGainAdjustment = adaptiveGainAdjustment.LimitByUpperBound(candidate);

          // Continuing the example: value = 112 + 3 × 2 = 118. With a parameter maximum of 120 and
          // a current limit of 119, (119 - 118) / 2 = 0.5, which truncates to 0, so the max-output
          // cap drops to 0.
          var value = mpoBoostPeakModeledValuesForDspChannels[channelIndexPositions] + adaptiveGainAdjustment * ChangeInDbPerGainPosition;
          var maxOutputCandidate = (int)Math.Min((Math.Min(maximumMaxOutputParameterValues[channelIndex], _mpoBoostCurrentLimits[channelIndex]) - value) / ChangeInDbPerGainPosition, 2);
          adaptiveMpoAdjustment = adaptiveMpoAdjustment.LimitByUpperBound(maxOutputCandidate);
          channelIndexPositions++;
        }

        // The sum is the number of extra positions this channel's map reserves beyond the computed
        // length.
        var additionalAdjustmentRequired = adaptiveMpoAdjustment + adaptiveGainAdjustment;

        // The map length is the computed length plus the reserve, clipped to the source map
        // length, so a reserve that pushes past the map just fills it. For example a length of 13,
        // a reserve of 4 and a map of 20 give min(17, 20) = 17.
        var largestPositionMapLength = Math.Min(
          positionMapLengthPerProductChannel + additionalAdjustmentRequired,
          positionMap.Count);

        // The OCL position is the map length minus the reserve minus 1. With the length 17 and
        // reserve 4 from the example above, it is 12. If the map clips the length to 15, it
        // becomes 10, and it can go below zero.
        _maxOCLPositions.Add(largestPositionMapLength - additionalAdjustmentRequired - 1);
        // The boost left over after the reserved positions are taken out. For example, an offset
        // of 10 with 4 positions of 2 dB each leaves 2, and an offset of 6 would leave -2.
        _mpoBoostOffsetsInDecibels.Add(mpoBoostOffsetInDecibels - additionalAdjustmentRequired * ChangeInDbPerGainPosition);

        return GetPositionMap(largestPositionMapLength, positionMap);
      };
    }

    /// <summary>
    /// Shorter lengths keep the last entries of the ordered map. For example, a map of 20 cut to 14
    /// skips its first 6 items. Requests of the full length or more return a clone.
    /// </summary>
    private static IPositionMap<int> GetPositionMap(int largestPositionMapLength, IPositionMap<int> positionMap)
    {
      if (largestPositionMapLength < positionMap.Count)
      {
        var truncatedPositionMap = new PositionMap<int>(positionMap.ToOrderedEnumerable().Skip(positionMap.Count - largestPositionMapLength).ToArray(largestPositionMapLength));
        return truncatedPositionMap;
      }
      
      return positionMap.Clone();
    }

    /// <summary>
    /// Gets the OCL threshold maximum value.
    /// </summary>
    public IReadOnlyList<double> OclThresholdMaximumValue
    {
      get
      {
        // With boost off, this returns the quantized maxima, negated on Piccolo.
        if (!_mecoFeature.GetIsMpoBoostEnabled())
        {
          return GetOclThresholdQuantizedMaximumValues();
        }

        // With boost on, this returns the peak levels recorded while the max-output maps were
        // built. It is empty if no map was built with current limits.
        return _mpoBoostPeakModeledLevelsInDecibels.Values.AsReadOnlyList();
      }
    }

    /// <summary>
    /// Gets the OCL threshold maximum digital values.
    /// </summary>
    public IReadOnlyList<double> OclThresholdMaximumDigitalValues => QuantizedOclThresholdMaximumValue;

    /// <summary>
    /// Gets the GainAtThresholdKneepoint1 parameter range.
    /// </summary>
    public IReadOnlyList<double> GainMaximumValue { get; protected set; }

    /// <summary>
    /// Always passes true as the provider flag. Only the non-Piccolo kneepoint 1 goes through this
    /// helper.
    /// </summary>
    private static IParameterValueProviderCollection<IAcousticValuePair<double>> GetThresholdKneepointParameterProviderCollection(
      ParameterIdentifier parameterIdentifier,
      IParameterValueProviderFactory parameterValueProviderFactory,
      int numberOfDspChannels)
    {
      return parameterValueProviderFactory.CreateParameterValueProviderCollection<double>(
        parameterIdentifier,
        numberOfDspChannels,
        true);
    }

    /// <summary>
    /// Piccolo passes false, matching the !isPiccolo flag used for kneepoints 2 and 3.
    /// </summary>
    private IParameterValueProviderCollection<IAcousticValuePair<double>> GetThresholdKneepoint1(
      IParameterValueProviderFactory parameterValueProviderFactory)
    {
      if (IsPiccolo)
      {
        return parameterValueProviderFactory.CreateParameterValueProviderCollection<double>(
          ParameterIdentifierProvider.ThresholdKneepoint1Parameter,
          ChannelConfiguration.MecoFirmwareChannelCount,
          false);
      }

      return GetThresholdKneepointParameterProviderCollection(
        ParameterIdentifierProvider.ThresholdKneepoint1Parameter,
        parameterValueProviderFactory,
        ChannelConfiguration.MecoFirmwareChannelCount);
    }

    /// <summary>
    /// Limits soft gain positions from the kneepoint 1 to kneepoint 2 compression, capped by
    /// DefaultMaximumCompressionRatio, with the music state and environment read when the rule
    /// runs.
    /// </summary>
    private LimitPositionsBySingleCompressionConstraintRule GetSoftDependsOnModerateCRRule(IProductChannel productChannel)
    {
      return new LimitPositionsBySingleCompressionConstraintRule(
        _thresholdKneepoint1,
        _thresholdKneepoint2,
        productChannel.FirmwareChannelIndexes,
        DefaultMaximumCompressionRatio,
        GetIsDedicatedMusicEnabled,
        MusicFeaturePreset,
        GetCurrentEnvironment);
    }

    /// <summary>
    /// Combines the moderate-versus-soft and moderate-versus-loud single constraints with both
    /// neighbor adjustments, using the moderate input level.
    /// </summary>
    private LimitPositionsByDualCompressionConstraintRule GetModerateDependsOnSoftCRRule(IProductChannel productChannel, IAdjustment<int> softAdjustment, IAdjustment<int> loudAdjustment)
    {
      return new LimitPositionsByDualCompressionConstraintRule(
        new LimitPositionsBySingleCompressionConstraintRule(
          _thresholdKneepoint2,
          _thresholdKneepoint1,
          productChannel.FirmwareChannelIndexes,
          DefaultMaximumCompressionRatio,
          GetIsDedicatedMusicEnabled,
          MusicFeaturePreset,
          GetCurrentEnvironment),

        new LimitPositionsBySingleCompressionConstraintRule(
          _thresholdKneepoint2,
          _thresholdKneepoint3,
          productChannel.FirmwareChannelIndexes,
          DefaultMaximumCompressionRatio,
          GetIsDedicatedMusicEnabled,
          MusicFeaturePreset,
          GetCurrentEnvironment),

        softAdjustment,
        loudAdjustment,
        GetIsDedicatedMusicEnabled,
        GetCurrentEnvironment,
        MusicFeaturePreset,
        InputLevelCategory.Moderate);
    }

    /// <summary>
    /// Built from the same arguments as GetModerateDependsOnSoftCRRule, but gives a separate rule
    /// instance for the moderate-on-loud dependency.
    /// </summary>
    private LimitPositionsByDualCompressionConstraintRule GetModerateDependsOnLoudCRRule(IProductChannel productChannel, IAdjustment<int> softAdjustment, IAdjustment<int> loudAdjustment)
    {
      return new LimitPositionsByDualCompressionConstraintRule(
        new LimitPositionsBySingleCompressionConstraintRule(
          _thresholdKneepoint2,
          _thresholdKneepoint1,
          productChannel.FirmwareChannelIndexes,
          DefaultMaximumCompressionRatio,
          GetIsDedicatedMusicEnabled,
          MusicFeaturePreset,
          GetCurrentEnvironment),

        new LimitPositionsBySingleCompressionConstraintRule(
          _thresholdKneepoint2,
          _thresholdKneepoint3,
          productChannel.FirmwareChannelIndexes,
          DefaultMaximumCompressionRatio,
          GetIsDedicatedMusicEnabled,
          MusicFeaturePreset,
          GetCurrentEnvironment),

        softAdjustment,
        loudAdjustment,
        GetIsDedicatedMusicEnabled,
        GetCurrentEnvironment,
        MusicFeaturePreset,
        InputLevelCategory.Moderate);
    }

    /// <summary>
    /// Limits loud gain positions from the kneepoint 3 to kneepoint 2 compression.
    /// </summary>
    private LimitPositionsBySingleCompressionConstraintRule GetLoudDependsOnModerateCRRule(IProductChannel productChannel)
    {
      return new LimitPositionsBySingleCompressionConstraintRule(
        _thresholdKneepoint3,
        _thresholdKneepoint2,
        productChannel.FirmwareChannelIndexes,
        DefaultMaximumCompressionRatio,
        GetIsDedicatedMusicEnabled,
        MusicFeaturePreset,
        GetCurrentEnvironment);
    }

    /// <summary>
    /// Gets the gain at threshold kneepoint 1 of every firmware channel.
    /// </summary>
    public IReadOnlyList<double> GainAtThresholdKneepoint1 => _gainSoft.ParameterValues;

    /// <summary>
    /// Gets the gain at threshold kneepoint 2 of every firmware channel.
    /// </summary>
    public IReadOnlyList<double> GainAtThresholdKneepoint2 => _gainModerate.ParameterValues;

    /// <summary>
    /// Gets the gain at threshold kneepoint 3 of every firmware channel.
    /// </summary>
    public IReadOnlyList<double> GainAtThresholdKneepoint3 => _gainLoud.ParameterValues;

    /// <summary>
    /// Gets the threshold kneepoint 1 of every firmware channel.
    /// </summary>
    public IReadOnlyList<double> ThresholdKneepoint1 => _thresholdCachedReadonlyListProvider1.ReadOnlyList;

    /// <summary>
    /// Gets the threshold kneepoint 2 of every firmware channel.
    /// </summary>
    public IReadOnlyList<double> ThresholdKneepoint2 => _thresholdCachedReadonlyListProvider2.ReadOnlyList;

    /// <summary>
    /// Gets the threshold kneepoint 3 of every firmware channel.
    /// </summary>
    public IReadOnlyList<double> ThresholdKneepoint3 => _thresholdCachedReadonlyListProvider3.ReadOnlyList;

    /// <summary>
    /// Gets the compression ratio 3 parameter.
    /// </summary>
    public IReadOnlyList<double> CompressionRatio3 => _compressionRatio3.ParameterValue;

    /// <summary>
    /// Gets the OCL threshold, including the MPO boost offset when MPO boost is in use.
    /// </summary>
    public IReadOnlyList<double> OCLThreshold
    {
      get
      {
        if (IsPiccolo)
        {
          // Piccolo negates every max-output value and never adds the boost offset.
          return _maxOutput.ParameterValues.SelectToArray(v => v * -1);
        }

        // The raw values are used when boost is off, and also when dedicated music is on even if
        // boost is enabled.
        if (!_mecoFeature.GetIsMpoBoostEnabled() || GetIsDedicatedMusicEnabled())
        {
          return _maxOutput.ParameterValues;
        }

        // Otherwise the boost offset is added to each value. For example, 100 with an offset of 6
        // gives 106.
        return _maxOutput.ParameterValues.SelectToReadOnlyList(p => p + _mpoBoostOffsetInDecibels);
      }
    }

    #region OCL Parameter Accessors
    /// <Inheritdoc cref="IModelInputMecoPreset.MaxOutputParameterIdentifier"/>
    public ParameterIdentifier MaxOutputParameterIdentifier => ParameterIdentifierProvider.MaxOutputParameter;

    /// <Inheritdoc cref="IModelInputMecoPreset.GainAtThresholdKneepoint1ParameterIdentifier"/>
    public ParameterIdentifier GainAtThresholdKneepoint1ParameterIdentifier => ParameterIdentifierProvider.GainAtThresholdKneepoint1Parameter;

    /// <Inheritdoc cref="IModelInputMecoPreset.ThresholdQuantumValue"/>
    public double ThresholdQuantumValue
    {
      get
      {
        // Outside Piccolo, the quantum comes from the kneepoint 2 provider's first element. The
        // cast throws if the provider is not that quantizer type.
        if (!IsPiccolo)
        {
          return ((ISingleParameterValueQuantizer<IReadOnlyList<IAcousticValuePair<double>>>)ThresholdKneepoint2ParameterValueCollection).QuantumValue[0].DigitalValue;
        }

        // Piccolo uses a fixed quantum of 1.
        return 1;

      }
    }

    /// <inheritdoc />
    public IParameterValueProviderCollection<IAcousticValuePair<double>> ThresholdKneepoint1ParameterValueCollection
    {
      get
      {
        return _thresholdKneepoint1;
      }
    }

    /// <inheritdoc />
    public IParameterValueProviderCollection<IAcousticValuePair<double>> ThresholdKneepoint2ParameterValueCollection
    {
      get
      {
        return _thresholdKneepoint2;
      }
    }

    /// <inheritdoc />
    public IParameterValueProviderCollection<IAcousticValuePair<double>> ThresholdKneepoint3ParameterValueCollection
    {
      get
      {
        return _thresholdKneepoint3;
      }
    }

    #endregion

    /// <summary>
    /// Called by a dependent component when dependency injection has been completed.
    /// </summary>
    public virtual void OnDependenciesResolved()
    {
      // Returning here also skips the headroom read, the deserialization subscription, the volume
      // rules and the resolved flag. Derived classes that skip constraints therefore get none of
      // these.
      if (SkipGainConstraints)
      {
        return;
      }

      // The constraint rules and PositionChanged handlers are attached only on the first
      // resolution. Attaching them again would double every handler.
      if (!_areDependenciesResolvedAtLeastOnce)
      {
        InitializeGainConstraints();
      }

      // Refreshed on every resolution. It is 0 when the reserve-gain access or its gain is
      // missing.
      _maximumDynamicVolumeControlHeadroom = _dynamicReserveGainAccess?.DynamicReserveGain?.PositionMap.OrderedPositions.Last() ?? 0;

      // The flag prevents a second subscription when dependencies are resolved more than once.
      if (_deserializationNotifier != null && !_hasDeserializationNotifierBeenSubscribed)
      {
        _deserializationNotifier.DeserializationCompleted += OnDeserializationCompleted;
        _hasDeserializationNotifierBeenSubscribed = true;
      }

      // Created at most once, and only when both volume control and fitting configuration were
      // injected.
      if (!_volumeControlRulesHaveBeenCreated && _volumeControlFeature != null && _fittingConfigurationFeature != null)
      {
        var volumeControlGain = _volumeControlFeature.Gain;

        // The rule runs only while the volume control has a reserve gain or must update gain for
        // target match, and it is skipped during deserialization.
        var allGainsDependsOnVolumeControlGainRule =
          Features.Framework.Adjustments.AdjustmentPositionDependencyRuleExtensions.IgnoreWhenDeserializing(
            ConditionallyAppliedAdjustmentPositionDependencyRule<int, int>.Create(
              new AllGainsDependsOnVolumeControlGainRule(
                _fittingConfigurationFeature,
                _presetLinkingSuppression),
              () => _volumeControlFeature.ReserveGain != null ||
                    _volumeControlFeature.ShouldUpdateGainForTargetMatch));

        foreach (var allGain in AllGains)
        {
          // Each AllGains adjustment follows the single volume control gain through the same rule
          // instance.
          allGain.DependsOn(volumeControlGain, allGainsDependsOnVolumeControlGainRule);
        }

        _volumeControlRulesHaveBeenCreated = true;
      }

      _areDependenciesResolvedAtLeastOnce = true;
    }

    /// <inheritdoc />
    public bool IsWideBandOclEnabled
    {
      get
      {
        // An explicit output-referred state from the OCL provider wins, inverted, so ORO enabled
        // means wide-band OCL is off.
        if (_oclFeature != null && _oclFeature.IsOutputReferredOclEnabled.HasValue)
        {
          return !_oclFeature.IsOutputReferredOclEnabled.Value;
        }

        // Otherwise wide band is on unless the ORO parameter exists and reads true.
        return _oroclParameterValueProvider == null || !_oroclParameterValueProvider.ParameterValue;
      }
    }

    /// <summary>
    /// Quantizes a plain list by placing it in a one-entry DigitalInstrumentValues under the given
    /// identifier and reading the same entry back.
    /// </summary>
    internal static IReadOnlyList<double> QuantizeMaximumValues(
      IReadOnlyList<double> maximumValues,
      ParameterIdentifier identifier,
      IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
    {
      var ambiguousInstrument = new DigitalInstrumentValues
      {
        {identifier, maximumValues}
      };

      // The cast throws if the quantizer returns that entry as some other type.
      return (IReadOnlyList<double>)digitalParameterValuesQuantizer.QuantizeValues(ambiguousInstrument)[identifier];
    }

    /// <Inheritdoc cref="IModelInputMecoPreset.OrderedAdjustments"/>
    public virtual IReadOnlyList<IIndexedAdjustment> OrderedAdjustments
    {
      get
      {
        // Built on first read and then never refreshed. The order is soft, moderate and loud
        // unconstrained gains, then max output, with nulls removed.
        if (_orderedAdjustments == null)
        {
          _orderedAdjustments = _unconstrainedGainSoft
            .Concat(_unconstrainedGainModerate)
            .Concat(_unconstrainedGainLoud)
            .Concat(_maxOutput.ToIndexedAdjustments())
            .Where(a => a != null)
            .AsReadOnlyList();
        }

        return _orderedAdjustments;
      }
    }

    /// <inheritdoc/>
    public int RemainingNoticeableGainFromMaximum
    {
      get
      {
        // Uses the fitting side and passes no fitting formula, so the WFA low-band check never
        // matches the formula.
        var side = _fittingConfigurationFeature.Side.Position.AsEnum();
        return GetRemainingNoticeableGainFromMaximumWithConstraints(null, side);
      }
    }

    /// <summary>
    /// Gets the remaining noticeable gain from maximum with constraints.
    /// </summary>
    /// <param name="fittingFormula">The fitting formula.</param>
    /// <param name="side">The side.</param>
    /// <returns>The remaining noticeable gain from maximum when certain fitting constraints are applied.</returns>
    public int GetRemainingNoticeableGainFromMaximumWithConstraints(FittingFormulaName fittingFormula, Side side)
    {
      // Finds the AllGains adjustment at the highest position among channels that are not ignored.
      // The strict comparison keeps the first one on ties.
      var maxPosition = int.MinValue;
      IAdjustment<int> allGainsAdjustmentAtMaxPosition = null;

      for (var i = 0; i < AllGains.Count; i++)
      {
        var allGainsAdjustment = AllGains[i];

        if (!ShouldIgnoreAllGainsAdjustmentOnOpenEar(i) && !ShouldIgnoreAllGainsAdjustmentAtThisFrequency(i, fittingFormula, side) && allGainsAdjustment.Position > maxPosition)
        {
          maxPosition = allGainsAdjustment.Position;
          allGainsAdjustmentAtMaxPosition = allGainsAdjustment;
        }
      }

      var allGainsPosition = allGainsAdjustmentAtMaxPosition.Position;
      // The remaining gain is the steps to the top of the map times the step, plus the headroom.
      // For example, (20 - 15) × 2 + 4 = 14.
      return (allGainsAdjustmentAtMaxPosition.PositionMap.OrderedPositions.Last() - allGainsPosition) * ChangeInDbPerGainPosition + _maximumDynamicVolumeControlHeadroom;
    }

    /// <summary>
    /// Finds the closest position value for the indicated gain value.
    /// </summary>
    /// <param name="desiredGain">The gain value.</param>
    /// <param name="productChannelIndex">Each firmware channel will typically have the same allowable gain range.  That said, this parameter is needed to construct the position value.</param>
    /// <returns>The position that stores the closest match for the indicated gain.</returns>
    public int FindClosestPositionForGain(double desiredGain, int productChannelIndex)
    {
      // Works from the gain maximum of the product channel and the soft gain map's top index, both
      // per channel.
      var allGainMax = GainMaximumValue[productChannelIndex];
      var maxGainPosition = _gainSoft[productChannelIndex].PositionMap.OrderedPositions.Count - 1;
      // For example, with a maximum of 60, a desired gain of 45 and a step of 2: 7.5 rounds to 8
      // (Convert.ToInt32 rounds halves to even), so the position is 30 - 8 = 22.
      var diff = Convert.ToInt32((allGainMax - desiredGain) / ChangeInDbPerGainPosition);
      // Out-of-range results are clamped to 0 through the top index. A desired gain above the
      // maximum gives a negative diff and is clamped to the top.
      return (maxGainPosition - diff).LimitByBounds(0, maxGainPosition);
    }

    /// <summary>
    /// Gets the gain at the given position.
    /// </summary>
    /// <param name="position">The position.</param>
    /// <returns>Returns the gain value associated to the passed in position</returns>
    public double GetGainForPosition(int position)
    {
      // Uses channel 0's maximum and map for every position.
      var maxGain = GainMaximumValue[0]; // gain maximum value is the same for all channels
      // This is the map span in dB, not a position: (count - 1) × step. For 31 positions at 2 dB
      // it is 60.
      var maxGainPosition = (_gainSoft[0].PositionMap.OrderedPositions.Count - 1) * ChangeInDbPerGainPosition;
      // Reads the parameter value that the map stores at the given position.
      var position1 = (double)_gainSoft[0].PositionMap[position].ParameterValues.First();
      var difference = maxGainPosition - position1;
      // The gain is the maximum minus (span - parameter value). For example, 60 - (60 - 50) = 50.
      var gainValue = maxGain - difference;
      return gainValue;
    }

    /// <summary>
    /// Exposes the Max OCL Plus positions for each instance of Meco that is created.  If the feature preset supports MPO Boost, the Max OCL Plus positions
    /// can be negative.  Therefore, the return value of this property is of type int.
    /// </summary>
    public IReadOnlyList<int> MaxOCLPLusPositions
    {
      // Holds one entry per max-output map built with boost current limits, and stays empty
      // otherwise.
      get { return _maxOCLPositions.AsReadOnlyList(); }
    }

    private bool ShouldIgnoreAllGainsAdjustmentAtThisFrequency(int channelIndex, FittingFormulaName fittingFormula, Side side)
    {
      // No matter what the patient age group is, for pediatrics, the AAL should be checked at every frequency
      if (_isPediatricFitting)
      {
        return false;
      }

      // Channels with display center frequencies below 750 are skipped only when the WFA low-band
      // condition holds.
      if (ShouldLowerBandGainsBelow750Hz(fittingFormula, side) && ChannelConfiguration.MecoProductChannels[channelIndex].DisplayCenterFrequency < 750)
      {
        return true;
      }

      // Channels with display center frequencies above 4800 are always skipped for non-pediatric
      // fittings.
      return ChannelConfiguration.MecoProductChannels[channelIndex].DisplayCenterFrequency > 4800;
    }

    private bool ShouldLowerBandGainsBelow750Hz(FittingFormulaName fittingFormula, Side side)
    {
      // Only the WFA formula can lower the low bands.
      if (fittingFormula == FittingFormulaName.Wfa)
      {
        var airConductionThresholds = _patientInfo.GetAudiogramForSide(side).AirConductionThresholds;

        // True when either the 250 or the 500 air-conduction threshold is present and below 50. &&
        // binds tighter than ||, so each presence check guards its own lookup.
        if (airConductionThresholds.Frequencies.Contains(250) && airConductionThresholds[250].Value < 50 ||
            airConductionThresholds.Frequencies.Contains(500) && airConductionThresholds[500].Value < 50)
        {
          return true;
        }
      }

      return false;
    }

    private bool ShouldIgnoreAllGainsAdjustmentOnOpenEar(int channelIndex)
    {
      // Leaves out only the first product channel, and only when the acoustic options report open.
      return _acousticOptions.IsOpen(true) && channelIndex == 0;
    }

    /// <summary>
    /// Refreshes the pediatric state and the compression ratio 3 parameter once deserialization has completed.
    /// </summary>
    protected virtual void OnDeserializationCompleted(object sender, EventArgs eventArgs)
    {
      // A missing patient info counts as pediatric, and so does any age group other than Adult.
      _isPediatricFitting = _patientInfo == null || _patientInfo.PatientAgeGroup != PatientAgeGroup.Adult;

      // The update is not forced, so nothing is recalculated here when
      // SkipCompressionRatio3Updates is set.
      for (var index = 0; index < ChannelConfiguration.MecoProductChannels.Count; index++)
      {
        UpdateCompressionRatio3(ChannelConfiguration.MecoProductChannels[index], GainModerate[index], GainLoud[index], false);
      }
    }

    private IReadOnlyList<double> GetMpoBoostDecibelOffsets()
    {
      // The boost translators call this to see the offsets as they stand at that moment.
      return _mpoBoostOffsetsInDecibels.AsReadOnlyList();
    }

    private IReadOnlyList<double> GetOclThresholdQuantizedMaximumValues()
    {
      if (IsPiccolo)
      {
        // Returns a negated copy, so the stored list keeps its own sign.
        return QuantizedOclThresholdMaximumValue.SelectToArray(v => v * -1);
      }

      return QuantizedOclThresholdMaximumValue;
    }

    /// <summary>
    /// Updates the compression ratio 3 parameter after quantization/clipping.
    /// </summary>
    public void UpdateCompressionRatio3()
    {
      // A forced update runs even when derived classes skip updates, and it always clamps the
      // ratio.
      for (var index = 0; index < ChannelConfiguration.MecoProductChannels.Count; index++)
      {
        UpdateCompressionRatio3(ChannelConfiguration.MecoProductChannels[index], GainModerate[index], GainLoud[index], true);
      }
    }

    private void UpdateCompressionRatio3(IProductChannel productChannel, IAdjustment<int> gainModerateAdjustment, IAdjustment<int> gainLoudAdjustment, bool forceUpdate)
    {
      // Unforced updates, from position changes and deserialization, respect the skip flag.
      if (!forceUpdate && SkipCompressionRatio3Updates)
      {
        return;
      }

      var isDedicatedMusicEnabled = GetIsDedicatedMusicEnabled();
      // Starts from a copy of the current ratios, so firmware channels outside this product
      // channel keep their values.
      var compressionRatios = CompressionRatio3.ToArray();

      foreach (var firmwareChannelIndex in productChannel.FirmwareChannelIndexes)
      {
        // Both gains come from the adjustments' current position in their maps, so they are the
        // same for every firmware channel of the product channel, and only the thresholds vary.
        var gainModerate = (double)gainModerateAdjustment.PositionMap[gainModerateAdjustment.Position].ParameterValues[0];
        var gainLoud = (double)gainLoudAdjustment.PositionMap[gainLoudAdjustment.Position].ParameterValues[0];
        var thresholdModerate = ThresholdKneepoint2[firmwareChannelIndex];
        var thresholdLoud = ThresholdKneepoint3[firmwareChannelIndex];

        // The ratio is computed from the moderate and loud kneepoints and their gains.
        var compressionRatio = GainLoudToSpeechCompressionRatioTranslator.CalculateCompressionRatio(thresholdModerate, gainModerate, thresholdLoud, gainLoud);

        // With music enabled or a forced update, infinity becomes the default maximum and the
        // result is clamped to 1 through that maximum. For example, 4.2 becomes 3 and 0.8 becomes
        // 1 when the default is 3.
        if (isDedicatedMusicEnabled || forceUpdate)
        {
          if (double.IsInfinity(compressionRatio))
          {
            compressionRatio = DefaultMaximumCompressionRatio;
          }

          compressionRatio = compressionRatio.LimitByBound(1, DefaultMaximumCompressionRatio);
        }
        else if (double.IsInfinity(compressionRatio))
        {
          // Otherwise only infinity is rejected, and finite ratios outside 1 to the maximum are
          // stored unchanged.
          throw new InvalidOperationException("The compression slope results in a compression ratio of infinity.");
        }

        compressionRatios[firmwareChannelIndex] = compressionRatio;
      }

      // Writes the whole list back in one assignment.
      _compressionRatio3.ParameterValue = compressionRatios;
    }

    /// <summary>
    /// Gets the compression ratio from Kneepoint1ToKneepoint2 for a given product channel index
    /// </summary>
    /// <param name="productChannelIndex">Channel from the product structure.</param>
    public double GetCompressionRatioFromKneepoint1ToKneepoint2(int productChannelIndex)
    {
      // The index must lie between 0 and the product channel count minus 1.
      productChannelIndex.ThrowIfNegative(nameof(productChannelIndex));
      if (productChannelIndex >= ChannelConfiguration.MecoProductChannels.Count)
      {
        throw new ArgumentOutOfRangeException(nameof(productChannelIndex), productChannelIndex, "Must be a valid channel index.");
      }

      // Only the first firmware channel of the product channel is used.
      var firmwareChannelIndex = ChannelConfiguration.MecoProductChannels[productChannelIndex].FirmwareChannelIndexes.First();

      var p1 = ThresholdKneepoint1[firmwareChannelIndex];
      var p2 = ThresholdKneepoint2[firmwareChannelIndex];

      var g1 = GainAtThresholdKneepoint1[firmwareChannelIndex];
      var g2 = GainAtThresholdKneepoint2[firmwareChannelIndex];

      return CompressionRatioExtensions.CalculateCompressionRatio(p1, g1, p2, g2);
    }

    /// <summary>
    /// Gets the compression ratio from Kneepoint2ToKneepoint3 for a given product channel index
    /// </summary>
    /// <param name="productChannelIndex">Channel from the product structure.</param>
    /// <param name="forceCalculation">Indicates to ignore using CR3 if music is enabled and perform a calculation.</param>
    public double GetCompressionRatioFromKneepoint2ToKneepoint3(int productChannelIndex, bool forceCalculation = false)
    {
      productChannelIndex.ThrowIfNegative(nameof(productChannelIndex));
      if (productChannelIndex >= ChannelConfiguration.MecoProductChannels.Count)
      {
        throw new ArgumentOutOfRangeException(nameof(productChannelIndex), productChannelIndex, "Must be a valid channel index.");
      }

      // This reads as (music && !Piccolo) || force. Piccolo therefore computes only when forced.
      if (GetIsDedicatedMusicEnabled() && !IsPiccolo || forceCalculation)
      {
        var firmwareChannelIndex = ChannelConfiguration.MecoProductChannels[productChannelIndex].FirmwareChannelIndexes.First();

        var p3 = ThresholdKneepoint3[firmwareChannelIndex];
        var p2 = ThresholdKneepoint2[firmwareChannelIndex];

        var g2 = GainAtThresholdKneepoint2[firmwareChannelIndex];
        var g3 = GainAtThresholdKneepoint3[firmwareChannelIndex];

        return CompressionRatioExtensions.CalculateCompressionRatio(p2, g2, p3, g3);
      }

      // Otherwise this returns the stored compression ratio 3 of the first firmware channel.
      var compressionRatio3Value = CompressionRatio3.ElementAt(ChannelConfiguration.MecoProductChannels[productChannelIndex].FirmwareChannelIndexes.First());
      return compressionRatio3Value;
    }

    private void InitializeGainConstraints()
    {
      for (var index = 0; index < ChannelConfiguration.MecoProductChannels.Count; index++)
      {
        var productChannel = ChannelConfiguration.MecoProductChannels[index];

        // For easier reading of the rules, I decided to rename the existing IAdjustment into its respective constrained IAdjustment wording.
        var softConstrained = GainSoft[index];
        var moderateConstrained = GainModerate[index];
        var loudConstrained = GainLoud[index];
        var softUnconstrained = UnconstrainedGainSoft[index];
        var moderateUnconstrained = UnconstrainedGainModerate[index];
        var loudUnconstrained = UnconstrainedGainLoud[index];
        var allGainsAdjustment = AllGains[index];

        // Either moderate or loud moving recomputes compression ratio 3 for this product channel,
        // without forcing.
        moderateConstrained.PositionChanged += (a, e) => UpdateCompressionRatio3(productChannel, moderateConstrained, loudConstrained, false);
        loudConstrained.PositionChanged += (a, e) => UpdateCompressionRatio3(productChannel, moderateConstrained, loudConstrained, false);

        var softDependsOnModerateCRRule = GetSoftDependsOnModerateCRRule(productChannel);
        var moderateDependsOnSoftCRRule = GetModerateDependsOnSoftCRRule(productChannel, softConstrained, loudConstrained);
        var moderateDependsOnLoudCRRule = GetModerateDependsOnLoudCRRule(productChannel, softConstrained, loudConstrained);
        var loudDependsOnModerateCRRule = GetLoudDependsOnModerateCRRule(productChannel);

        // One combined rule governs soft and moderate while deserializing. The single compression
        // rules below are switched off during deserialization.
        var gainsDeserializationCompressionConstraintRule = new GainsDeserializationCompressionConstraintRule(
          softConstrained,
          moderateConstrained,
          loudConstrained,
          softDependsOnModerateCRRule,
          moderateDependsOnSoftCRRule,
          loudDependsOnModerateCRRule,
          GetIsDedicatedMusicEnabled,
          GetCurrentEnvironment);

        // Loud has no dependency on this combined rule, only the compression rule attached below.
        softConstrained.DependsOn(moderateConstrained, gainsDeserializationCompressionConstraintRule);
        moderateConstrained.DependsOn(softConstrained, gainsDeserializationCompressionConstraintRule);
        moderateConstrained.DependsOn(loudConstrained, gainsDeserializationCompressionConstraintRule);
        softConstrained.DependsOn(moderateConstrained, softDependsOnModerateCRRule.IgnoreWhenDeserializing());
        moderateConstrained.DependsOn(softConstrained, moderateDependsOnSoftCRRule.IgnoreWhenDeserializing());
        moderateConstrained.DependsOn(loudConstrained, moderateDependsOnLoudCRRule.IgnoreWhenDeserializing());
        loudConstrained.DependsOn(moderateConstrained, loudDependsOnModerateCRRule.IgnoreWhenDeserializing());

        // Each action replays its rule with a no-change event of position 0 to 0, so the
        // constraint can be re-applied without a real move.
        CompressionRatioRules.Add(() => softDependsOnModerateCRRule.Apply(moderateConstrained, new PositionChangedEventArgs<int>(0, 0, false), softConstrained));
        CompressionRatioRules.Add(() => moderateDependsOnSoftCRRule.Apply(softConstrained, new PositionChangedEventArgs<int>(0, 0, false), moderateConstrained));
        CompressionRatioRules.Add(() => moderateDependsOnLoudCRRule.Apply(loudConstrained, new PositionChangedEventArgs<int>(0, 0, false), moderateConstrained));
        CompressionRatioRules.Add(() => loudDependsOnModerateCRRule.Apply(moderateConstrained, new PositionChangedEventArgs<int>(0, 0, false), loudConstrained));

        // One mirror rule instance, built around the moderate unconstrained gain, is shared by the
        // soft and loud dependencies.
        var mirrorPositionRemovingSingleCompressionConstraintRule = new MirrorPositionRemovingSingleCompressionConstraintRule(moderateUnconstrained, _presetLinkingSuppression);

        softConstrained.DependsOn(softUnconstrained, mirrorPositionRemovingSingleCompressionConstraintRule);
        loudConstrained.DependsOn(loudUnconstrained, mirrorPositionRemovingSingleCompressionConstraintRule);
        // Moderate mirrors through a dual rule that also sees the soft and loud unconstrained
        // gains.
        moderateConstrained.DependsOn(moderateUnconstrained,
          new MirrorPositionRemovingDualCompressionConstraintRule(
            softUnconstrained,
            loudUnconstrained,
            _presetLinkingSuppression,
            GetIsDedicatedMusicEnabled,
            GetCurrentEnvironment));

        // Moving AllGains moves the soft unconstrained gain. The rule is also given the moderate
        // and loud unconstrained gains.
        softUnconstrained.DependsOn(allGainsAdjustment, new MoveAllGainsRule(moderateUnconstrained, loudUnconstrained));
      }
    }

    /// <summary>
    /// Replaces the digital values of threshold kneepoint 1 with the given nominal values.
    /// </summary>
    /// <param name="nominalDigitalValues">The digital value for each firmware channel.</param>
    public void UpdateTK1ParameterValueCollection(IReadOnlyList<double> nominalDigitalValues)
    {
      // Piccolo uses the shared helper. The loop below does the same clone-and-replace for other
      // devices.
      if (IsPiccolo)
      {
        UpdateTKParameterValueCollection(nominalDigitalValues, ThresholdKneepoint1ParameterValueCollection);
        return;
      }

      IParameterValueProvider<IReadOnlyList<IAcousticValuePair<double>>> thresholdKneepoint1Provider = ThresholdKneepoint1ParameterValueCollection;
      var updatedValues = new List<IAcousticValuePair<double>>();

      // The count comes from the current provider list, so the given values need at least that
      // many entries.
      for (var index = 0; index < thresholdKneepoint1Provider.ParameterValue.Count; index++)
      {
        // Each pair is cloned and only its digital value is replaced, so the other parts of the
        // pair are kept.
        var updatedValue = thresholdKneepoint1Provider.ParameterValue[index].Clone();
        updatedValue.DigitalValue = nominalDigitalValues[index];
        updatedValues.Add(updatedValue);
      }

      // Assigning a new list, rather than editing the old pairs, is what hands the change to the
      // provider.
      thresholdKneepoint1Provider.ParameterValue = updatedValues;
    }

    /// <summary>
    /// Replaces the digital values of threshold kneepoint 2.
    /// </summary>
    /// <param name="digitalValues">The digital value for each firmware channel.</param>
    public void UpdateTK2ParameterValueCollection(IReadOnlyList<double> digitalValues)
    {
      // Same clone-and-replace of digital values as for kneepoint 1.
      UpdateTKParameterValueCollection(digitalValues, ThresholdKneepoint2ParameterValueCollection);
    }

    /// <summary>
    /// Replaces the digital values of threshold kneepoint 3.
    /// </summary>
    /// <param name="digitalValues">The digital value for each firmware channel.</param>
    public void UpdateTK3ParameterValueCollection(IReadOnlyList<double> digitalValues)
    {
      UpdateTKParameterValueCollection(digitalValues, ThresholdKneepoint3ParameterValueCollection);
    }

    private static void UpdateTKParameterValueCollection(IReadOnlyList<double> digitalValues, IParameterValueProviderCollection<IAcousticValuePair<double>> parameterValueProviders)
    {
      IParameterValueProvider<IReadOnlyList<IAcousticValuePair<double>>> parameterValueProvider = parameterValueProviders;
      var updatedValues = new List<IAcousticValuePair<double>>();

      // One clone per existing element, with the digital value taken from the same index of the
      // input.
      for (var index = 0; index < parameterValueProvider.ParameterValue.Count; index++)
      {
        var updatedValue = parameterValueProvider.ParameterValue[index].Clone();
        updatedValue.DigitalValue = digitalValues[index];
        updatedValues.Add(updatedValue);
      }

      // The whole list is replaced in a single assignment.
      parameterValueProvider.ParameterValue = updatedValues;
    }
  }
}
