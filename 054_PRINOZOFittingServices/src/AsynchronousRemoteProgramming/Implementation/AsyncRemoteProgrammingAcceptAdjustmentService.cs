/*
 * Commits an adjustment for one preset received through async remote programming. The incoming
 * values are first loaded into the virtual hearing aid. They are then merged with the controller's
 * pending values and written. The preset's indicator phrase is updated if it differs, preset name
 * conflicts are resolved, writes are committed, and the final set is loaded back into the virtual
 * aid. The NeedsDependency fields are not set by the constructor and must be supplied before the
 * commit method runs.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.Features.AEC.Implementation;
using PRINOZO.VirtualFitting.Features.Meco;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.Fitting.Services.AsynchronousRemoteProgramming.Implementation
{
    public class AsyncRemoteProgrammingAcceptAdjustmentService : IAsyncRemoteProgrammingAcceptAdjustmentService
    {
        private readonly ICategorizedLogger _categorizedLogger;

        [NeedsDependency]
        private readonly IDigitalParameterAccess _digitalParameterAccess;

        [NeedsDependency]
        private readonly IAdvancedEnvironmentClassificationFeatureServiceAccess _advancedEnvironmentClassificationFeatureServiceAccess;

        [NeedsDependency]
        private readonly IHearingAidController _hearingAidController;

        [NeedsDependency]
        private readonly IIndicatorPhraseService _indicatorPhraseService;

        private readonly IIndicatorPhraseParameterIdentifierProvider _indicatorPhraseParameterIdentifierProvider;

        public AsyncRemoteProgrammingAcceptAdjustmentService(
            IIndicatorPhraseParameterIdentifierProvider indicatorPhraseParameterIdentifierProvider, ICategorizedLogger logger)
        {
            _indicatorPhraseParameterIdentifierProvider = indicatorPhraseParameterIdentifierProvider.ThrowIfNull(nameof(indicatorPhraseParameterIdentifierProvider));
            _categorizedLogger = logger.ThrowIfNull(nameof(logger));
        }

        public async Task CommitAsyncRemoteProgrammingAdjustmentAsync(Common.ComponentFramework.Data.DigitalInstrumentValues demoableAndNonDemoableParameterValues,
            int presetIndex, int indicatorId)
        {
            // Rejects aids that carry the Meco feature before anything is loaded or written.
            if (_hearingAidController.VirtualHearingAid.GetComponent<IMecoFeature>() != null)
            {
                throw new System.InvalidOperationException("This Service only supports LiteHACs that don't include the Meco feature.");
            }

            // Loads the incoming values into the virtual aid before the classification update on
            // the next line. Both calls sit outside the try, so a failure here does not reach
            // Rollback.
            _hearingAidController.VirtualHearingAid.SerializationOrchestrator.DeserializeDigitalOnly(demoableAndNonDemoableParameterValues);

            _advancedEnvironmentClassificationFeatureServiceAccess.UpdatePrivateIsBinauralNoiseReductionSyncEarToEarEnabled();

            #region Update TinnuitusStimulusShapingAlgorithm to expected value

            // Currently the ALES algorithm visual script enables Tinnitus Therapy through the ALES framework. This triggers an update to
            // Tinnitus Therapy state and type in the visual scripting pipeline, but does not update ShapingAlgorithmPresetxxx type-1
            // values because these values are output-only in Warden (Studio app). Patching fitting software for this complicated
            // agreement between components (which may not exist) is risky and messy.
            // So, inspect the Tinnitus Therapy setting before sending results (ASRPD calls) to Web.
            // Here for type-1 values, only apply adjustableValues, which are not filtered out.
            if (demoableAndNonDemoableParameterValues.TryGetValue(
                new ParameterIdentifier($"Memory{presetIndex + 1}", "TinnitusTherapyEnable"),
                out object tinnitusTherapyEnable) && !(bool)tinnitusTherapyEnable)
            {
                // Memory names are one-based, so presetIndex 0 checks Memory1. When that preset's
                // therapy flag is present and false, both shaping algorithm values for the preset
                // are set from the common defaults at the same index; for example, presetIndex 2
                // takes element 2 of each table. These values are added to the caller's own
                // collection.
                demoableAndNonDemoableParameterValues.Add(new ParameterIdentifier(TeldeLia.Parameters.ManufacturerDataArea.Mda.TinnitusStimulusShapingAlgorithms.Context, TeldeLia.Parameters.ManufacturerDataArea.Mda.TinnitusStimulusShapingAlgorithms.Name, presetIndex), TeldeLia.Parameters.ManufacturerDataArea.MdaDefaults.Common.TinnitusStimulusShapingAlgorithms[presetIndex]);
                demoableAndNonDemoableParameterValues.Add(new ParameterIdentifier(TeldeLia.Parameters.ManufacturerDataArea.Mda.TinnitusStimulusOtherShapingAlgorithms.Context, TeldeLia.Parameters.ManufacturerDataArea.Mda.TinnitusStimulusOtherShapingAlgorithms.Name, presetIndex), TeldeLia.Parameters.ManufacturerDataArea.MdaDefaults.Common.TinnitusStimulusOtherShapingAlgorithms[presetIndex]);
            }

            #endregion

            // The copy keeps the pending controller values and any refreshed indicator ids out of
            // the caller's collection.
            var valuesToWrite = demoableAndNonDemoableParameterValues.Clone();
            valuesToWrite.AddRange(_hearingAidController.GetPendingParameterValues().ToDigitalValues());
            try
            {
                _digitalParameterAccess.WriteValues(valuesToWrite, MirroredParameterOption.DoNotChange);
                var currentIndicatorPhraseIds = await _indicatorPhraseService.GetCurrentPhraseIdsAsync().ConfigureAwait(false);
                // Only presets below 4 are compared. For example, presetIndex 1 with current ids
                // [3, 7, ...] and indicatorId 5 sees 7 != 5 and updates the phrase, while
                // presetIndex 4 or more skips the update.
                if (presetIndex < 4 && currentIndicatorPhraseIds.ToArray()[presetIndex] != indicatorId)
                {
                    await _indicatorPhraseService.UpdateIndicatorPhraseAsync(indicatorId, presetIndex, false).ConfigureAwait(false);
                    // Reads the indicator id list back after the update and stores it in the copy,
                    // so the later reload uses the ids read back rather than the incoming ones.
                    var indicatorIds = _digitalParameterAccess.ReadValue<IList<int>>(_indicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier);
                    valuesToWrite[_indicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier] = indicatorIds;
                }
                await _indicatorPhraseService.ResolveConflictingPresetNamesAsync().ConfigureAwait(false);
                // Commit follows the phrase update and name resolution. The virtual aid is
                // reloaded only after the commit succeeds, from the copy that holds the pending
                // values and any refreshed ids.
                await _digitalParameterAccess.CommitWritesAsync().ConfigureAwait(false);
                _hearingAidController.VirtualHearingAid.SerializationOrchestrator.DeserializeDigitalOnly(valuesToWrite);
            }
            catch
            {
                // A failure anywhere in the try, including the final reload, calls Rollback and
                // rethrows the original exception.
                _digitalParameterAccess.Rollback();
                throw;
            }
        }
    }
}
