/*
 * Builds the data behind a one-ear fitting report. RefreshFittingReportInstrument reads the
 * instrument for the view model's side and fills a FittingReportInstrument with an audiogram grid,
 * configuration rows, indicator rows, paired accessories, the user-controls model, the adaptive
 * and streaming feature lists and, if asked, channel-specific values. Most rows are LabelAndValue
 * pairs made by Try helpers; a helper returns false to leave its row out when the hearing-aid
 * component or setting it needs is absent. Boolean-style rows carry TrueTemplateName or
 * FalseTemplateName as their template. Activation passes on to three injected helper view models,
 * which the indicator, feature and user-control sections read.
 */
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.SelfCheck;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.PowerManagement;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Application.FittingViews.ExperienceManager;
using ProFit.Application.FittingViews.Indicators;
using ProFit.Application.FittingViews.Reports.FittingReport.Data;
using ProFit.Application.FittingViews.Reports.FittingReport.Data.FeatureFactories;
using ProFit.Application.FittingViews.UserControls;
using ProFit.Application.FittingViews.UserControls.ReportControl;
using ProFit.Controls.General.WPF;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Controls.WPF;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace ProFit.Application.FittingViews.Reports.FittingReport
{
    /// <summary>
    /// NonShared creation means each MEF import gets its own instance, so a report view model for
    /// one side does not share its side, helpers or snapshot with another.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FittingReportViewModel : BinauralFittingViewModel
    {
        /// <summary>
        /// Template keys stored in LabelAndValue.TemplateName by the indicator and
        /// feedback-canceller rows. A row left without a template keeps only its text Value.
        /// </summary>
        public static readonly string FalseTemplateName = "falseTemplate";
        public static readonly string TrueTemplateName = "trueTemplate";
        public static readonly string StringTemplateName = "stringTemplate";
        /// <summary>
        /// Text used as the volume step size when no control on the device can change volume.
        /// </summary>
        public static readonly string DisabledText = "---";

        #region Props
        /// <summary>
        /// Within this class only RefreshFittingReportInstrument assigns this, so it stays null
        /// until that method has run at least once.
        /// </summary>
        public FittingReportInstrument FittingReportInstrument { get; set; }
        #endregion Props

        #region Fields
        /// <summary>
        /// The ear this report describes. It picks the instrument out of Instruments and chooses
        /// which single-side adjustment is read from each binaural indicator view model.
        /// </summary>
        private readonly FittingSide _side;
        private readonly IndicatorsViewModel _indicatorsViewModel;
        private readonly SoundManagerViewModel _soundManagerViewModel;
        private readonly UserControlsReportControlViewModel _userControlsReportControlViewModel;
        /// <summary>
        /// Holds the three injected helpers in one list so SetActive and SetInactive can toggle
        /// them together.
        /// </summary>
        private readonly IList<ViewModelBase> _externalViewModels;
        #endregion Fields

        #region Constructor
        /// <summary>
        /// MEF supplies the side and the helper view models; the context goes to the base class.
        /// </summary>
        [ImportingConstructor]
        public FittingReportViewModel(
            IFittingViewModelContext context,
            FittingSide side,
            IndicatorsViewModel indicatorsViewModel,
            SoundManagerViewModel soundManagerViewModel,
            UserControlsReportControlViewModel userControlsReportControlViewModel)
            : base(context)
        {
            _side = side;
            _indicatorsViewModel = indicatorsViewModel;
            _soundManagerViewModel = soundManagerViewModel;
            _userControlsReportControlViewModel = userControlsReportControlViewModel;
            // The order of this list does not matter, because it is only used to set IsActive on
            // every entry.
            _externalViewModels = new List<ViewModelBase> { _indicatorsViewModel, _soundManagerViewModel, _userControlsReportControlViewModel };
        }
        #endregion Constructor

        /// <summary>
        /// Activates the base first, then the three helpers, so they are active whenever this view
        /// model is. The indicator, sound manager and user-control sections of the report read from
        /// them.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            foreach (var viewModel in _externalViewModels)
            {
                viewModel.IsActive = true;
            }
        }

        /// <summary>
        /// Mirrors SetActive: the base is deactivated first, then each helper, so no helper stays
        /// active after the report view is left.
        /// </summary>
        protected override void SetInactive()
        {
            base.SetInactive();

            foreach (var viewModel in _externalViewModels)
            {
                viewModel.IsActive = false;
            }
        }

        /// <summary>
        /// Replaces the whole snapshot on every call rather than updating it.
        /// includeChannelSpecificValues decides whether the channel section is filled.
        /// includeStreaming is only passed on to the channel value provider.
        /// </summary>
        public void RefreshFittingReportInstrument(
            bool includeChannelSpecificValues, bool includeStreaming)
        {
            FittingReportInstrument = GetFittingReportInstrument(includeChannelSpecificValues, includeStreaming);
        }

        public IFittingInstrument FittingInstrument
        {
            // Looks the instrument up in the base class's Instruments by this view model's side on
            // every access, so it reflects the current instrument.
            get { return (Instruments[_side]); }
        }

        private FittingReportInstrument GetFittingReportInstrument(
            bool includeChannelSpecificValues,
            bool includeStreaming)
        {
            // Reads the instrument once into a local so every section of one snapshot comes from
            // the same instrument object.
            IFittingInstrument fittingInstrument = FittingInstrument;
            IVirtualHearingAid virtualHearingAid = fittingInstrument.VirtualHearingAid;
            var instrumentViewModel = InstrumentInfoViewModel.GetInstrumentInfo(fittingInstrument, _side, true);

            // Each property is filled by its own helper. A helper that finds nothing returns an
            // empty list or leaves rows out, so one missing feature does not stop the rest of the
            // report.
            var fittingReportInstrument = new FittingReportInstrument
            {
                Side = _side,
                SideName = FittingReportUtils.GetSideName(_side.ToPrinozo()),
                Model = instrumentViewModel.DisplayName,
                SerialNumber = instrumentViewModel.SerialNumber,
                InstrumentImage = instrumentViewModel.InstrumentImage,
                Firmware = instrumentViewModel.FormattedFirmwareVersion,
                Audiograms = GetAudiogramData(fittingInstrument),
                Configurations = GetConfigurationData(fittingInstrument),
                Indicators = GetIndicators(),
                Accessories = GetAccessories(fittingInstrument),
                UserControls = GetUserControls(_userControlsReportControlViewModel),
                AdaptiveFeatures = GetAdaptiveFeatures(),
                StreamingFeatures = GetStreamingFeatures(),
                SupportsParisBluetoothAccessories = virtualHearingAid.SupportsSlotBasedBluetoothStreamingAccessories()
            };

            // When the flag is false, ChannelSpecificValues and its display text keep whatever
            // FittingReportInstrument starts with. The provider is only built when the flag is
            // set.
            if (includeChannelSpecificValues)
            {
                var channelSpecificValueProvider =
                    new FittingReportChannelSpecificValueProvider(FittingInstrument, includeStreaming);
                fittingReportInstrument.ChannelSpecificValues =
                    channelSpecificValueProvider.GetChannelSpecificValues();
                fittingReportInstrument.ChannelSpecificValuesDisplayValuesText =
                    channelSpecificValueProvider.GetDisplayValuesText();
            }

            // Runs after the initializer because it scans the Audiograms already filled above.
            fittingReportInstrument.ShowAudiogramNote = IsAudiogramNoteShown(fittingReportInstrument);

            return fittingReportInstrument;
        }

        /// <summary>
        /// Hands the report the helper's Model object as returned, without building a separate
        /// report model.
        /// </summary>
        private static UserControlsReportControlModel GetUserControls(UserControlsReportControlViewModel userControlsReportControlViewModel)
        {
            return userControlsReportControlViewModel.Model;
        }

        private static bool IsAudiogramNoteShown(FittingReportInstrument fittingReportInstrument)
        {
            // Scans every cell of every audiogram row except header cells, which hold row titles
            // and frequency labels. For example, a value cell of "45*" turns the note on, while
            // "45" and "-" do not. Null values are skipped before Contains is called.
            return fittingReportInstrument.Audiograms.Any(vector => vector.Values.Any(vectorItem => !vectorItem.IsHeader
                && vectorItem.Value != null
                && vectorItem.Value.Contains("*")));
        }

        /// <summary>
        /// Builds the streaming section from five factories in a fixed order: preset environment,
        /// CROS, frequency lowering, tinnitus and feedback canceller. A factory that returns null
        /// is dropped, and the rest keep their relative order.
        /// </summary>
        private List<FittingReportFeature> GetStreamingFeatures()
        {
            IFittingInstrument fittingInstrument = FittingInstrument;
            // The instrument's own side is converted and passed on, so the preset environment
            // entry follows the instrument rather than the _side field.
            FittingReportFeature presetEnvironmentFeature = new PresetEnvironmentFeatureFactory(fittingInstrument.Side.ToFittingSide(), _soundManagerViewModel).Create();
            FittingReportFeature crosFeature = new CrosFeatureFactory(fittingInstrument.VirtualHearingAid).Create();
            FittingReportFeature frequencyLoweringFeature = new FrequencyLoweringFeatureFactory(fittingInstrument.VirtualHearingAid).Create();
            FittingReportFeature tinnitusFeature = new TinnitusFeatureFactory(fittingInstrument).Create();
            FittingReportFeature fbcFeature = new FeedbackCancellerFeatureFactory(fittingInstrument).Create();

            return new List<FittingReportFeature>
                {
                    presetEnvironmentFeature,
                    crosFeature,
                    frequencyLoweringFeature,
                    tinnitusFeature,
                    fbcFeature
                }
                .Where(x => x != null)
                .ToList();
        }

        /// <summary>
        /// Builds the adaptive section. The preset environment comes first, then the fast
        /// compressor if supported, then the sound-enhancement and comfort entries, and
        /// directionality last. Null results are removed at the end.
        /// </summary>
        private List<FittingReportFeature> GetAdaptiveFeatures()
        {
            IFittingInstrument fittingInstrument = FittingInstrument;
            var featureList = new List<FittingReportFeature>
            {
                new PresetEnvironmentFeatureFactory(fittingInstrument.Side.ToFittingSide(), _soundManagerViewModel).Create()
            };

            // The null-conditional with "?? false" treats a missing sound manager view model as
            // "not supported", so no factory runs for that feature.
            if (_soundManagerViewModel?.IsFastCompressorSupported ?? false)
            {
                featureList.Add(new FastCompressorFeatureFactory(fittingInstrument.Side.ToFittingSide(), _soundManagerViewModel).Create());
            }

            // With sound enhancement, one sound manager entry and one comfort classes entry are
            // added. Without it, CreateMany can add several comfort class entries, or none.
            if (_soundManagerViewModel?.IsSoundEnhancementSupported ?? false)
            {
                featureList.Add(new SoundManagerFeatureFactory(fittingInstrument.Side.ToFittingSide(), _soundManagerViewModel).Create());
                featureList.Add(new ComfortClassesFeatureFactory(fittingInstrument.Side.ToFittingSide(), _soundManagerViewModel).Create());
            }
            else
            {
                featureList.AddRange(new ComfortClassesFeatureFactory(fittingInstrument.Side.ToFittingSide(), _soundManagerViewModel).CreateMany());
            }

            featureList.Add(new DirectionalityFeatureFactory(fittingInstrument.Side.ToFittingSide(), fittingInstrument.VirtualHearingAid, _soundManagerViewModel).Create());

            // Removes null entries left by factories that had nothing to show. The preset
            // environment and directionality entries can be dropped here too.
            featureList = featureList.Where(x => x != null).ToList();

            return featureList;
        }

        /// <summary>
        /// Adds one row per currently paired accessory, with the accessory text as Label and Value
        /// left empty. No paired accessories gives an empty list.
        /// </summary>
        private List<LabelAndValue> GetAccessories(IFittingInstrument fi)
        {
            var accessories = new List<LabelAndValue>();
            var currentlyPairedAccessories = fi.DetailsDisplayAdapter.GetCurrentlyPairedAccessories();
            foreach (var pairedAccessory in currentlyPairedAccessories)
            {
                accessories.Add(new LabelAndValue { Label = pairedAccessory });
            }

            return accessories;
        }

        /// <summary>
        /// Builds the indicator rows: one per composite indicator, then the global indicator light
        /// row if it is enabled, then padding to an even count.
        /// </summary>
        private List<LabelAndValue> GetIndicators()
        {
            var indicators = new List<LabelAndValue>();

            // AsList materialises the composite indicators, so Any and Select work on the same
            // sequence.
            var compositeIndicators = _indicatorsViewModel.CompositeIndicatorContainerViewModel.CompositeIndicators.AsList();
            if (compositeIndicators.Any())
            {
                indicators.AddRange(
                    compositeIndicators.Select(
                        indicator =>
                        {
                            // The fall management indicator is handled separately. Its row depends
                            // only on IsForceEnabled and ignores the side-specific adjustment.
                            if (indicator is FallManagementIndicatorViewModel fallManagementIndicator)
                            {
                                return GetLabelAndValueForFallManagementIndicator(indicator.Label, fallManagementIndicator.IsForceEnabled);
                            }

                            // Every other composite indicator is read through the adjustment for
                            // this view model's side.
                            return GetLabelAndValueForNullableBooleanViewModel(indicator.Label, indicator.EnabledAdjustmentWithIndeterminateState, _side);
                        }));
            }

            // The global indicator light row is added only when its view model is enabled. When it
            // is disabled, the row is missing entirely rather than shown as not supported.
            if (_indicatorsViewModel.GlobalIndicatorContainerViewModel.IsLedEnabledViewModel
                .IsEnabled)
            {
                indicators.Add(
                    GetLabelAndValueForBooleanViewModel(
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GlobalIndicatorLightLabel),
                        _indicatorsViewModel.GlobalIndicatorContainerViewModel.IsLedEnabledViewModel,
                        _side));
            }

            // Indicator Controls table has 2 columns. Add an empty
            // LabelAndValue to get the labels to align with their column.
            if (indicators.Count % 2 != 0)
            {
                // For example, three composite indicators and no global light give a count of 3,
                // so one blank entry makes 4 and fills two full rows.
                indicators.Add(new LabelAndValue());
            }

            return indicators;
        }

        /// <summary>
        /// Value is always the not-supported text. When the indicator is supported, the row also
        /// gets TrueTemplateName. Otherwise it has no template and carries only that text.
        /// </summary>
        private static LabelAndValue GetLabelAndValueForFallManagementIndicator(string label, bool isIndicatorCurrentlySupported)
        {
            var labelAndValue = new LabelAndValue
            {
                Label = label,
                Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NotSupported)
            };

            if (isIndicatorCurrentlySupported)
            {
                labelAndValue.TemplateName = TrueTemplateName;
            }

            return labelAndValue;
        }

        /// <summary>
        /// The not-supported text stays in Value in every case. A template is added only when the
        /// adjustment for the given side exists and is enabled. With the default Binaural side, the
        /// composite's ActiveAdjustment is used.
        /// </summary>
        private static LabelAndValue GetLabelAndValueForNullableBooleanViewModel(
            string label, BinauralNullableBooleanAdjustmentCompositeViewModel nullableBooleanViewModel, FittingSide side = FittingSide.Binaural)
        {
            var labelAndValue = new LabelAndValue
            {
                Label = label,
                Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NotSupported)
            };

            INullableBooleanAdjustmentViewModel singleSideIndicator;
            if (TryGetBooleanAdjustmentViewModel(
                        nullableBooleanViewModel,
                        out singleSideIndicator,
                        side) && singleSideIndicator.IsEnabled)
            {
                // A null IsSelected, the indeterminate state, is treated the same as true, so it
                // gets TrueTemplateName. Only an explicit false gets FalseTemplateName.
                if ((!singleSideIndicator.IsSelected.HasValue || singleSideIndicator.IsSelected.Value))
                {
                    labelAndValue.TemplateName = TrueTemplateName;
                }
                else
                {
                    labelAndValue.TemplateName = FalseTemplateName;
                }
            }

            return labelAndValue;
        }

        /// <summary>
        /// Same pattern as the nullable version, but IsSelected is a plain bool, so only true or
        /// false templates can be chosen. A missing or disabled adjustment leaves the row with the
        /// not-supported text and no template.
        /// </summary>
        private static LabelAndValue GetLabelAndValueForBooleanViewModel(
            string label, BinauralBooleanAdjustmentCompositeViewModel booleanViewModel, FittingSide side = FittingSide.Binaural)
        {
            var labelAndValue = new LabelAndValue
            {
                Label = label,
                Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NotSupported)
            };

            IBooleanAdjustmentViewModel singleSideIndicator;
            if (TryGetBooleanAdjustmentViewModel(
                    booleanViewModel,
                    out singleSideIndicator,
                    side) && singleSideIndicator.IsEnabled)
            {
                labelAndValue.TemplateName = singleSideIndicator.IsSelected ? TrueTemplateName : FalseTemplateName;
            }

            return labelAndValue;
        }

        private static bool TryGetBooleanAdjustmentViewModel(
            BinauralNullableBooleanAdjustmentCompositeViewModel booleanViewModel,
            out INullableBooleanAdjustmentViewModel adjustmentViewModel,
            FittingSide side = FittingSide.Binaural)
        {
            // The out value starts as null, so a FittingSide value other than the three handled
            // cases makes the method return false.
            adjustmentViewModel = null;

            // Binaural reads ActiveAdjustment, Left reads LeftAdjustment and Right reads
            // RightAdjustment. The result is true only when the chosen adjustment is not null.
            switch (side)
            {
                case FittingSide.Binaural:
                    adjustmentViewModel = booleanViewModel.ActiveAdjustment;
                    break;
                case FittingSide.Left:
                    adjustmentViewModel = booleanViewModel.LeftAdjustment;
                    break;
                case FittingSide.Right:
                    adjustmentViewModel = booleanViewModel.RightAdjustment;
                    break;
            }

            return adjustmentViewModel != null;
        }

        private static bool TryGetBooleanAdjustmentViewModel(
            BinauralBooleanAdjustmentCompositeViewModel booleanViewModel,
            out IBooleanAdjustmentViewModel adjustmentViewModel,
            FittingSide side = FittingSide.Binaural)
        {
            // Same mapping as the nullable overload, for plain boolean composites. A null
            // adjustment for the chosen side makes the method return false.
            adjustmentViewModel = null;

            switch (side)
            {
                case FittingSide.Binaural:
                    adjustmentViewModel = booleanViewModel.ActiveAdjustment;
                    break;
                case FittingSide.Left:
                    adjustmentViewModel = booleanViewModel.LeftAdjustment;
                    break;
                case FittingSide.Right:
                    adjustmentViewModel = booleanViewModel.RightAdjustment;
                    break;
            }

            return adjustmentViewModel != null;
        }

        private static bool TryGetOptionAdjustmentViewModel(
            BinauralOptionAdjustmentCompositeViewModel booleanViewModel,
            out IOptionAdjustmentViewModel adjustmentViewModel,
            FittingSide side = FittingSide.Binaural)
        {
            // Same side mapping as the boolean overloads, applied to option adjustments. A null
            // result or an unhandled side makes the method return false.
            adjustmentViewModel = null;

            switch (side)
            {
                case FittingSide.Binaural:
                    adjustmentViewModel = booleanViewModel.ActiveAdjustment;
                    break;
                case FittingSide.Left:
                    adjustmentViewModel = booleanViewModel.LeftAdjustment;
                    break;
                case FittingSide.Right:
                    adjustmentViewModel = booleanViewModel.RightAdjustment;
                    break;
            }

            return adjustmentViewModel != null;
        }

        #region Configuration
        /// <summary>
        /// Builds the configuration rows in a fixed order, which is the order they appear in the
        /// report. Each Try helper adds its row only when it returns true, so rows for absent
        /// features are skipped without leaving gaps.
        /// </summary>
        private static List<LabelAndValue> GetConfigurationData(IFittingInstrument fittingInstrument)
        {
            IVirtualHearingAid virtualHearingAid = fittingInstrument.VirtualHearingAid;
            List<LabelAndValue> configurationData = new List<LabelAndValue>();

            LabelAndValue matrix;
            if (TryGetMatrix(virtualHearingAid, out matrix))
            {
                configurationData.Add(matrix);
            }

            LabelAndValue acousticConfiguration;
            if (TryGetAcousticConfiguration(fittingInstrument, out acousticConfiguration))
            {
                configurationData.Add(acousticConfiguration);
            }

            LabelAndValue vcRangeAndStepSize;
            if (TryGetVolumeRangeAndStepSize(virtualHearingAid, out vcRangeAndStepSize))
            {
                configurationData.Add(vcRangeAndStepSize);
            }

            LabelAndValue experienceLevel;
            if (TryGetExperienceLevel(virtualHearingAid, out experienceLevel))
            {
                configurationData.Add(experienceLevel);
            }

            LabelAndValue experienceLevelAuto;
            if (TryGetExperienceLevelAuto(virtualHearingAid, out experienceLevelAuto))
            {
                configurationData.Add(experienceLevelAuto);
            }

            LabelAndValue feedbackCanceller;
            if (TryGetFeedbackCanceller(fittingInstrument, out feedbackCanceller))
            {
                configurationData.Add(feedbackCanceller);
            }

            LabelAndValue fittingFormula;
            if (TryGetFittingFormula(virtualHearingAid, out fittingFormula))
            {
                configurationData.Add(fittingFormula);
            }

            LabelAndValue powerOnDelay;
            if (TryGetPowerOnDelay(virtualHearingAid, out powerOnDelay))
            {
                configurationData.Add(powerOnDelay);
            }

            LabelAndValue selfDiagnostics;
            // Self diagnostics is read from the hearing-aid controller, not the virtual hearing
            // aid, because the self-check service is a component of the controller.
            if (TryGetSelfDiagnostics(fittingInstrument.MarketedHearingAidController.HearingAidController, out selfDiagnostics))
            {
                configurationData.Add(selfDiagnostics);
            }

            LabelAndValue crosBiCros;
            if (TryGetCrosBiCros(virtualHearingAid, out crosBiCros))
            {
                configurationData.Add(crosBiCros);
            }

            LabelAndValue autoSleepEnabled;
            if (TryGetIsAutoSleepEnabled(virtualHearingAid, out autoSleepEnabled))
            {
                configurationData.Add(autoSleepEnabled);
            }

            LabelAndValue scifMode;
            if (TryGetScifMode(virtualHearingAid, out scifMode))
            {
                configurationData.Add(scifMode);
            }

            LabelAndValue bluetoothCommunication;
            if (TryGetBluetoothCommunication(virtualHearingAid, out bluetoothCommunication))
            {
                configurationData.Add(bluetoothCommunication);
            }

            LabelAndValue motionBasedOptimization;
            if (TryGetMotionBasedOptimization(virtualHearingAid, out motionBasedOptimization))
            {
                configurationData.Add(motionBasedOptimization);
            }

            return configurationData;
        }

        private static bool TryGetMotionBasedOptimization(IVirtualHearingAid vha, out LabelAndValue motionBasedOptimization)
        {
            motionBasedOptimization = null;
            // The row appears only when the advanced environment classification feature exists and
            // its IMU motion adaptation adjustment is enabled. The adjustment's Position then
            // selects the translated true or false text.
            var aecFeature = vha?.GetComponent<IAdvancedEnvironmentClassificationFeature>();
            var imuMotionAdaptationEnabled = aecFeature?.ImuMotionAdaptationEnabled;
            if (imuMotionAdaptationEnabled != null && imuMotionAdaptationEnabled.Enabled)
            {
                var imuMotionAdaptationEnabledPosition = imuMotionAdaptationEnabled.Position
                                             ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TextBoxTextTrue)
                                             : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TextBoxTextFalse);
                motionBasedOptimization = new LabelAndValue
                                             {
                                                 Label =
                                                     UITranslator.GetString(
                                                         ProFitStringEnums.ProFitStringKeys
                                                             .MotionBasedOptimizationTemplateKey),
                                                 Value = imuMotionAdaptationEnabledPosition
                                             };
            }

            return motionBasedOptimization != null;
        }

        private static bool TryGetScifMode(IVirtualHearingAid vha, out LabelAndValue scifMode)
        {
            scifMode = null;
            var fittingConfiguration = vha?.GetComponent<PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature>();
            // No row when the fitting configuration feature is missing, when SCIF compatibility is
            // None, or when IsScifAllowed is false. Otherwise the IsScifEnabled position is shown
            // as the translated true or false text.
            if (fittingConfiguration == null ||
                fittingConfiguration.ScifCompatibility == PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation.Enums.ScifCompatibility.None ||
                fittingConfiguration.IsScifAllowed == false)
            {
                return false;
            }

            var scifModePosition = fittingConfiguration.IsScifEnabled.Position
                                                  ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TextBoxTextTrue)
                                                  : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TextBoxTextFalse);
            scifMode = new LabelAndValue
            {
                Label = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ScifTemplateKey),
                Value = scifModePosition
            };

            return true;
        }

        private static bool TryGetBluetoothCommunication(IVirtualHearingAid vha, out LabelAndValue bluetoothCommunication)
        {
            bluetoothCommunication = null;
            // A row is produced whenever IsPatientBleBlocked exists, whatever its position.
            var fittingConfiguration = vha.GetComponent<PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature>();
            if (fittingConfiguration?.IsPatientBleBlocked == null)
            {
                return false;
            }

            bluetoothCommunication = new LabelAndValue
            {
                Label = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.BluetoothCommTemplateKeyResource),
                Value = fittingConfiguration.IsPatientBleBlocked.Position
                    ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TextBoxTextFalse) // Blocked
                    : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TextBoxTextTrue) // Allowed
            };

            return true;
        }

        private static bool TryGetCrosBiCros(IVirtualHearingAid vha, out LabelAndValue crosBiCros)
        {
            crosBiCros = null;
            string crosBiCrosValue = null;
            // A missing CROS feature means no row.
            ICrosFeature crosFeature = vha?.GetComponent<ICrosFeature>();

            if (crosFeature == null)
            {
                return false;
            }

            // Only the Cros and BiCros device types set a value. Any other type leaves the value
            // null, and the whitespace check below then drops the row.
            switch (crosFeature.CrosDeviceType)
            {
                case CrosDeviceType.Cros:
                    crosBiCrosValue = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CrosCro);
                    break;
                case CrosDeviceType.BiCros:
                    crosBiCrosValue = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.BiCrosCro);
                    break;
            }

            if (string.IsNullOrWhiteSpace(crosBiCrosValue))
            {
                return false;
            }

            crosBiCros = new LabelAndValue
            {
                Label = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CrosBiCrosTemplateKeyResource),
                Value = crosBiCrosValue
            };

            return true;
        }

        private static bool TryGetSelfDiagnostics(IHearingAidController hac, out LabelAndValue selfDiagnostics)
        {
            selfDiagnostics = null;
            // The row is present whenever the controller exposes a self-check service. Its value
            // is enabled or disabled text, depending on whether a baseline has been captured.
            ISelfCheckService selfCheckService = hac.GetComponent<ISelfCheckService>();
            if (selfCheckService == null)
            {
                return false;
            }

            selfDiagnostics = new LabelAndValue
            {
                Label = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SelfDiagnosticsTemplateKeyResource),
                Value = GetSelfCheckStatusText(selfCheckService)
            };

            return true;
        }

        private static string GetSelfCheckStatusText(ISelfCheckService selfCheckService)
        {
            // A captured baseline is the only condition for the enabled text. Every other state is
            // reported as disabled.
            if (selfCheckService.IsBaselineCaptured)
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SelfDiagnosticsEnabledTemplateKeyResource);
            }

            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SelfDiagnosticsDisabledTemplateKeyResource);
        }

        /// <summary>
        /// Public and static, so it can be used without a view model. The position of the
        /// FittingFormula adjustment is looked up in the shared FittingFormulaListManager, and a
        /// position with no matching item produces no row.
        /// </summary>
        public static bool TryGetFittingFormula(IVirtualHearingAid vha, out LabelAndValue fittingFormula)
        {
            fittingFormula = null;
            PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature fittingConfiguration =
                vha?.GetComponent<PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature>();

            if (fittingConfiguration == null)
            {
                return false;
            }

            FittingFormulaItem fittingFormulaItem = FittingFormulaListManager.Instance.GetFittingFormulaItem(fittingConfiguration.FittingFormula.Position);
            if (fittingFormulaItem == null)
            {
                return false;
            }

            // The row text starts as the formula item's ToString result and may get an age-group
            // suffix below.
            string fittingFormulaString = fittingFormulaItem.ToString();

            // Append the patient maturity category if DSLv5
            if (fittingConfiguration.FittingFormula.Position == FittingFormulaName.Dslio5Rule)
            {
                // For the DSLv5 rule the value becomes, for example, the formula text + " - " +
                // the translated Children text. FormattableString.Invariant formats the joined
                // string with the invariant culture.
                var age = GetUnintializedClientTypeForDSLv5(vha);
                fittingFormulaString += FormattableString.Invariant($" - {GetStringForPatientAgeGroup(age)}");
            }

            fittingFormula = new LabelAndValue
            {
                Label = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingFormulaTemplateKeyResource),
                Value = fittingFormulaString
            };

            return true;
        }

        private static string GetStringForPatientAgeGroup(PatientAgeGroup? ageGroup)
        {
            // A null age group, which comes from a missing patient information feature, gives the
            // Unknown text.
            if (!ageGroup.HasValue)
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Unknown);
            }

            // Only Child maps to the Children text. Every other age group value falls to the
            // default and shows the Adults text.
            switch (ageGroup)
            {
                case PatientAgeGroup.Child: return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Children);
                default: return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Adults);
            }
        }

        private static PatientAgeGroup? GetUnintializedClientTypeForDSLv5(IVirtualHearingAid vha)
        {
            // Returns null rather than a default age group when no patient information feature
            // exists, so the caller can show Unknown.
            var patientInformationFeature = vha?.GetComponent<IPatientInformationFeature>();
            if (patientInformationFeature == null)
            {
                return null;
            }

            return patientInformationFeature.PatientAgeGroup;
        }

        private static bool TryGetAcousticConfiguration(IFittingInstrument fi, out LabelAndValue acousticConfiguration)
        {
            acousticConfiguration = null;
            // The acoustic options text comes ready-made from the instrument's
            // AcousticOptionSideManager. Null, empty or whitespace text means no row.
            var acousticOptions = fi.AcousticOptionSideManager.GetAcousticOptionsStringForReport();
            if (string.IsNullOrWhiteSpace(acousticOptions))
            {
                return false;
            }

            acousticConfiguration = new LabelAndValue
            {
                Label = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AcousticConfigurationTemplateKeyResource),
                Value = acousticOptions
            };

            return true;
        }

        private static bool TryGetMatrix(IVirtualHearingAid vha, out LabelAndValue matrix)
        {
            // Initialize matrix
            matrix = null;

            if (vha == null)
            {
                return false;
            }

            // The BTELeft shell code is the only one that gives the left gain-profile label. Every
            // other shell code gives the right label. The value is the configuration's
            // MatrixPowerLevel as supplied.
            string matrixName = vha.HearingAidConfiguration.ShellCode == ShellCode.BTELeft ?
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GainProfileLeftDetails) :
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GainProfileRightDetails);

            matrix = new LabelAndValue
            {
                Label = matrixName,
                Value = vha.HearingAidConfiguration.MatrixPowerLevel
            };

            return true;
        }

        private static bool TryGetExperienceLevel(IVirtualHearingAid vha, out LabelAndValue experienceLevel)
        {
            // The out row is created before the checks, so it is non-null even when false is
            // returned. GetConfigurationData ignores it in that case.
            experienceLevel = new LabelAndValue();
            IPatientInformationFeature patientInformationFeature = vha.GetComponent<IPatientInformationFeature>();
            // Children get no experience level row, and neither do patients with no patient
            // information feature.
            if (patientInformationFeature == null || patientInformationFeature.PatientAgeGroup == PatientAgeGroup.Child)
            {
                return false;
            }

            var gainAcclimationFeature = vha.GetComponent<IGainAcclimationFeature>();
            // Automatic acclimation is reported by TryGetExperienceLevelAuto instead, so the
            // manual row is skipped here. Exactly one of the two can appear for an adult.
            if (gainAcclimationFeature.IsInAutomaticMode)
            {
                return false;
            }

            experienceLevel.Label = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ExperienceLevelTemplateKeyResource);
            // An Unknown experience level is displayed as Experienced. Any other level is shown as
            // its own category label.
            GainExperience experienceLevelPosition = gainAcclimationFeature.ManualGainAcclimation.ExperienceLevel.Position == GainExperience.Unknown
                            ? GainExperience.Experienced
                            : gainAcclimationFeature.ManualGainAcclimation.ExperienceLevel.Position;
            experienceLevel.Value = gainAcclimationFeature.ManualGainAcclimation.ExperienceLevel.GetCatLabelForPosition(experienceLevelPosition);

            return true;
        }

        private static bool TryGetExperienceLevelAuto(IVirtualHearingAid vha, out LabelAndValue experienceLevelAuto)
        {
            // The label is set up front, but the row is kept only for non-child patients in
            // automatic acclimation mode whose translated state text is not blank.
            experienceLevelAuto = new LabelAndValue
            {
                Label = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ExperienceLevelAutoTemplateKeyResource)
            };

            IPatientInformationFeature patientInformationFeature = vha.GetComponent<IPatientInformationFeature>();
            if (patientInformationFeature == null || patientInformationFeature.PatientAgeGroup == PatientAgeGroup.Child)
            {
                return false;
            }

            var gainAcclimationFeature = vha.GetComponent<IGainAcclimationFeature>();
            if (!gainAcclimationFeature.IsInAutomaticMode)
            {
                return false;
            }

            // The automatic acclimation state is turned into text by the same static helper the
            // acclimation view uses, so both views show the same wording.
            experienceLevelAuto.Value =
                AutoAcclimationSingleSideViewModel.GetTranslatedStateString(gainAcclimationFeature.AutomaticGainAcclimation.State);

            return !string.IsNullOrWhiteSpace(experienceLevelAuto.Value);
        }

        private static bool TryGetPowerOnDelay(IVirtualHearingAid vha, out LabelAndValue powerOnDelay)
        {
            // Needs only the power management feature. Its label is the power-on delay text, and
            // its value is the category label of the current position.
            powerOnDelay = new LabelAndValue();
            var powerManagementFeature = vha.GetComponent<IPowerManagementFeature>();
            if (powerManagementFeature == null)
            {
                return false;
            }

            powerOnDelay.Label = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PowerOnDelayTemplateKeyResource);
            powerOnDelay.Value = powerManagementFeature.PowerOnDelay.GetCatLabelForCurrentPosition();

            return true;
        }

        private static bool TryGetIsAutoSleepEnabled(IVirtualHearingAid vha, out LabelAndValue autoSleepEnabled)
        {
            autoSleepEnabled = new LabelAndValue();
            // The null-conditional covers both a missing power management feature and a missing
            // auto-sleep adjustment. Either one means no row.
            IAdjustment<bool> isAutoSleepEnabled = vha.GetComponent<IPowerManagementFeature>()?.IsAutoSleepEnabled;
            if (isAutoSleepEnabled == null)
            {
                return false;
            }

            autoSleepEnabled.Label =
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PowerManagementTimerEnabledTemplateKeyResource);
            autoSleepEnabled.Value = isAutoSleepEnabled.GetCatLabelForCurrentPosition();

            return true;
        }

        private static bool TryGetFeedbackCanceller(IFittingInstrument fi, out LabelAndValue feedbackCanceller)
        {
            // The row starts as false, with the label taken from the fitting data manager's
            // winning translated synonym. It is kept whenever the feedback cancellation feature
            // exists.
            feedbackCanceller = new LabelAndValue
            {
                Label = fi.FittingDataManager.GetWinningTranslatedSynonym(Synonyms.FCC),
                Value = "false",
                TemplateName = FalseTemplateName
            };

            if (fi.VirtualHearingAid.GetComponent<IFeedbackCancellationFeature>() == null)
            {
                return false;
            }

            // Only the Completed initialization state switches the row to "true" with
            // TrueTemplateName. Every other state stays "false" with FalseTemplateName.
            if (fi.VirtualHearingAid.GetComponent<IFeedbackCancellationFeature>().FeedbackCancellerInitializationState ==
                FeedbackCancellerInitializationState.Completed)
            {
                feedbackCanceller.Value = "true";
                feedbackCanceller.TemplateName = TrueTemplateName;
            }

            return true;
        }

        /// <summary>
        /// Combines the volume range and the step size into one row. Label parts and value parts
        /// are joined with "; ", so the value reads range first, then step size.
        /// </summary>
        private static bool TryGetVolumeRangeAndStepSize(IVirtualHearingAid vha, out LabelAndValue vcRangeAndStepSize)
        {
            vcRangeAndStepSize = new LabelAndValue();
            var vcRangeLabel = new StringBuilder();
            var vcRangeValue = new StringBuilder();

            // Fills the two builders. They are passed by ref because the callee may replace the
            // label builder with a new instance.
            SetVcRangeLabelAndValue(vha, ref vcRangeLabel, ref vcRangeValue);
            if (string.IsNullOrWhiteSpace(vcRangeValue.ToString()))
            {
                // The VC Range doesn't have anything to display, don't show the VC Range Step Size either
                return false;
            }

            string stepSizeValue;
            // The step size part is appended only when a range was found, because the method
            // returns early when the range value is blank.
            if (TryGetStepSizeValue(vha, out stepSizeValue))
            {
                // The separator is added only when a range label exists, so a step size never
                // starts with "; ".
                if (!string.IsNullOrWhiteSpace(vcRangeLabel.ToString()))
                {
                    vcRangeLabel.Append("; ");
                    vcRangeValue.Append("; ");
                }

                vcRangeLabel.Append(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RangeStepSizeResource));
                vcRangeValue.Append(stepSizeValue);
            }

            vcRangeAndStepSize.Label = vcRangeLabel.ToString();
            vcRangeAndStepSize.Value = vcRangeValue.ToString();
            // The row is kept only when both the combined label and the combined value have
            // visible text.
            return !string.IsNullOrWhiteSpace(vcRangeAndStepSize.Label) && !string.IsNullOrWhiteSpace(vcRangeAndStepSize.Value);
        }

        /// <summary>
        /// ref matters for vcRangeLabel: when both a reserve gain and an attenuation are found, a
        /// new builder replaces the label. Without ref the caller would keep the old reserve-gain
        /// label.
        /// </summary>
        private static void SetVcRangeLabelAndValue(
            IVirtualHearingAid vha, ref StringBuilder vcRangeLabel, ref StringBuilder vcRangeValue)
        {
            var volumeControlFeature = vha.GetComponent<IVolumeControlFeature>();
            var userControlsFeature = vha.GetComponent<IUserControlsFeature>();
            // Compared with "== false", so a missing volume control feature (null) does not return
            // here. Only a feature that reports no control at all leaves both builders empty.
            if (volumeControlFeature?.CanAnythingControlVolume == false)
            {
                return;
            }

            // When the touch-tone remote control is enabled, only the analog range is shown and
            // the method returns. Reserve gain and attenuation are not added in that case.
            if (userControlsFeature?.IsTouchToneRemoteControlEnabled?.Position == true)
            {
                vcRangeLabel.Append(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RangeResource));
                vcRangeValue.Append(GetAnalogVcRange(vha));
                return;
            }

            // Reserve gain comes first. For a position of 8, the value gets the ValueDb text for 8
            // and the label gets the reserve gain text.
            IAdjustment<int> reserveGain = volumeControlFeature?.ReserveGain;
            if (reserveGain != null && reserveGain.Enabled)
            {
                vcRangeLabel.Append(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ReserveGainResource));
                vcRangeValue.Append(string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ValueDb), reserveGain.Position));
            }

            // Without an attenuation text, the row shows only the reserve gain found above, which
            // may be empty.
            string attenuationValue = GetVolumeControlAttenuation(vha);
            if (string.IsNullOrWhiteSpace(attenuationValue))
            {
                return;
            }

            // With no reserve gain already written, the label is the range-attenuation text. With
            // reserve gain present, the label becomes the general Range text, because the value
            // will hold both parts.
            if (string.IsNullOrWhiteSpace(vcRangeLabel.ToString()))
            {
                vcRangeLabel.Append(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RangeAttenuationResource));
            }
            else
            {
                vcRangeLabel = new StringBuilder(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RangeResource));
            }

            // For example, reserve gain 8 and attenuation 10 give the ValueDb text for 8, then " /
            // ", then the ValueDb text for 10.
            if (!string.IsNullOrWhiteSpace(vcRangeValue.ToString()))
            {
                vcRangeValue.Append(" / ");
            }

            vcRangeValue.Append(attenuationValue);
        }

        private static string GetAnalogVcRange(IVirtualHearingAid vha)
        {
            // Reads the volume control feature's Gain adjustment. A null Gain gives an empty
            // string, which leaves the range value blank and drops the row.
            var gain = vha.GetComponent<IVolumeControlFeature>().Gain;
            if (gain != null)
            {
                int min = gain.PositionMap.FindMaxEnabledPosition();
                int max = gain.PositionMap.FindMinEnabledPosition();

                // The first figure is the highest enabled position minus the current one; the
                // second is the current position minus the lowest enabled one. For example,
                // enabled positions from -20 to 10 with the current position at 0 give "10dB /
                // -20dB".
                return string.Format(CultureInfo.CurrentCulture, "{0}dB / -{1}dB", min - gain.Position, gain.Position - max);
            }

            return string.Empty;
        }

        private static bool TryGetStepSizeValue(IVirtualHearingAid vha, out string stepSizeValue)
        {
            // stepSizeValue starts as an empty string, so callers get a non-null string even when
            // false is returned.
            stepSizeValue = string.Empty;
            var volumeControlFeature = vha.GetComponent<IVolumeControlFeature>();
            var stepSize = volumeControlFeature?.StepSize;

            // The step size part is skipped when there is no volume control feature or no StepSize
            // adjustment.
            if (stepSize == null)
            {
                return false;
            }

            // If nothing can control the volume, the step size still appears but shows
            // DisabledText instead of a dB value.
            if (!volumeControlFeature.CanAnythingControlVolume)
            {
                stepSizeValue = DisabledText;
            }
            else
            {
                stepSizeValue =
                    string.Format(
                        CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ValueDb),
                        stepSize.Position);
            }

            return true;
        }

        private static string GetVolumeControlAttenuation(IVirtualHearingAid vha)
        {
            var volumeControlFeature = vha.GetComponent<IVolumeControlFeature>();
            var attenuation = volumeControlFeature?.AttenuationLimit;

            // For fixed-volume-range devices, attenuation is derived from the reserve gain
            // position minus 20. For example, a reserve gain position of 26 is shown as the
            // ValueDb text for 6. A missing or disabled reserve gain gives an empty string.
            if (volumeControlFeature != null && volumeControlFeature.HasFixedVolumeControlRange)
            {
                // if device has FVCR feature, the BE has no value for AttenuationLimit. 
                // Inefficient calculation but the BE only has the value in reserveGain
                IAdjustment<int> reserveGain = volumeControlFeature.ReserveGain;
                if (reserveGain == null || !reserveGain.Enabled)
                {
                    return string.Empty;
                }

                return string.Format(
                        CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ValueDb),
                        reserveGain.Position - 20);
            }

            // Otherwise the AttenuationLimit position is formatted as a dB value. A missing or
            // disabled limit gives an empty string, which adds no attenuation part.
            if (attenuation == null || !attenuation.Enabled)
            {
                return string.Empty;
            }

            return string.Format(
                CultureInfo.CurrentCulture,
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ValueDb),
                attenuation.Position);
        }
        #endregion Configuration

        #region Audiograms
        /// <summary>
        /// Returns a grid whose first row holds a blank corner cell followed by one heading per
        /// Audiogram11 frequency. Each later row holds a title cell followed by one value per
        /// frequency, so the columns line up. Any lack of data gives an empty list rather than
        /// null.
        /// </summary>
        public static List<GridVector> GetAudiogramData(IFittingInstrument fi)
        {
            var audiogramInfo = CreateAudiogramInfoSet(fi.VirtualHearingAid, fi.Side.ToFittingSide());

            // CreateAudiogramInfoSet returns null, not an empty list, when there is no data, so
            // both cases are checked here.
            if (audiogramInfo == null || !audiogramInfo.Any())
            {
                return new List<GridVector>();
            }

            if (audiogramInfo.FirstOrDefault() == null)
            {
                return new List<GridVector>();
            }

            // Uses the same Audiogram11 frequency list as CreateAudiogramInfoSet, so the header
            // has exactly as many columns as each data row.
            var audiogramFrequencies = SpectrumDefinition.Audiogram11.Frequencies.ToList();

            var headerGridVectorItems = audiogramFrequencies.Select(frequency => new GridVectorItem { IsHeader = true, Value = GetFrequencyStringFromId((int)frequency) }).ToList();
            // The empty first cell sits above the row-title column, so each frequency heading
            // lines up over its values.
            headerGridVectorItems.Insert(0, new GridVectorItem());

            var headerGridVector = new GridVector { Values = headerGridVectorItems };

            var dataGridVectors = audiogramInfo.Select(
                audiogramInfoSet =>
                {
                    // Each data row starts with a header cell carrying the set's name. This keeps
                    // titles out of the asterisk scan in IsAudiogramNoteShown.
                    var gridVectors = new List<GridVectorItem> { new GridVectorItem { IsHeader = true, Value = audiogramInfoSet.Name } };
                    gridVectors.AddRange(audiogramInfoSet.Values.Select(value => new GridVectorItem { Value = value }));

                    return new GridVector { Values = gridVectors };
                }).ToList();

            if (!dataGridVectors.Any())
            {
                return new List<GridVector>();
            }

            // The header row is placed first, then the data rows in the order
            // CreateAudiogramInfoSet produced them: air, bone, uncomfortable level.
            var audiogramGridVector = new List<GridVector> { headerGridVector };
            audiogramGridVector.AddRange(dataGridVectors);

            return audiogramGridVector;
        }

        private static List<NamedValueCollection<string>> CreateAudiogramInfoSet(IVirtualHearingAid vha, FittingSide side)
        {
            // Produces three named sets in the order air conduction, bone conduction and
            // uncomfortable level, each with one string per Audiogram11 frequency. It returns null
            // when the hearing aid or its patient information feature is missing.
            var audiogramInfo = new List<NamedValueCollection<string>>();

            if (vha != null)
            {
                var patientInfo = vha.GetComponent<IPatientInformationFeature>();
                if (patientInfo != null)
                {
                    var audiogramFrequencies = SpectrumDefinition.Audiogram11.Frequencies;
                    // Estimated points are removed from the side's audiogram before any values are
                    // read.
                    var audiogram = patientInfo.GetAudiogramForSide(side.ToPrinozo()).RemoveEstimatedPoints();

                    var audiogramInfoSet = new NamedValueCollection<string>();
                    foreach (int audiogramFrequency in audiogramFrequencies)
                    {
                        // Values are added in frequency-list order, so each position lines up with
                        // the matching header column.
                        audiogramInfoSet.Values.Add(GetAudiogramFrequencyValue(audiogramFrequency, audiogram.AirConductionThresholds));
                    }

                    // The set's name is the source prefix (merged, live or flat), a space, then
                    // the threshold description template filled with the Air text.
                    string titleString = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ThresholdDescription), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Air));
                    audiogramInfoSet.Name = string.Format(CultureInfo.CurrentCulture, "{0} {1}", GetAudiogramThresholdPrefix(patientInfo, side), titleString);

                    audiogramInfo.Add(audiogramInfoSet);

                    // A fresh collection is created for each set because the previous instance is
                    // already stored in the list and must not be changed.
                    audiogramInfoSet = new NamedValueCollection<string>();
                    foreach (int audiogramFrequency in audiogramFrequencies)
                    {
                        audiogramInfoSet.Values.Add(GetAudiogramFrequencyValue(audiogramFrequency, audiogram.BoneConductionThresholds));
                    }

                    titleString = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.BoneThresholdDescription), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Air));
                    audiogramInfoSet.Name = string.Format(CultureInfo.CurrentCulture, "{0} {1}", GetAudiogramThresholdPrefix(patientInfo, side), titleString);

                    audiogramInfo.Add(audiogramInfoSet);

                    audiogramInfoSet = new NamedValueCollection<string>();
                    foreach (int audiogramFrequency in audiogramFrequencies)
                    {
                        audiogramInfoSet.Values.Add(GetAudiogramFrequencyValue(audiogramFrequency, audiogram.UncomfortableLevel));
                    }

                    titleString = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UncomfortableLevelDescription), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Air));
                    audiogramInfoSet.Name = string.Format(CultureInfo.CurrentCulture, "{0} {1}", GetAudiogramThresholdPrefix(patientInfo, side), titleString);

                    audiogramInfo.Add(audiogramInfoSet);
                }
            }

            // In practice the list is either empty or holds three sets; an empty list is turned
            // into null for the caller.
            if (audiogramInfo.Count == 0)
            {
                return null;
            }

            return audiogramInfo;
        }

        /// <summary>
        /// Return the audiogram display value for a specific threshhold.
        /// Currently allows a range of -10 to 130 to support both
        /// AMLV3 patients and AMLV4 patients with worse audiograms.
        /// </summary>
        /// <param name="key">Key (frequency) for audiogram being displayed.</param>
        /// <param name="audiogramSpectrum">Source Audiogram</param>
        /// <returns>String Audiogram Value or "-" if data needs not be displayed</returns>
        private static string GetAudiogramFrequencyValue(int key, AudiogramSpectrum audiogramSpectrum)
        {
            // Starts at a value outside the shown range, so a null spectrum or a frequency missing
            // from it falls through to "-".
            var value = -32767;
            var isEstmThreshold = false;

            if (audiogramSpectrum?.ContainsKey(key) == true)
            {
                value = audiogramSpectrum[key].Value;
                isEstmThreshold = audiogramSpectrum[key].AudiogramPointType == AudiogramPointType.Estimated;
            }

            // AMLV3.0 audiogram uses -226 and AMLV4.0 uses -32767. Zenrovio uses 200 as a max internally,
            // clinician is NOT allowed to go above 130(calculated value_-10dBshift), and patient range is (-10 to 130).
            if (value >= -10 && value <= 130)
            {
                if (isEstmThreshold)
                {
                    return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ThresholdValue), value);
                }

                return value.ToString(CultureInfo.CurrentCulture);
            }

            return "-";
        }

        /// <summary>
        /// Gets a string to precede the threshold of an audiogram. This can be merged or "Flat" in some cases.
        /// </summary>
        /// <param name="patientInfo">Audiogram source feature</param>
        /// <param name="side">Which side is being examined</param>
        /// <returns>String describing whether or not threshold is flat/merge/normal</returns>
        private static string GetAudiogramThresholdPrefix(IPatientInformationFeature patientInfo, FittingSide side)
        {
            // The prefix depends only on the audiogram source recorded for this side in the
            // patient information feature.
            var audioGramSource = patientInfo.GetAudiogramSourceForSide(side.ToPrinozo());
            switch (audioGramSource)
            {
                case AudiogramSource.Merge:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ThresholdMerged);

                case AudiogramSource.Manual:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ThresholdLive);

                case AudiogramSource.Flat:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ThresholdFlat);

                default:
                    // Any other source throws. The exception is not caught in the shown code, so
                    // it propagates out of GetAudiogramData and so out of
                    // RefreshFittingReportInstrument.
                    throw new NotImplementedException("Unexpected AudiogramSource from the IPatientInformationFeature:  " + audioGramSource.ToString());
            }
        }

        internal static string GetFrequencyStringFromId(int id)
        {
            // Converts the frequency id to thousands and formats it with the invariant culture, so
            // the decimal mark is "." before trimming. For example, 250 becomes "0.25" and then
            // ".25", 1500 becomes "1.5", and 1000 becomes "1". The result is placed into the
            // translated hertz template.
            var referenceFrequency = id / (double)1000;
            var frequencyString = referenceFrequency.ToString(CultureInfo.InvariantCulture);
            frequencyString = frequencyString.TrimStart('0');
            return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HertzTemplateKeyResource), frequencyString);
        }
        #endregion
    }
}
