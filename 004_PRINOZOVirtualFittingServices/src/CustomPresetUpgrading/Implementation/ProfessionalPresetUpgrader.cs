using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Implementation
{
    /// <summary>
    /// Upgrades parameters from an "ProfessionalPreset" to be compatible with the connected device's LPI version.
    /// </summary>
    public class ProfessionalPresetUpgrader : CustomPresetUpgrader
	{                
        #region Fields

        /// <summary>
        /// This field will only be available if upgrading the parameters while going from G2-3 Pre Zurich to Zurich LPI version.
        /// This memory upgrader will only operate on device <see cref="ProfessionalPresetUpgrader"/> LPI Version G23 🠒 Yellowstone (Pre Zurich).
        /// </summary>
        private readonly ZurichActivityBasedAdaptationPresetUpgrade _preZurichMemoryUpgrader;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfessionalPresetUpgrader"/> class.
        /// </summary>
        /// <param name="liveDeviceMetadata">The live device metadata.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="preZurichUpgradeService">The upgrade service used for upgrading the source memory LPI to the target memory LPI if source device is Pre Zurich. Optional.</param>
        public ProfessionalPresetUpgrader(
            ILogicalFirmwareMetadata liveDeviceMetadata,
            ICategorizedLogger logger,
            ZurichActivityBasedAdaptationPresetUpgrade preZurichUpgradeService = null)
            : base(liveDeviceMetadata, logger)
		{
            // This upgrader is optional; when it is null, all Zurich handling is skipped.
            _preZurichMemoryUpgrader = preZurichUpgradeService;
        }

        /// <summary>
        /// Method takes an <see cref="ProfessionalPresetUpgrader*"/> created by the client at a certain LPI version and upgrades the preset's digital values to the connected device's LPI version.
        /// </summary>
        /// <param name="customPresetLogicalParameterInterfaceVersion">The source custom memory logical parameter interface version.</param>
        /// <param name="customPresetValues">The parameter values to be upgraded. NOTE: These are expected to be the dsp parameter values and they will be upgraded to be compatible with the logical parameter interface version of the connected device.</param>
        /// <param name="customPresetType">The types of presets that can be upgraded. NOTE: For <see cref="CustomPresetType.Edge"/> or <see cref="CustomPresetType.Environmental"/> types 
        /// of presets, pass a null <paramref name="presetParameterValues"/> argument as those are not supported by this method overload. Recommendation: client shouldn't have
        /// to use this method overload, depending on the <see cref="CustomPresetType.Edge"/> or <see cref="CustomPresetType.Environmental"/> type of presets. The
        /// JSON Deserialization Logic Framework provided to the client should reset blank <see cref="ProfessionalPresetUpgrader*"/>'s to the connected device's LPI version 
        /// according to the above requirements.
        /// </param>
        /// <param name="presetParameterValues">The parameter values of the preset to be upgraded. This is the output parameter values from the <see cref="CustomPresetUpgrader"/>'s <see cref="HearingAidCustomPreset.GetParameterValues"/> 
        /// method. This is the upgraded preset values that the <paramref name="customPresetValues"/> was supposed to upgrade to the live device's LPI version (via this upgrader). NOTE: These are the parameter 
        /// values that can be represented by the memory structure of the device.</param>
        /// <param name="mhacKey">The key to find the respective default value of <see cref="PRINOZO.Common.Definition.FirmwareStructures.IParameter"/> param.</param>
        /// <param name="customPresetEnvironment">This param is used to provide the concept of "Gold Ear Profile Preset Creation"</param>
        /// <param name="parentProfessionalPresetIndex">The parent preset index associated with a professional preset, this is used to find the ParentProfessionalPresetEnvironment.
        /// NOTE: This is used by <see cref="EnvironmentPresetUpgrader"/> and <see cref="ProfessionalPresetUpgrader"/> upgrader classes to be more precise. Optional.</param>
        /// <param name="edgeModeIntentIdentifier">This param is not used in this upgrader. But specifying so that it gets overriden from <see cref="CustomPresetUpgrader" />.</param>
        /// <param name="edgeModeAcousticEnvironmentIdentifier">This param is not used in this upgrader. But specifying so that it gets overriden from <see cref="CustomPresetUpgrader" />. This is specific to <see cref="EdgeModePresetUpgrader" /> and <see cref="ProfessionalPresetUpgrader"/> upgrader classes. Optional.</param>
        /// <returns>An <see cref="ProfessionalPresetUpgrader*"/>.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown when the <paramref name="customPresetType"/> provided is not of <see cref="CustomPresetType.Standard"/> type or the <paramref name="parentProfessionalPresetIndex"/> is out of bounds.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="customPresetEnvironment"/> or <paramref name="parentProfessionalPresetIndex"/> are null.</exception>
        /// <remarks>
        /// An <see cref="ProfessionalPresetUpgrader"/> would be empty if all the parameters expected by the upgrader were not found in the DSP <paramref name="customPresetValues"/>.
        /// Null value is returned when the any of the Environment in the <paramref name="presetParameterValues"/> doesn't match the expected environment of <paramref name="customPresetEnvironment"/>.(This means that an intentional upgrade
        /// of custom presets will be fully compatible with the target LPI)
        /// </remarks>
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
            // When the versions are equal, the input instance is returned without validation or
            // cloning.
            if (customPresetLogicalParameterInterfaceVersion.CompareTo(base.LiveDeviceMetadata.LogicalParameterInterfaceVersion) == 0)
            {
                return Task.FromResult(customPresetValues);
            }

            // Validation requires the Standard type, an environment value and a parent index
            // between 0 and 4, so the Value accesses below cannot throw.
            var presetToReturn = ValidateArgumentValues(customPresetValues, customPresetType, customPresetEnvironment, parentProfessionalPresetIndex);

            //Only applied to source devices where we expect the source LPI version to be == G23 (SEAP Yellowstone) and target devices == Yellowstone (Pre Zurich)
            var zurichMemory = new DigitalInstrumentValues();
            var shouldUpgradeFromG23orYellowstone = IsSourceDeviceLpiVersionG23orYellowstone(customPresetLogicalParameterInterfaceVersion);
            // The Zurich values are read from the untrimmed inputs, and only when the source
            // version is not newer than the device.
            if (shouldUpgradeFromG23orYellowstone && customPresetLogicalParameterInterfaceVersion <= LiveDeviceMetadata.LogicalParameterInterfaceVersion && _preZurichMemoryUpgrader != null)
            {
                zurichMemory = GetZurichParameters(presetParameterValues, customPresetValues, _preZurichMemoryUpgrader);
            }

            // The parent memory whose environment matches the preset is located; when there is no
            // match, the whole upgrade returns null instead of a partial preset.
            if (!TryGetMatchingEnvironmentParentIndex(presetParameterValues, customPresetEnvironment.Value, parentProfessionalPresetIndex.Value, out int parentEnvironmentIndex))
            {
                Logger.Info("A null value was returned because a matching environment to the one provided could not be found at any Memory# within the parent preset.");
                // Callers must handle a null result, which can come only from this path.
                return Task.FromResult<DigitalInstrumentValues>(null);
            }

            // Memory contexts are one-based while the environment indexes are zero-based; for
            // example, index 2 maps to Memory3. Single throws if the device has no such context or
            // has it more than once.
            var parentProfessionalMemoryContext = LiveDeviceMetadata.Contexts.Single(c => c.Name == $"Memory{parentEnvironmentIndex + 1}");
            var memoryContext = GetMemoryContextName(customPresetValues);
            // Parameters are copied from the matched parent memory rather than from Memory1, then
            // re-homed under the preset's own memory context.
            foreach (var key in presetParameterValues.Keys.Where(n => n.Context == parentProfessionalMemoryContext.Name))
            {                
                var newMemkey = new ParameterIdentifier(memoryContext, key.Name);
                if (!presetToReturn.Contains(newMemkey))
                {                    
                    // Only keys the old preset lacked are filled in; existing values are kept.
                    presetToReturn[newMemkey] = presetParameterValues[key];                    
                }
            }

            //Remove unnecessary keys from preset to return
            foreach (var key in presetToReturn.Keys)
            {
                // Keys the target version cannot represent are dropped.
                if (!presetParameterValues.Contains(key))
                {
                    presetToReturn.Remove(key);
                }
            }

            if(shouldUpgradeFromG23orYellowstone && _preZurichMemoryUpgrader != null)
            {
                // Zurich values are added after trimming so they survive it.
                presetToReturn.AddRange(AddZurichParameters(presetToReturn, zurichMemory, memoryContext));
            }

            return Task.FromResult(presetToReturn);
        }

        #region PrivateHelper methods

        /// <summary>
        /// The last known parent index is tried first, then memories 0 through 4 in order, and the
        /// first memory whose environment equals the preset's wins. On failure the out value is -1.
        /// </summary>
        private bool TryGetMatchingEnvironmentParentIndex(DigitalInstrumentValues presetParameterValues, int customPresetEnvironment, int lastKnownParentIndex, out int parentEnvironmentIndex)
        {
            // Get the environment list from the paramtersValues structure.
            var parentEnvironments = (List<int>)presetParameterValues[Mda.MemoryEnvironments];
            // The scan covers indexes 0 to 4, matching the bound that validation enforces on the
            // parent index.
            var maxRetirementHistories = 5;

            // Check Last Known Index:
            if (parentEnvironments[lastKnownParentIndex] == customPresetEnvironment)
            {
                // A match at the recorded index is preferred even when an earlier memory has the
                // same environment.
                parentEnvironmentIndex = lastKnownParentIndex;
                return true;
            }                       

            // Check other memories
            for (int i = 0; i < maxRetirementHistories; i++)
            {
                if (parentEnvironments[i] == customPresetEnvironment)
                {
                    parentEnvironmentIndex = i;
                    return true;
                }
            }
            parentEnvironmentIndex = -1;
            return false;
        }

        /// <summary>
        /// Validates the argument values.
        /// </summary>
        /// <param name="customPresetValues">The custom preset values.</param>
        /// <param name="customPresetType">Type of the custom preset.</param>
        /// <param name="customPresetEnvironment">The custom preset environment.</param>
        /// <param name="parentProfessionalPresetIndex">Index of the parent professional preset.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown when the <paramref name="customPresetType"/> provided is not of <see cref="CustomPresetType.Standard" /> type or <paramref name="parentProfessionalPresetIndex"/> is out of bounds.</exception>
        /// <exception cref="ArgumentNullException">Thrown when the <paramref name="customPresetEnvironment"/> or <paramref name="parentProfessionalPresetIndex"/> is null.</exception>
        private DigitalInstrumentValues ValidateArgumentValues(DigitalInstrumentValues customPresetValues, CustomPresetType customPresetType, int? customPresetEnvironment, int? parentProfessionalPresetIndex)
        {
            if (customPresetType != CustomPresetType.Standard)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(customPresetType),
                    "The custom memory type provided was invalid for the current method.");
            }
            customPresetEnvironment.ThrowIfHasNoValue(nameof(customPresetEnvironment));
            parentProfessionalPresetIndex.ThrowIfHasNoValue(nameof(parentProfessionalPresetIndex));
            // The parent index must be between 0 and 4; it is later used directly as a list index
            // and then as Memory(index + 1).
            parentProfessionalPresetIndex.Value.ThrowIfOutOfBounds(nameof(parentProfessionalPresetIndex), 0, 4);

            // A clone is returned so that all later changes stay local to this upgrade.
            return customPresetValues.Clone();
        }

        #endregion
    }
}
