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
using PRINOZO.Common.DataAccess;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.StatelessEnvironments;
using PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation;

namespace PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Implementation
{
    /// <summary>
    /// Upgrades parameters from an "EnvironmentPreset" to be compatible with the connected device's LPI version.
    /// </summary>
    public class EnvironmentPresetUpgrader : CustomPresetUpgrader
    {
        #region Fields

        /// <summary>
        /// The repository
        /// </summary>
        private readonly RepositoryContainer _repo;

        /// <summary>
        /// This field will only be available if upgrading the parameters while going from G2-3 Pre Zurich to Zurich LPI version.
        /// This memory upgrader will only operate on device <see cref="EnvironmentPresetUpgrader"/> LPI Version G23 🠒 Yellowstone (Pre Zurich).
        /// </summary>
        private readonly ZurichActivityBasedAdaptationPresetUpgrade _preZurichMemoryUpgrader;

        /// <summary>
        /// The stateless environments service
        /// </summary>
        private IStatelessEnvironmentsService _environmentsService;

        #endregion

        /// <summary> 
        /// Initializes a new instance of the <see cref="EnvironmentPresetUpgrader"/> class.
        /// </summary>
        /// <param name="liveDeviceMetadata">The live device metadata.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="repo">The repository.</param>
        /// <param name="preZurichUpgradeService">The upgrade service used for upgrading the source memory LPI to the target memory LPI if source device is Pre Zurich. Optional.</param>
        public EnvironmentPresetUpgrader(
            ILogicalFirmwareMetadata liveDeviceMetadata,
            ICategorizedLogger logger,
            RepositoryContainer repo,
            ZurichActivityBasedAdaptationPresetUpgrade preZurichUpgradeService = null,
            IStatelessEnvironmentsService statelessEnvironmentsService = null)
            : base(liveDeviceMetadata, logger)
        {
            // This upgrader is optional; when it is null, every Zurich step below is skipped.
            _preZurichMemoryUpgrader = preZurichUpgradeService;
            // The repository is required because the environment service needs it for every
            // missing key.
            _repo = repo.ThrowIfNull(nameof(repo));
            // When no service is injected, the shared Common instance is used.
            _environmentsService = statelessEnvironmentsService ?? StatelessEnvironmentsService.Common;
        }

        /// <summary>
        /// Method takes an <see cref="EnvironmentPresetUpgrader"/> created by the client at a certain LPI version and upgrades the preset's digital values to the connected device's LPI version.
        /// </summary>
        /// <param name="customPresetLogicalParameterInterfaceVersion">The source custom memory logical parameter interface version.</param>
        /// <param name="customPresetValues">The parameter values to be upgraded. NOTE: These are expected to be the dsp parameter values and they will be upgraded to be compatible with the logical parameter interface version of the connected device.</param>
        /// <param name="customPresetType">The types of presets that can be upgraded. NOTE: For <see cref="CustomPresetType.Standard"/> or <see cref="CustomPresetType.Edge"/> types 
        /// of presets, pass a null <paramref name="presetParameterValues"/> argument as those are not supported by this method overload. Recommendation: client shouldn't have
        /// to use this method overload, depending on the <see cref="CustomPresetType.Standard"/> or <see cref="CustomPresetType.Edge"/> type of presets. The
        /// JSON Deserialization Logic Framework provided to the client should reset blank <see cref="EnvironmentPresetUpgrader"/>'s to the connected device's LPI version 
        /// according to the above requirements.
        /// </param>
        /// <param name="presetParameterValues">The parameter values of the preset to be upgraded. This is the output parameter values from the <see cref="CustomPresetUpgrader"/>'s <see cref="HearingAidCustomPreset.GetParameterValues"/> 
        /// method. This is the upgraded preset values that the <paramref name="customPresetValues"/> was supposed to upgrade to the live device's LPI version (via this upgrader). NOTE: These are the parameter 
        /// values that can be represented by the memory structure of the device.</param>
        /// <param name="mhacKey">The key to find the respective default value of <see cref="PRINOZO.Common.Definition.FirmwareStructures.IParameter"/> param.</param>
        /// <param name="customPresetEnvironment">This param is used to provide the concept of "Gold Ear Profile Preset Creation"</param>
        /// <param name="edgeModeIntentIdentifier">This param is not used in this upgrader. But specifying so that it gets overriden from <see cref="CustomPresetUpgrader" />.</param>
        /// <param name="edgeModeAcousticEnvironmentIdentifier">This param is not used in this upgrader. But specifying so that it gets overriden from <see cref="CustomPresetUpgrader" />. This is specific to <see cref="EdgeModePresetUpgrader" /> and <see cref="ProfessionalPresetUpgrader"/> upgrader classes. Optional.</param>
        /// <exception cref="ArgumentNullException">Thrown when this upgrader's specific parameter is null (customPresetEnvironment).</exception>
        /// <returns>An <see cref="EnvironmentPresetUpgrader"/>. NOTE: If all the parameters expected by this <see cref="EnvironmentPresetUpgrader"/> are not found, an empty dictionary will get</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown when the <paramref name="customPresetType"/> provided is not of <see cref="CustomPresetType.Environmental"/> type.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="customPresetEnvironment"/> is null.</exception>
        /// <remarks>An <see cref="EnvironmentPresetUpgrader"/> would be empty if all the parameters expected by the upgrader were not found in the DSP <paramref name="customPresetValues"/></remarks> 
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

            // Validation requires the Environmental type and an environment value, then clones the
            // input so the caller's values stay unchanged.
            var presetToReturn = ValidateArgumentValues(customPresetValues, customPresetType, customPresetEnvironment);

            //Only applied to source devices where we expect the source LPI version to be == G23 (SEAP Yellowstone) and target devices == Yellowstone (Pre Zurich)
            var zurichMemory = new DigitalInstrumentValues();
            var shouldUpgradeFromG23orYellowstone = IsSourceDeviceLpiVersionG23orYellowstone(customPresetLogicalParameterInterfaceVersion);
            // The Zurich values are gathered before trimming, and only when the source version is
            // not newer than the live device.
            if(shouldUpgradeFromG23orYellowstone && customPresetLogicalParameterInterfaceVersion <= LiveDeviceMetadata.LogicalParameterInterfaceVersion && _preZurichMemoryUpgrader != null)
            {
                zurichMemory = GetZurichParameters(presetParameterValues, customPresetValues, _preZurichMemoryUpgrader);
            }            

            var memoryContext = GetMemoryContextName(customPresetValues);
            // The environment service receives only Memory1 entries, so other contexts in the
            // upgraded values cannot influence the adjustment.
            var presetParamsCleaned = new DigitalInstrumentValues();
            foreach (var key in presetParameterValues.Keys.Where(n => n.Context == "Memory1"))
            {
                presetParamsCleaned.Add(key, presetParameterValues[key]);
            }
            
            foreach (var key in presetParameterValues.Keys.Where(n => n.Context == "Memory1"))
            {
                var memKey      = new ParameterIdentifier(memoryContext,     key.Name);
                if (!presetToReturn.Contains(memKey))
                {
                    // The MaskMode environment is applied to the full cleaned Memory1 set, and the
                    // value for this key is read from the result. Because the inputs never change
                    // inside the loop, each iteration repeats the same computation.
                    var adaptiveParameters = _environmentsService.ApplyEnvironmentToParameters(mhacKey, _repo, presetParamsCleaned, EnvironmentName.MaskMode, 0);
                    // The lookup uses the original Memory1 key, so the service's result is
                    // expected to contain every Memory1 key it received.
                    presetToReturn.Add(memKey, adaptiveParameters[key]);
                }
            }

            //Remove unnecessary keys from preset to return
            foreach (var key in presetToReturn.Keys)
            {
                // This trimming keeps only keys the target version knows about.
                if(!presetParameterValues.Contains(key))
                {
                    presetToReturn.Remove(key);
                }
            }

            if (shouldUpgradeFromG23orYellowstone && _preZurichMemoryUpgrader != null)
            {
                // Zurich values are added after trimming so they are not removed.
                presetToReturn.AddRange(AddZurichParameters(presetToReturn, zurichMemory, memoryContext));
            }

            return Task.FromResult(presetToReturn);
        }

        #region PrivateHelper methods      

        /// <summary>
        /// Validates the argument values.
        /// </summary>
        /// <param name="customPresetValues">The custom preset values.</param>
        /// <param name="customPresetType">Type of the custom preset.</param>
        /// <param name="customPresetEnvironment">The custom preset environment.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown when the <paramref name="customPresetType" /> provided is not of <see cref="CustomPresetType.Environmental" /> type.</exception>
        /// <exception cref="ArgumentNullException">Thrown when the <paramref name="customPresetEnvironment"/> is null.</exception>
        private DigitalInstrumentValues ValidateArgumentValues(DigitalInstrumentValues customPresetValues, CustomPresetType customPresetType, int? customPresetEnvironment)
        {
            if (customPresetType != CustomPresetType.Environmental)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(customPresetType),
                    "The custom memory type provided was invalid for the current method.");
            }
            customPresetEnvironment.ThrowIfHasNoValue(nameof(customPresetEnvironment));

            return customPresetValues.Clone();
        }

        #endregion
    }
}
