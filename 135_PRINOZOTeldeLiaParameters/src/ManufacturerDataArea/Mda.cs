/*
 * Defines the fixed set of parameter identifiers for the manufacturer data area, each built from
 * one shared context name plus its own property name. Every identifier property constructs a new
 * ParameterIdentifier on each read rather than returning a stored instance. ParameterIdentifiers
 * gathers all of them into one read-only collection, built by a lambda handed to
 * ThreadSafe.LazyInit together with the backing field, so the array is not created when the class
 * itself loads. The collection lists the identifiers in the same order they are declared, and the
 * two have to be kept in step by hand.
 */
namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea
{
    using System.Collections.Generic;
    using Common.ComponentFramework.Data;
    using Common.Extensions.System;

    /// <summary>
    /// Static only, with no per-instance state; the one mutable piece is the collection field that
    /// is filled in when first needed.
    /// </summary>
    public static class Mda
    {
        /// <summary>
        /// Used as the context part of every identifier below, so all of them share one context and
        /// differ only by name; changing this value changes every identifier at once.
        /// </summary>
        private const string ContextName = "Manufacturer";

        /// <summary>
        /// Backing store for ParameterIdentifiers; it is only ever written through the ref passed
        /// to ThreadSafe.LazyInit and is never assigned directly in this class.
        /// </summary>
        private static IReadOnlyCollection<ParameterIdentifier> _parameterIdentifiers;

        /// <summary>
        /// Worked example: reading VersionMajor yields new ParameterIdentifier("Manufacturer",
        /// "VersionMajor"). Because nameof supplies the name, renaming a property also renames the
        /// identifier it produces, which changes the value every caller receives.
        /// </summary>
        public static ParameterIdentifier VersionMajor => new(ContextName, nameof(VersionMajor));

        /// <summary>
        /// Each read creates a fresh instance, so comparing two reads depends on whatever equality
        /// ParameterIdentifier defines, not on reference identity.
        /// </summary>
        public static ParameterIdentifier IsFirmwareUpdateInProgress => new(ContextName, nameof(IsFirmwareUpdateInProgress));

        public static ParameterIdentifier IsResetSettingsInProgress => new(ContextName, nameof(IsResetSettingsInProgress));

        public static ParameterIdentifier HearingAidConfigurationId => new(ContextName, nameof(HearingAidConfigurationId));

        public static ParameterIdentifier IsDemoUnit => new(ContextName, nameof(IsDemoUnit));

        public static ParameterIdentifier AllowedToBeReadByAnyZenrovioInspire => new(ContextName, nameof(AllowedToBeReadByAnyZenrovioInspire));

        public static ParameterIdentifier FittingProgress => new(ContextName, nameof(FittingProgress));

        public static ParameterIdentifier IsBrandedBySuite => new(ContextName, nameof(IsBrandedBySuite));

        public static ParameterIdentifier CatalogId => new(ContextName, nameof(CatalogId));

        public static ParameterIdentifier MasterMarketingLineId => new(ContextName, nameof(MasterMarketingLineId));

        public static ParameterIdentifier IsScifAllowed => new(ContextName, nameof(IsScifAllowed));

        public static ParameterIdentifier IsScifEnabled => new(ContextName, nameof(IsScifEnabled));

        public static ParameterIdentifier FittingFormula => new(ContextName, nameof(FittingFormula));

        public static ParameterIdentifier PatientName => new(ContextName, nameof(PatientName));

        public static ParameterIdentifier BrandTime => new(ContextName, nameof(BrandTime));

        public static ParameterIdentifier MobileModificationTime => new(ContextName, nameof(MobileModificationTime));

        public static ParameterIdentifier FittingTime => new(ContextName, nameof(FittingTime));

        public static ParameterIdentifier DataLogClearedTime => new(ContextName, nameof(DataLogClearedTime));

        public static ParameterIdentifier PediatricGroup => new(ContextName, nameof(PediatricGroup));

        /// <summary>
        /// The three audiogram source identifiers differ only in the Acl, Bcl and Ucl part of their
        /// names, which nameof carries into the identifier unchanged.
        /// </summary>
        public static ParameterIdentifier AudiogramAclSource => new(ContextName, nameof(AudiogramAclSource));

        public static ParameterIdentifier AudiogramBclSource => new(ContextName, nameof(AudiogramBclSource));

        public static ParameterIdentifier AudiogramUclSource => new(ContextName, nameof(AudiogramUclSource));

        public static ParameterIdentifier FitDepth => new(ContextName, nameof(FitDepth));

        public static ParameterIdentifier ManufacturingState => new(ContextName, nameof(ManufacturingState));

        public static ParameterIdentifier AirConductionNoResponses => new(ContextName, nameof(AirConductionNoResponses));

        public static ParameterIdentifier AirConductionThresholds => new(ContextName, nameof(AirConductionThresholds));

        public static ParameterIdentifier BoneConductionNoResponses => new(ContextName, nameof(BoneConductionNoResponses));

        public static ParameterIdentifier BoneConductionThresholds => new(ContextName, nameof(BoneConductionThresholds));

        public static ParameterIdentifier UncomfortableThresholds => new(ContextName, nameof(UncomfortableThresholds));

        public static ParameterIdentifier MemoryEnvironments => new(ContextName, nameof(MemoryEnvironments));

        public static ParameterIdentifier ExperienceManagerLevel => new(ContextName, nameof(ExperienceManagerLevel));

        public static ParameterIdentifier HearingAidLockCode => new(ContextName, nameof(HearingAidLockCode));

        public static ParameterIdentifier RicReceiverType => new(ContextName, nameof(RicReceiverType));

        public static ParameterIdentifier VentId => new(ContextName, nameof(VentId));

        public static ParameterIdentifier EarbudId => new(ContextName, nameof(EarbudId));

        public static ParameterIdentifier EarpieceId => new(ContextName, nameof(EarpieceId));

        public static ParameterIdentifier BteConnectorId => new(ContextName, nameof(BteConnectorId));

        public static ParameterIdentifier BteTubeSizeId => new(ContextName, nameof(BteTubeSizeId));

        public static ParameterIdentifier IsChangedByBestFitPro => new(ContextName, nameof(IsChangedByBestFitPro));

        public static ParameterIdentifier CanSleepBeChangedByOppositeSide => new(ContextName, nameof(CanSleepBeChangedByOppositeSide));

        public static ParameterIdentifier AutoAcclimatizationStartLevel => new(ContextName, nameof(AutoAcclimatizationStartLevel));

        public static ParameterIdentifier IsMeasuredVentCorrectionEnabled => new(ContextName, nameof(IsMeasuredVentCorrectionEnabled));

        public static ParameterIdentifier AcousticOptionsPromptOccurred => new(ContextName, nameof(AcousticOptionsPromptOccurred));

        public static ParameterIdentifier ReceiverChangeInProgress => new(ContextName, nameof(ReceiverChangeInProgress));

        /// <summary>
        /// InUserTestMode and IsAidInTestMode are two separate identifiers with distinct name
        /// strings, not aliases of one another.
        /// </summary>
        public static ParameterIdentifier InUserTestMode => new(ContextName, nameof(InUserTestMode));

        public static ParameterIdentifier IsAidInTestMode => new(ContextName, nameof(IsAidInTestMode));

        public static ParameterIdentifier IsRemoteProgrammingEnabled => new(ContextName, nameof(IsRemoteProgrammingEnabled));

        /// <summary>
        /// This and the following four identifiers share the ByOppositeSide suffix with
        /// CanSleepBeChangedByOppositeSide above, but are not declared next to it; the collection
        /// keeps that same split.
        /// </summary>
        public static ParameterIdentifier CanAccessoryStreamBeChangedByOppositeSide => new(ContextName, nameof(CanAccessoryStreamBeChangedByOppositeSide));

        public static ParameterIdentifier CanMemoryBeChangedByOppositeSide => new(ContextName, nameof(CanMemoryBeChangedByOppositeSide));

        public static ParameterIdentifier CanMuteBeChangedByOppositeSide => new(ContextName, nameof(CanMuteBeChangedByOppositeSide));

        public static ParameterIdentifier CanTinnitusLevelBeChangedByOppositeSide => new(ContextName, nameof(CanTinnitusLevelBeChangedByOppositeSide));

        public static ParameterIdentifier CanVolumeBeChangedByOppositeSide => new(ContextName, nameof(CanVolumeBeChangedByOppositeSide));

        public static ParameterIdentifier CheckForFittingFormulaConflict => new(ContextName, nameof(CheckForFittingFormulaConflict));

        public static ParameterIdentifier TinnitusMinimumDetectionLevels => new(ContextName, nameof(TinnitusMinimumDetectionLevels));

        public static ParameterIdentifier TinnitusMinimumMaskingLevels => new(ContextName, nameof(TinnitusMinimumMaskingLevels));

        public static ParameterIdentifier TinnitusStimulusShapingAlgorithms => new(ContextName, nameof(TinnitusStimulusShapingAlgorithms));

        public static ParameterIdentifier CatalogUsedDuringLastFitting => new(ContextName, nameof(CatalogUsedDuringLastFitting));

        public static ParameterIdentifier TinnitusCouldNotTestMinimumMaskingLevels => new(ContextName, nameof(TinnitusCouldNotTestMinimumMaskingLevels));

        public static ParameterIdentifier TinnitusCustomStimulusWizardHasRun => new(ContextName, nameof(TinnitusCustomStimulusWizardHasRun));

        public static ParameterIdentifier MeasuredRealEarUnaidedGain => new(ContextName, nameof(MeasuredRealEarUnaidedGain));

        public static ParameterIdentifier MeasuredModelError => new(ContextName, nameof(MeasuredModelError));

        /// <summary>
        /// UseMeasuredModelError and UseMeasuredRealEarUnaidedGain are distinct from
        /// MeasuredModelError and MeasuredRealEarUnaidedGain above and are declared in the reverse
        /// order of those two; the collection follows that order.
        /// </summary>
        public static ParameterIdentifier UseMeasuredModelError => new(ContextName, nameof(UseMeasuredModelError));

        public static ParameterIdentifier UseMeasuredRealEarUnaidedGain => new(ContextName, nameof(UseMeasuredRealEarUnaidedGain));

        public static ParameterIdentifier VentOutCorrectionVectorIndex => new(ContextName, nameof(VentOutCorrectionVectorIndex));

        public static ParameterIdentifier IsDataLogViewableInFitting => new(ContextName, nameof(IsDataLogViewableInFitting));

        public static ParameterIdentifier TinnitusStimulusOtherShapingAlgorithms => new(ContextName, nameof(TinnitusStimulusOtherShapingAlgorithms));

        public static ParameterIdentifier TalnomexBasedAcousticModelingVersionNumber => new(ContextName, nameof(TalnomexBasedAcousticModelingVersionNumber));

        public static ParameterIdentifier TalnomexBasedAcousticModelingIndex => new(ContextName, nameof(TalnomexBasedAcousticModelingIndex));

        public static ParameterIdentifier IsTalnomexBasedAcousticModelingEnabled => new(ContextName, nameof(IsTalnomexBasedAcousticModelingEnabled));

        public static ParameterIdentifier ManufacturingVariationPackageId => new(ContextName, nameof(ManufacturingVariationPackageId));

        public static ParameterIdentifier AutoFitModelingDataActive => new(ContextName, nameof(AutoFitModelingDataActive));

        /// <summary>
        /// Last identifier declared; any identifier added after it must also be appended to the
        /// array in ParameterIdentifiers, or it will be missing from that collection.
        /// </summary>
        public static ParameterIdentifier IsFastCompressorChannelMaskEnabled => new(ContextName, nameof(IsFastCompressorChannelMaskEnabled));

        /// <summary>
        /// The array literal is evaluated only when the lambda runs, calling each identifier getter
        /// once, so the collection holds its own instances, separate from those returned by later
        /// direct property reads. It contains every identifier declared above, in declaration
        /// order, with none repeated. Exposing the array as IReadOnlyCollection gives callers only
        /// Count and enumeration.
        /// </summary>
        public static IReadOnlyCollection<ParameterIdentifier> ParameterIdentifiers => ThreadSafe.LazyInit(ref _parameterIdentifiers, () => new[]
        {
            VersionMajor,
            IsFirmwareUpdateInProgress,
            IsResetSettingsInProgress,
            HearingAidConfigurationId,
            IsDemoUnit,
            AllowedToBeReadByAnyZenrovioInspire,
            FittingProgress,
            IsBrandedBySuite,
            CatalogId,
            MasterMarketingLineId,
            IsScifAllowed,
            IsScifEnabled,
            FittingFormula,
            PatientName,
            BrandTime,
            MobileModificationTime,
            FittingTime,
            DataLogClearedTime,
            PediatricGroup,
            AudiogramAclSource,
            AudiogramBclSource,
            AudiogramUclSource,
            FitDepth,
            ManufacturingState,
            AirConductionNoResponses,
            AirConductionThresholds,
            BoneConductionNoResponses,
            BoneConductionThresholds,
            UncomfortableThresholds,
            MemoryEnvironments,
            ExperienceManagerLevel,
            HearingAidLockCode,
            RicReceiverType,
            VentId,
            EarbudId,
            EarpieceId,
            BteConnectorId,
            BteTubeSizeId,
            IsChangedByBestFitPro,
            CanSleepBeChangedByOppositeSide,
            AutoAcclimatizationStartLevel,
            IsMeasuredVentCorrectionEnabled,
            AcousticOptionsPromptOccurred,
            ReceiverChangeInProgress,
            InUserTestMode,
            IsAidInTestMode,
            IsRemoteProgrammingEnabled,
            CanAccessoryStreamBeChangedByOppositeSide,
            CanMemoryBeChangedByOppositeSide,
            CanMuteBeChangedByOppositeSide,
            CanTinnitusLevelBeChangedByOppositeSide,
            CanVolumeBeChangedByOppositeSide,
            CheckForFittingFormulaConflict,
            TinnitusMinimumDetectionLevels,
            TinnitusMinimumMaskingLevels,
            TinnitusStimulusShapingAlgorithms,
            CatalogUsedDuringLastFitting,
            TinnitusCouldNotTestMinimumMaskingLevels,
            TinnitusCustomStimulusWizardHasRun,
            MeasuredRealEarUnaidedGain,
            MeasuredModelError,
            UseMeasuredModelError,
            UseMeasuredRealEarUnaidedGain,
            VentOutCorrectionVectorIndex,
            IsDataLogViewableInFitting,
            TinnitusStimulusOtherShapingAlgorithms,
            TalnomexBasedAcousticModelingVersionNumber,
            TalnomexBasedAcousticModelingIndex,
            IsTalnomexBasedAcousticModelingEnabled,
            ManufacturingVariationPackageId,
            AutoFitModelingDataActive,
            IsFastCompressorChannelMaskEnabled
        });
    }
}
