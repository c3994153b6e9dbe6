/*
 * Loads the fitting-test (full on gain) parameter set for a virtual hearing aid, trims it to what
 * the platform and the ANSI test preset use, and writes it into the aid. Values come from the
 * parameter-set repository and are converted from modeled to digital form so that the OclThreshold
 * can be read as a list. They then return to modeled form and lose the platform's ignored
 * identifiers and the other memory presets before being deserialized into the aid. The measured
 * OclThreshold also updates preset 0 of the IMecoFeature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.VirtualFitting.Services.FullOnGain.Implementation
{
    public class FullOnGainParameterService : IFullOnGainParameterService
    {
        private static FullOnGainParameterService _common;
        /// <summary>
        /// Shared instance, created lazily on first access through ThreadSafe.LazyInit.
        /// </summary>
        public static IFullOnGainParameterService Common => ThreadSafe.LazyInit(ref _common);

        public ModeledInstrumentValues LoadFullOnGainParameters(
            IVirtualHearingAid virtualHearingAid,
            IHearingAidConfiguration hearingAidConfiguration)
        {
            virtualHearingAid.ThrowIfNull(nameof(virtualHearingAid));
            hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));

            // Preset 0 of the IMecoFeature is the preset whose OclThreshold maximums are updated
            // further down.
            var ansiTestPreset = virtualHearingAid
                .GetComponent<IMecoFeature>()
                .FeaturePresets[0];
            var ansiTestPresetExists = ansiTestPreset != null;

            var hearingProvider =
                virtualHearingAid
                .VirtualHearingAidCreationData.RepositoryContainer.GetRepository<IParameterSetProvider>();

            // The Piccolo flag sets the identifier scheme for the rest of the method. Piccolo uses
            // context/name pairs; other platforms use flat names with preset numbers.
            var isPiccolo = virtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();

            var fogParameters = hearingProvider.GetWriteableFogFittingTestParameterValues(hearingAidConfiguration, virtualHearingAid.FirmwareConfigurationVersion);
            // Only anchored values are handled, so any partial instrument values stop the load
            // with InvalidOperationException instead of being dropped.
            if (fogParameters.PartialInstrumentValues != null &&
                fogParameters.PartialInstrumentValues.Count > 0)
            {
                throw new InvalidOperationException(
                    $"Fitting Test (Full On Gain) parameter values retrieved has {fogParameters.PartialInstrumentValues.Count} partial instrument values");
            }

            // Converting to digital values exposes the OclThreshold as a list of doubles. The cast
            // below throws InvalidCastException if the stored value is of another type.
            var digitalFogParameters =
                fogParameters.AnchoredInstrumentValues.ToModeledValues(virtualHearingAid.ElectroAcousticModel)
                    .ToDigitalValues();
            IList<double> measuredOclThresholdValue = null;
            var oclThresholdParameterIdentifier =
                isPiccolo ? new ParameterIdentifier("Memory1", "OclThreshold") : new ParameterIdentifier("OCLThreshold", 0);
            // If the identifier is missing, the measured value stays null and the preset update is
            // skipped.
            if (digitalFogParameters.ContainsKey(oclThresholdParameterIdentifier))
            {
                measuredOclThresholdValue = (IList<double>)digitalFogParameters[oclThresholdParameterIdentifier];
            }

            // Converts back to modeled form; Map applies RemoveIgnoredParameters, which edits each
            // collection in place.
            var fogParametersWithProperParametersForCurrentDevice =
                digitalFogParameters.ToModeledValues(virtualHearingAid.ElectroAcousticModel)
                    .Map(miv => RemoveIgnoredParameters(miv, isPiccolo));
            // Filter out any memory presets that are not relevant for ANSI Test Preset.
            fogParametersWithProperParametersForCurrentDevice =
                new ModeledInstrumentValues(fogParametersWithProperParametersForCurrentDevice
                    .Where(v => IsParameterRelatedToAnsiTestPreset(v.Key, isPiccolo)));

            // All three conditions must hold, so the preset's maximums change only when both the
            // preset and a measured threshold exist.
            if (ansiTestPresetExists
                && measuredOclThresholdValue != null
                && ansiTestPreset != null)
            {
                ansiTestPreset.UpdateOclThresholdMaximumValues(measuredOclThresholdValue.AsReadOnlyList());
            }

            // The same filtered values are written into the aid and returned, so callers get
            // exactly what was applied.
            virtualHearingAid.SerializationOrchestrator.Deserialize(fogParametersWithProperParametersForCurrentDevice);
            return fogParametersWithProperParametersForCurrentDevice;
        }

        /// <summary>
        /// Removes every identifier in the platform's ignore list and returns the instance it was
        /// given rather than a copy.
        /// </summary>
        private static ModeledInstrumentValues RemoveIgnoredParameters(ModeledInstrumentValues modeledInstrumentValues, bool isPiccolo)
        {
            foreach (ParameterIdentifier parameterIdentifierToRemove in GetParameterIdentifiersToRemoveFromFullOnGainParameters(isPiccolo))
            {
                modeledInstrumentValues.Remove(parameterIdentifierToRemove);
            }

            return modeledInstrumentValues;
        }

        private static IReadOnlyList<ParameterIdentifier> GetParameterIdentifiersToRemoveFromFullOnGainParameters(bool isPiccolo)
        {
            if (isPiccolo)
            {
                return
                    new List<ParameterIdentifier>()
                    {
                        new ParameterIdentifier("System","FbcInitializationCompleted"),
                        new ParameterIdentifier("System","FbcInitializationAttempted"),
                        new ParameterIdentifier("Characterization","MaximumStableGainOmniFbcOn"),
                        new ParameterIdentifier("Characterization","MaximumStableGainOmniFbcOff"),
                        new ParameterIdentifier("Characterization","MaximumStableGainDirectionalFbcOn"),
                        new ParameterIdentifier("Characterization","MaximumStableGainDirectionalFbcOff"),
                        new ParameterIdentifier("Characterization","MaximumStableGainHighFrequencyDirectionalFbcOn"),
                        new ParameterIdentifier("Characterization","MaximumStableGainHighFrequencyDirectionalFbcOff"),
                    };
            }

            // Non-Piccolo identifiers are built from plain names, which the collection initializer
            // turns into ParameterIdentifier through an implicit conversion.
            return
                new List<ParameterIdentifier>()
                {
                    "RemoteControlSpecialFeatureSel",
                    "FBCInitializationComplete",
                    "FBCInitAttempted",
                };
        }

        /// <summary>
        /// On Piccolo, parameters in contexts Memory2 to Memory6 are dropped and all others are
        /// kept. On other platforms, parameters without a preset are kept, as are presets outside 1
        /// to 5. So preset 0 or 6 survives while preset 3 is dropped.
        /// </summary>
        public static bool IsParameterRelatedToAnsiTestPreset(ParameterIdentifier pi, bool isPiccolo)
        {
            if (isPiccolo)
            {
                return
                    pi.Context != "Memory2" &&
                    pi.Context != "Memory3" &&
                    pi.Context != "Memory4" &&
                    pi.Context != "Memory5" &&
                    pi.Context != "Memory6";
            }
            else
            {
                return !pi.Preset.HasValue ||
                   (pi.Preset != 1 && pi.Preset != 2 && pi.Preset != 3 && pi.Preset != 4 && pi.Preset != 5);
            }
        }
    }
}
