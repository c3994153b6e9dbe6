using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Implementation
{
    /// <summary>
    /// Upgrades parameters from an "EdgeModePreset" to be compatible with the connected device's LPI version.
    /// </summary>
    public class EdgeModePresetUpgrader : CustomPresetUpgrader
	{
        #region Fields

        /// <summary>
        /// This field will only be available if upgrading the parameters while going from G2-3 Pre Zurich to Zurich LPI version.
        /// This memory upgrader will only operate on device <see cref="EdgeModePresetUpgrader"/> LPI Version G23 🠒 Yellowstone (Pre Zurich).
        /// </summary>
        private readonly ZurichActivityBasedAdaptationPresetUpgrade _preZurichMemoryUpgrader;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="EdgeModePresetUpgrader"/> class.
        /// </summary>
        /// <param name="liveDeviceMetadata">The live device metadata.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="preZurichUpgradeService">The upgrade service used for upgrading the source memory LPI to the target memory LPI if source device is Pre Zurich. Optional.</param>
        public EdgeModePresetUpgrader(
            ILogicalFirmwareMetadata liveDeviceMetadata,
            ICategorizedLogger logger,
            ZurichActivityBasedAdaptationPresetUpgrade preZurichUpgradeService = null)
            : base(liveDeviceMetadata, logger)
		{
            _preZurichMemoryUpgrader = preZurichUpgradeService;
        }

        /// <summary>
        /// Method takes an <see cref="EdgeModePresetUpgrader*"/> created by the client at a certain LPI version and upgrades the preset's digital values to the connected device's LPI version.
        /// </summary>
        /// <param name="customPresetLogicalParameterInterfaceVersion">The source custom memory logical parameter interface version.</param>
        /// <param name="customPresetValues">The parameter values to be upgraded. NOTE: These are expected to be the dsp parameter values and they will be upgraded to be compatible with the logical parameter interface version of the connected device.</param>
        /// <param name="customPresetType">The types of presets that can be upgraded. NOTE: For <see cref="CustomPresetType.Standard"/> or <see cref="CustomPresetType.Environmental"/> types 
        /// of presets, pass a null <paramref name="presetParameterValues"/> argument as those are not supported by this method overload. Recommendation: client shouldn't have
        /// to use this method overload, depending on the <see cref="CustomPresetType.Standard"/> or <see cref="CustomPresetType.Environmental"/> type of presets. The
        /// JSON Deserialization Logic Framework provided to the client should reset blank <see cref="EdgeModePresetUpgrader*"/>'s to the connected device's LPI version 
        /// according to the above requirements.
        /// </param>
        /// <param name="presetParameterValues">The parameter values of the preset to be upgraded. This is the output parameter values from the <see cref="CustomPresetUpgrader"/>'s <see cref="HearingAidCustomPreset.GetParameterValues"/> 
        /// method. This is the upgraded preset values that the <paramref name="customPresetValues"/> was supposed to upgrade to the live device's LPI version (via this upgrader). NOTE: These are the parameter 
        /// values that can be represented by the memory structure of the device.</param>
        /// <param name="mhacKey">The key to find the respective default value of <see cref="PRINOZO.Common.Definition.FirmwareStructures.IParameter"/> param.</param>
        /// <param name="edgeModeIntentIdentifier">The intent identifier to call get the preset's bare minimum required parameters.</param>
        /// <param name="edgeModeAcousticEnvironmentIdentifier">The acoustic environment identifier to call get the preset's bare minimum required parameters.</param>
        /// <param name="customPresetEnvironment">This param is not used in this upgrader. But specifying so that it gets overriden from <see cref="CustomPresetUpgrader"/>.
        /// This is used by <see cref="EnvironmentPresetUpgrader"/> and <see cref="ProfessionalPresetUpgrader"/> upgrader classes to be more precise. Optional.</param>
        /// <param name="parentProfessionalPresetIndex">This param is not used in this upgrader. But specifying so that it gets overriden from <see cref="CustomPresetUpgrader"/>.
        /// This is used by <see cref="EnvironmentPresetUpgrader"/> and <see cref="ProfessionalPresetUpgrader"/> upgrader classes to be more precise. Optional.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the type of Preset doesn't match with the type the require upgrade for this implementation.</exception>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="edgeModeIntentIdentifier"/> or <paramref name="edgeModeAcousticEnvironmentIdentifier"/> arguments are null.</exception>
        /// <returns>An <see cref="EdgeModePresetUpgrader"/>. NOTE: If all the parameters expected by this <see cref="EdgeModePresetUpgrader"/> are not found, an empty dictionary will get</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown when the <paramref name="customPresetType"/> provided is not of <see cref="CustomPresetType.Edge"/> type or the <paramref name="edgeModeIntentIdentifier"/>
        /// or <paramref name="edgeModeAcousticEnvironmentIdentifier"/> are out of bounds.</exception>        
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="edgeModeIntentIdentifier"/> or <paramref name="edgeModeAcousticEnvironmentIdentifier"/> are null.</exception>
        /// <remarks>An <see cref="EdgeModePresetUpgrader"/> would be empty if all the parameters expected by the upgrader were not found in the DSP <paramref name="customPresetValues"/></remarks> 
        public override Task<DigitalInstrumentValues> UpgradeCustomPresetAsync(
            ILogicalParameterInterfaceVersion customPresetLogicalParameterInterfaceVersion,
            DigitalInstrumentValues customPresetValues,
            CustomPresetType customPresetType,
            DigitalInstrumentValues presetParameterValues,
            IMarketedHearingAidConfigurationKey mhacKey,
            int? customPresetEnvironment = null,
            int? parentProfessionalPresetIndex = null,
            int? edgeModeIntentIdentifier = null,
            int? edgeModeAcousticEnvironmentIdentifier = null)
        {
            // When the preset already matches the device's version, the input instance is returned
            // as is, with no validation and no copy, so argument errors only surface when an
            // upgrade is actually needed.
            if (customPresetLogicalParameterInterfaceVersion.CompareTo(base.LiveDeviceMetadata.LogicalParameterInterfaceVersion) == 0)
            {
                return Task.FromResult(customPresetValues);
            }

            // Validation runs before any work and hands back a clone, so additions and removals
            // below never touch the caller's customPresetValues.
            var presetToReturn = ValidateArgumentValues(customPresetValues, customPresetType, edgeModeIntentIdentifier, edgeModeAcousticEnvironmentIdentifier);

            //Only applied to source devices where we expect the source LPI version to be == G23 (SEAP Yellowstone) and target devices == Yellowstone (Pre Zurich)
            var zurichMemory = new DigitalInstrumentValues();
            // The flag is computed once and reused at the end, where the version ordering check is
            // not repeated; the Zurich values collected here stay empty unless the source is no
            // newer than the device.
            var shouldUpgradeFromG23orYellowstone = IsSourceDeviceLpiVersionG23orYellowstone(customPresetLogicalParameterInterfaceVersion);
            // Only a downgrade-free path with an injected upgrader collects Zurich parameters;
            // without the upgrader the whole Zurich step is skipped.
            if(shouldUpgradeFromG23orYellowstone && customPresetLogicalParameterInterfaceVersion <= LiveDeviceMetadata.LogicalParameterInterfaceVersion && _preZurichMemoryUpgrader != null)
            {
                // These values are read from the inputs before presetToReturn is trimmed, because
                // the trimming below could drop keys they depend on.
                zurichMemory = GetZurichParameters(presetParameterValues, customPresetValues, _preZurichMemoryUpgrader);
            }

            // Both identifiers were checked for a value in validation, so these casts cannot hit a
            // null; the result names the adaptive-tuning context to look in.
            var adaptiveTuningContext = GetAdaptiveTuningContextName(
                (EdgeModeAcousticEnvironmentId)edgeModeAcousticEnvironmentIdentifier, 
                (EdgeModeIntentId)edgeModeIntentIdentifier);
            // Every key copied below is re-homed from Memory1 into this context, which is derived
            // from the preset's own values.
            var memoryContext = GetMemoryContextName(customPresetValues);
            // Memory1 of the upgraded parameter values is the template: each of its parameter
            // names becomes a candidate key in the preset's memory context.
            foreach (var key in presetParameterValues.Keys.Where(n => n.Context == "Memory1"))
            {
                var newMemkey      = new ParameterIdentifier(memoryContext,     key.Name);
                // Values already in the preset win; only parameters the old version lacked are
                // filled in.
                if (!presetToReturn.Contains(newMemkey))
                {            
                    // An adaptive-tuning override for the same parameter name takes priority over
                    // the plain Memory1 value. For example, parameter Gain with environment
                    // Listening and a non-phone intent is looked up as
                    // AdaptiveTuningListening<intent> / AdaptiveTuningGain.
                    var adaptiveTuningsParameterIdentifier = new ParameterIdentifier(adaptiveTuningContext, $"AdaptiveTuning{key.Name}");
                    if (presetParameterValues.Contains(adaptiveTuningsParameterIdentifier))
                    {
                        presetToReturn.Add(newMemkey, presetParameterValues[adaptiveTuningsParameterIdentifier]);
                        // Skipping here keeps the Memory1 value from being added as a second entry
                        // for the same key.
                        continue;
                    }
                    presetToReturn.Add(newMemkey, presetParameterValues[key]);
                }
            }

            //Remove unnecessary keys from preset to return
            foreach (var key in presetToReturn.Keys)
            {
                // Any key the target version cannot represent is dropped, so the result only holds
                // keys present in presetParameterValues.
                if(!presetParameterValues.Contains(key))
                {
                    presetToReturn.Remove(key);
                }
            }

            if (shouldUpgradeFromG23orYellowstone && _preZurichMemoryUpgrader != null)
            {
                // Zurich parameters are added after trimming so they are not removed by the check
                // above.
                presetToReturn.AddRange(AddZurichParameters(presetToReturn, zurichMemory, memoryContext));
            }

            return Task.FromResult(presetToReturn);
        }

        #region PrivateHelper methods

        /// <summary>
        /// The AutoPhone intent has no intent suffix in its context name; every other intent
        /// appends its enum name after the environment name.
        /// </summary>
        private string GetAdaptiveTuningContextName(EdgeModeAcousticEnvironmentId edgeModeAcousticEnvironment, EdgeModeIntentId edgeModeIntent)
        {
            if (edgeModeIntent == EdgeModeIntentId.AutoPhone)
            {
                return $"AdaptiveTuning{edgeModeAcousticEnvironment}";
            }
            return $"AdaptiveTuning{edgeModeAcousticEnvironment}{edgeModeIntent}";
        }


        /// <summary>
        /// Validates the argument values.
        /// </summary>
        /// <param name="customPresetValues">The custom preset values.</param>
        /// <param name="customPresetType">Type of the custom preset.</param>
        /// <param name="edgeModeIntentIdentifier">The edge mode intent identifier.</param>
        /// <param name="edgeModeAcousticEnvironmentIdentifier">The edge mode acoustic environment identifier.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown when requested value is not valid or unexpected.
        /// </exception>
        private DigitalInstrumentValues ValidateArgumentValues(
            DigitalInstrumentValues customPresetValues,
            CustomPresetType customPresetType,
            int? edgeModeIntentIdentifier,
            int? edgeModeAcousticEnvironmentIdentifier)
        {
            if (customPresetType != CustomPresetType.EdgeMode)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(customPresetType),
                    "The custom memory type provided was invalid for the current method.");
            }
            edgeModeIntentIdentifier.ThrowIfHasNoValue(nameof(edgeModeIntentIdentifier));
            // The intent must lie in the enum range from AutoPhone to AutoYourVoice, and the
            // environment from Listening to Undefined2; values outside these ranges throw before
            // any cast.
            edgeModeIntentIdentifier.Value.ThrowIfOutOfBounds(nameof(edgeModeIntentIdentifier), (int)EdgeModeIntentId.AutoPhone, (int)EdgeModeIntentId.AutoYourVoice);
            edgeModeAcousticEnvironmentIdentifier.ThrowIfHasNoValue(nameof(edgeModeAcousticEnvironmentIdentifier));
            edgeModeAcousticEnvironmentIdentifier.Value.ThrowIfOutOfBounds(nameof(edgeModeAcousticEnvironmentIdentifier), (int)EdgeModeAcousticEnvironmentId.Listening, (int)EdgeModeAcousticEnvironmentId.Undefined2);

            // Returning a clone gives the caller's dictionary ownership protection for all later
            // mutation.
            return customPresetValues.Clone();
        }

        #endregion
    }
}
