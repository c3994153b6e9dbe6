/*
 * Supplies fixed default values for manufacturer data area parameters, one public property per
 * parameter, on a shared instance created on first access through LazyInit. GetDefaultValue finds
 * a default by matching the identifier's name to a property through reflection. If the identifier
 * carries an element index, it reads one entry of a list-valued property. Scalar defaults are
 * mostly zero or false, dates use the UTC epoch and the name is empty. List properties build a new
 * array on every read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using static PRINOZO.Common.Extensions.System.ThreadSafe;
using PRINOZO.Common.Parameters.LogicalDefinitions;

namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea
{
    public class MdaDefaults : IMdaDefaults
    {
        /// <summary>
        /// Backing field for Common. It stays null until the first read of Common fills it.
        /// </summary>
        private static MdaDefaults _common;

        /// <summary>
        /// Fill value for every entry of the air-conduction, bone-conduction and uncomfortable
        /// threshold lists.
        /// </summary>
        public const int NullEncodedHearingLossLevel = 63;


        [NotNull]
        public static IMdaDefaults Common => LazyInit(ref _common);

        [NotNull]
        public object GetDefaultValue(ParameterIdentifier mdaParameter)
        {
            // Reflection runs against the shared instance's runtime type. The identifier's Name
            // must match a public property name exactly, so renaming a property makes its
            // parameter unresolvable here.
            var propertyInfo = Common.GetType().GetProperty(mdaParameter.Name);
            if (propertyInfo == null)
            {
                throw new ArgumentException("MDA parameter default value not found: " + mdaParameter);
            }

            // An element index means the identifier targets one entry of a list property rather
            // than the whole value.
            bool isCollection = mdaParameter.Element.HasValue;
            object value = propertyInfo.GetValue(Common);

            if (isCollection)
            {
                // Arrays returned by CreateArray implement IList, so every list property passes
                // this check. For example, AirConductionThresholds with element 3 returns
                // collection[3], which is 63, boxed.
                if (value is IList collection)
                {
                    // The index is not range-checked here. An index at or beyond the list's length
                    // fails inside the indexer.
                    return collection[mdaParameter.Element.Value];
                }
                throw new ArgumentException("The MDA parameter identifier supplied has an element specified but the MDA parameter default value is not a collection: " + mdaParameter);
            }

            // Value-type defaults come back boxed, so callers must unbox to the property's own
            // type.
            return value;
        }

        public int VersionMajor => 1;

        public bool IsFirmwareUpdateInProgress => false;

        public bool IsResetSettingsInProgress => false;

        public int HearingAidConfigurationId => 0;

        public bool IsDemoUnit => false;

        public bool AllowedToBeReadByAnyZenrovioInspire => false;

        public int FittingProgress => 0;

        public bool IsBrandedBySuite => false;

        public int CatalogId => 0;

        public int MasterMarketingLineId => 0;

        public bool IsScifAllowed => false;

        public bool IsScifEnabled => false;

        /// <summary>
        /// One of the few scalar defaults that is not zero, false, the epoch or empty.
        /// </summary>
        public int FittingFormula => 25;

        [NotNull]
        public string PatientName => string.Empty;

        /// <summary>
        /// All four timestamp defaults share this epoch, so an unset time compares equal across
        /// them.
        /// </summary>
        public DateTimeOffset BrandTime => DateTimeElementDefinition.UtcEpoch;

        public DateTimeOffset MobileModificationTime => DateTimeElementDefinition.UtcEpoch;

        public DateTimeOffset FittingTime => DateTimeElementDefinition.UtcEpoch;

        public DateTimeOffset DataLogClearedTime => DateTimeElementDefinition.UtcEpoch;

        public int PediatricGroup => 0;

        public int AudiogramAclSource => 0;

        public int AudiogramBclSource => 0;

        public int AudiogramUclSource => 0;

        public int FitDepth => 0;

        public int ManufacturingState => 0;

        /// <summary>
        /// The no-response and threshold lists take their length from the Audiogram11 spectrum
        /// count, giving one entry per audiogram frequency.
        /// </summary>
        [NotNull]
        public IReadOnlyList<bool> AirConductionNoResponses => CreateArray(false, SpectrumDefinition.Audiogram11.Count);

        [NotNull]
        public IReadOnlyList<int> AirConductionThresholds => CreateArray(NullEncodedHearingLossLevel, SpectrumDefinition.Audiogram11.Count);

        [NotNull]
        public IReadOnlyList<bool> BoneConductionNoResponses => CreateArray(false, SpectrumDefinition.Audiogram11.Count);

        [NotNull]
        public IReadOnlyList<int> BoneConductionThresholds => CreateArray(NullEncodedHearingLossLevel, SpectrumDefinition.Audiogram11.Count);

        [NotNull]
        public IReadOnlyList<int> UncomfortableThresholds => CreateArray(NullEncodedHearingLossLevel, SpectrumDefinition.Audiogram11.Count);

        /// <summary>
        /// Lists without a spectrum use literal lengths (8, 16 or 24), which cap the element
        /// indexes GetDefaultValue accepts.
        /// </summary>
        [NotNull]
        public IReadOnlyList<int> MemoryEnvironments => CreateArray(0, 8);

        public int ExperienceManagerLevel => 0;

        public int HearingAidLockCode => 0;

        public int RicReceiverType => 0;

        public int VentId => 0;

        public int EarbudId => 0;

        public int EarpieceId => 0;

        public int BteConnectorId => 0;

        public int BteTubeSizeId => 0;

        public bool IsChangedByBestFitPro => false;

        public int AutoAcclimatizationStartLevel => 0;

        public bool AcousticOptionsPromptOccurred => false;

        public bool ReceiverChangeInProgress => false;

        public bool InUserTestMode => false;

        public bool IsAidInTestMode => false;

        public bool IsRemoteProgrammingEnabled => false;

        public bool CanAccessoryStreamBeChangedByOppositeSide => false;

        public bool CanMemoryBeChangedByOppositeSide => false;

        public bool CanMuteBeChangedByOppositeSide => false;

        public bool CanSleepBeChangedByOppositeSide => false;

        public bool CanTinnitusLevelBeChangedByOppositeSide => false;

        public bool CanVolumeBeChangedByOppositeSide => false;

        public bool CheckForFittingFormulaConflict => false;

        [NotNull]
        public IReadOnlyList<int> TinnitusMinimumDetectionLevels => CreateArray(0, 16);

        [NotNull]
        public IReadOnlyList<int> TinnitusMinimumMaskingLevels => CreateArray(0, 16);

        [NotNull]
        public IReadOnlyList<bool> TinnitusCouldNotTestMinimumMaskingLevels => CreateArray(false, 16);

        public bool TinnitusCustomStimulusWizardHasRun => false;

        [NotNull]
        public IReadOnlyList<int> TinnitusStimulusShapingAlgorithms => CreateArray(0, 8);

        public int CatalogUsedDuringLastFitting => 0;

        [NotNull]
        public IReadOnlyList<int> MeasuredRealEarUnaidedGain => CreateArray(0, 24);

        [NotNull]
        public IReadOnlyList<int> MeasuredModelError => CreateArray(0, 24);

        public bool UseMeasuredModelError => false;

        public bool UseMeasuredRealEarUnaidedGain => false;

        public bool IsMeasuredVentCorrectionEnabled => false;

        public int VentOutCorrectionVectorIndex => 0;

        /// <summary>
        /// The only boolean default that is true.
        /// </summary>
        public bool IsDataLogViewableInFitting => true;

        [NotNull]
        public IReadOnlyList<int> TinnitusStimulusOtherShapingAlgorithms => CreateArray(0, 8);

        public int TalnomexBasedAcousticModelingVersionNumber => 0;

        public int TalnomexBasedAcousticModelingIndex => 0;

        public bool IsTalnomexBasedAcousticModelingEnabled => false;

        public int ManufacturingVariationPackageId => 0;

        public bool AutoFitModelingDataActive => false;

        [NotNull]
        public IReadOnlyList<bool> IsFastCompressorChannelMaskEnabled => CreateArray(false, 8);

        /// <summary>
        /// Every read of a list property calls this again, so each read yields a separate array
        /// filled with the same value. A negative elementCount makes Enumerable.Repeat throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        [NotNull]
        [ItemNotNull]
        private static T[] CreateArray<T>(T value, int elementCount) =>
            Enumerable.Repeat(value, elementCount).ToArray(elementCount);
    }
}
