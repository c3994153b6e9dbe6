namespace PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Implementation
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.LogicalModel.Entity;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Parameters;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.TeldeLia.Parameters;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;

    /// <summary>
    /// Defines a base class used for upgrading a custom memory or environment.
    /// </summary>
    public abstract class CustomPresetUpgrader : ICustomPresetUpgrader
    {
        /// <summary>
        /// Gets the logical definition of the currently connected HCO.
        /// </summary>
        protected ILogicalFirmwareMetadata LiveDeviceMetadata { get; }

        /// <summary>
        /// Gets an accessor object for putting messages to the log.
        /// </summary>
        protected ICategorizedLogger Logger { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomPresetUpgrader"/> class.
        /// </summary>
        /// <param name="liveDeviceMetadata">The logical definition of the currently connected HCO.</param>
        /// <param name="logger">An accessor object for putting messages to the log.</param>
        public CustomPresetUpgrader(
            ILogicalFirmwareMetadata liveDeviceMetadata,
            ICategorizedLogger logger)
        {
            this.Logger = logger;
            this.LiveDeviceMetadata = liveDeviceMetadata;
        }

        /// <summary>
        /// Upgrades custom memory or environment values to be current with the LPI of the currently connected device.
        /// </summary>
        /// <param name="customPresetLogicalParameterInterfaceVersion">The <see cref="ILogicalParameterInterfaceVersion"/> of the logical definition the custom memory or environment was saved against.</param>
        /// <param name="customPresetValues">The custom memory or environment parameter values to upgrade.</param>
        /// <param name="customPresetType">The <see cref="CustomPresetType"/> of the custom memory or environment.</param>
        /// <param name="presetParameterValues">The live preset parameter values of the target device.</param>
        /// <param name="mhacKey">The target device's mhac key used to get the appropriate original fit values.</param>
        /// <param name="customPresetEnvironment">(Optional) required by the custom environment upgraders. The environment the custom environment was saved in via its type identifier.</param>
        /// <param name="parentProfessionalPresetIndex">(Optional) required by the custom memory upgraders. The zero based index of the parent professional memory the custom memory was saved in.</param>
        /// <param name="edgeModeIntentIdentifier">(Optional) required by the custom edge mode upgraders. The desired intent identifier of the edge mode.</param>
        /// <param name="edgeModeAcousticEnvironmentIdentifier">(Optional) required by the custom edge mode upgraders. The desired feature library identifier of the edge mode.</param>
        /// <returns>The upgraded custom memory or environment values.</returns>
        public abstract Task<DigitalInstrumentValues> UpgradeCustomPresetAsync(
            ILogicalParameterInterfaceVersion customPresetLogicalParameterInterfaceVersion,
            DigitalInstrumentValues customPresetValues,
            CustomPresetType customPresetType,
            DigitalInstrumentValues presetParameterValues,
            IMarketedHearingAidConfigurationKey mhacKey,
            int? customPresetEnvironment = null,
            int? parentProfessionalPresetIndex = null,
            int? edgeModeIntentIdentifier = null,
            int? edgeModeAcousticEnvironmentIdentifier = null);

        /// <summary>
        /// checks if the <paramref name="customPresetValues"/> needed to be upgraded.
        /// </summary>
        /// <param name="customPresetLogicalParameterInterfaceVersion">The <see cref="ILogicalParameterInterfaceVersion"/> of the logical definition the custom memory or environment was saved against.</param>
        /// <param name="customPresetValues">The custom memory or environment parameter values to upgrade.</param>
        /// <param name="customPresetType">The <see cref="CustomPresetType"/> of the custom memory or environment.</param>
        /// <param name="presetParameterValues">The live preset parameter values of the target device from the <see cref="CustomPresetUpgradeService.GetRequiredPresetParameterIdentifiers(IMarketedHearingAidConfigurationKey)"/>.</param>
        /// <param name="mhacKey">The target device's mhac key used to get the appropriate original fit values.</param>
        /// <param name="customPresetEnvironment">(Optional) required by the custom environment upgraders. The environment the custom environment was saved in via its type identifier.</param>
        /// <param name="parentProfessionalPresetIndex">(Optional) required by the custom memory upgraders. The zero based index of the parent professional memory the custom memory was saved in.</param>
        /// <param name="edgeModeIntentIdentifier">(Optional) required by the custom edge mode upgraders. The desired intent identifier of the edge mode.</param>
        /// <param name="edgeModeAcousticEnvironmentIdentifier">(Optional) required by the custom edge mode upgraders. The desired feature library identifier of the edge mode.</param>
        /// <returns>A boolean showing if the preset needed to be upgraded.</returns>
        public bool IsCustomPresetUpgradeRequired(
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
            // Equal interface versions mean the preset was saved against the connected definition,
            // so no upgrade is needed and the arguments are not validated at all on this path.
            if (((LogicalParameterInterfaceVersion)customPresetLogicalParameterInterfaceVersion).CompareTo((LogicalParameterInterfaceVersion)this.LiveDeviceMetadata.LogicalParameterInterfaceVersion) == 0)
            {
                return false;
            }

            // Throws for a missing or out-of-range optional argument required by the preset type;
            // the clone it returns is only read below, so the caller's values stay untouched.
            DigitalInstrumentValues preset = this.ValidateArgumentValues(
                customPresetValues,
                customPresetType,
                customPresetEnvironment,
                parentProfessionalPresetIndex,
                edgeModeIntentIdentifier,
                edgeModeAcousticEnvironmentIdentifier);

            // Non-standard presets are compared against the first memory's context; only standard
            // custom memories look up their own parent memory below.
            string contextToSearch = Context.FromPresetIndex(0);

            if (customPresetType == CustomPresetType.Standard)
            {
                // The nullable values are safe to unwrap here because validation above already
                // threw when either is missing for a standard preset.
                if (!this.TryGetMatchingEnvironmentParentIndex(presetParameterValues, customPresetEnvironment.Value, parentProfessionalPresetIndex.Value, out int matchingEnvironmentParentIndex))
                {
                    // A standard custom memory whose environment exists in no memory is reported
                    // as not needing an upgrade rather than as an error.
                    this.Logger.Info("A false value was returned because a matching environment to the one provided could not be found at any Memory# within the parent preset.");
                    return false;
                }

                contextToSearch = Context.FromPresetIndex(matchingEnvironmentParentIndex);
            }

            // Throws when the saved values mix more than one Memory# context, so a preset must
            // have been saved into exactly one memory.
            string preUpgradeMemoryContext = CustomPresetUpgrader.GetMemoryContextName(customPresetValues);

            // Each live parameter of the chosen memory is renamed into the saved memory's context;
            // for example, live Memory2.X is looked up as Memory4.X when the preset was saved in
            // Memory4. Any one missing means the device gained a parameter.
            foreach (ParameterIdentifier identifier in presetParameterValues.Keys.Where(n => n.Context == contextToSearch))
            {
                ParameterIdentifier customIdentifier = new ParameterIdentifier(preUpgradeMemoryContext, identifier.Name);
                if (!preset.Contains(customIdentifier))
                {
                    return true;
                }
            }

            // The reverse check compares names with their saved context as-is, so a saved
            // parameter absent from the live values, such as one the device no longer defines,
            // also forces an upgrade.
            foreach (ParameterIdentifier identifier in preset.Keys)
            {
                if (!presetParameterValues.Contains(identifier))
                {
                    return true;
                }
            }

            // Both directions matched, so only the version number differed and the values can be
            // used unchanged.
            return false;
        }

        /// <summary>
        /// Finds the Memory# context name that was used in the <paramref name="customPresetValues"/>. The <paramref name="customPresetValues"/> will have custom Memory# parameters and be missing any factory parameters. This is a utility to find out which Memory# context was used to save the custom memory into.
        /// </summary>
        /// <param name="customPresetValues">The parameter values that were pulled from a saved custom memory or environment file, or were pulled from the device which may be a saved custom memory or environment.</param>
        /// <returns>The memory context name used to save the custom memory.</returns>
        public static string GetMemoryContextName(
            DigitalInstrumentValues customPresetValues)
        {
            // Stays null for an empty value set, and the method then returns null.
            string customContextName = null;

            // Picks the first Memory# context; if none starts with "Memory", the context of the
            // last key is kept and returned instead.
            foreach (ParameterIdentifier p in customPresetValues.Keys)
            {
                customContextName = p.Context;

                if (customContextName.StartsWith("Memory", StringComparison.Ordinal))
                {
                    break;
                }
            }

            // A second pass is needed because the first stops at the first match; any other
            // Memory# context makes the choice ambiguous.
            foreach (ParameterIdentifier p in customPresetValues.Keys)
            {
                if (p.Context != customContextName && p.Context.StartsWith("Memory", StringComparison.Ordinal))
                {
                    throw new ArgumentException("More than one Memory# context was found. A specific context name could not be found.", nameof(customPresetValues));
                }
            }

            return customContextName;
        }

        /// <summary>
        /// Attempts to find the parent preset index that the user had in mind when they saved their custom memory.
        /// </summary>
        /// <param name="presetParameterValues">The preset parameters values that were retrieved with the context to use for the upgrade. This gets us access to retrieve all memory environments available.</param>
        /// <param name="customPresetEnvironment">The custom memory's environment to match with an environment at a Memory# index.</param>
        /// <param name="lastKnownParentIndex">The last known parent index of the custom memory if the matching environment cannot be found at any Memory# index.</param>
        /// <param name="parentEnvironmentIndex">The found matching environment (returned by index).</param>
        /// <returns>True if the matching enviornment was found or false if it could not be found. If it could not be found the <paramref name="parentEnvironmentIndex"/> will be set to -1.</returns>
        private bool TryGetMatchingEnvironmentParentIndex(
            DigitalInstrumentValues presetParameterValues,
            int customPresetEnvironment,
            int lastKnownParentIndex,
            out int parentEnvironmentIndex)
        {
            // The cast assumes the live values hold this entry as a List of int with at least five
            // items, one environment per memory; ValidatePresetParameterValues requires the entry
            // to be present.
            var memoryEnvironments = (System.Collections.Generic.List<int>)presetParameterValues[PRINOZO.TeldeLia.Parameters.ManufacturerDataArea.Mda.MemoryEnvironments];

            // The last known index is preferred so that an environment repeated in several
            // memories keeps its original parent.
            if (memoryEnvironments[lastKnownParentIndex] == customPresetEnvironment)
            {
                parentEnvironmentIndex = lastKnownParentIndex;
                return true;
            }

            // The Memory1 and Memory2 values are the only editable values. If the index last known was not right, look for the environment in the other memories.
            // For example: Memory1 environment = SpeechInNoise, Memory2 environment = NoiseRelief, Memory3 environment = Restaurant, Memory4 environment = NoiseRelief,  Memory5 environment = Restaurant
            // Custom Restaurant upgrade, the last known index was 4 and it will find the restaurant environment and return true.
            // Custom NoiseRelief upgrade, the last known index is 4 and it won't find the Noise Relief environment in that memory and will therefore go through all or the others and find the first occurance a Noise Relief in Memory2 and return true.
            // Custom SpeechInNoise a custom memory that doesn't natively exist in the Sequel 2 sw, the last known index is 4 and does not find the SpeechInNoise environment, so it will go through them all and will not find the environment and return false.
            for (int i = 0; i < 5; i++)
            {
                // The first match wins, so with duplicates the lowest memory index is returned.
                if (memoryEnvironments[i] == customPresetEnvironment)
                {
                    parentEnvironmentIndex = i;
                    return true;
                }
            }

            // Callers must check the return value, since -1 is not a usable index.
            parentEnvironmentIndex = -1;
            return false;
        }

        /// <summary>
        /// Checks that all required arguments for this upgrader are present and valid, and if they are, clones the <paramref name="customPresetValues"/> and returns it.
        /// </summary>
        /// <param name="customPresetValues">The custom preset values to validate.</param>
        /// <param name="customPresetType">The type of custom memory.</param>
        /// <param name="customPresetEnvironment">The custom environment to validate.</param>
        /// <param name="parentProfessionalPresetIndex">The parent professional preset index to validate.</param>
        /// <param name="edgeModeIntentIdentifier">The desired intent identifier of the edge mode.</param>
        /// <param name="edgeModeAcousticEnvironmentIdentifier">The desired feature library identifier of the edge mode.</param>
        /// <returns>A cloned copy of <paramref name="customPresetValues"/>.</returns>
        private DigitalInstrumentValues ValidateArgumentValues(
            DigitalInstrumentValues customPresetValues,
            CustomPresetType customPresetType,
            int? customPresetEnvironment,
            int? parentProfessionalPresetIndex,
            int? edgeModeIntentIdentifier,
            int? edgeModeAcousticEnvironmentIdentifier)
        {
            switch (customPresetType)
            {
                case CustomPresetType.Standard:
                    // A standard custom memory needs both its environment and its parent memory to
                    // find the matching parent.
                    customPresetEnvironment.ThrowIfHasNoValue(nameof(customPresetEnvironment));
                    parentProfessionalPresetIndex.ThrowIfHasNoValue(nameof(parentProfessionalPresetIndex));
                    // The index range 0 to 4 fits the five memories read by
                    // TryGetMatchingEnvironmentParentIndex.
                    parentProfessionalPresetIndex.Value.ThrowIfOutOfBounds(nameof(parentProfessionalPresetIndex), 0, 4);
                    break;

                // Edge modes need both identifiers, checked against their own ranges of 0 to 2 and
                // 0 to 8.
                case CustomPresetType.EdgeMode:
                    edgeModeIntentIdentifier.ThrowIfHasNoValue(nameof(edgeModeIntentIdentifier));
                    edgeModeIntentIdentifier.Value.ThrowIfOutOfBounds(nameof(edgeModeIntentIdentifier), 0, 2);
                    edgeModeAcousticEnvironmentIdentifier.ThrowIfHasNoValue(nameof(edgeModeAcousticEnvironmentIdentifier));
                    edgeModeAcousticEnvironmentIdentifier.Value.ThrowIfOutOfBounds(nameof(edgeModeAcousticEnvironmentIdentifier), 0, 8);
                    break;

                // An environmental preset needs only its environment; a parent index is not
                // checked.
                case CustomPresetType.Environmental:
                    customPresetEnvironment.ThrowIfHasNoValue(nameof(customPresetEnvironment));
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(customPresetType), "The custom memory type provided is not supported.");
            }

            // Returning a clone lets callers read the result without sharing it with the caller's
            // values.
            return customPresetValues.Clone();
        }

        /// <summary>
        /// Determines if the source device's logical parameter interface version is G2.3 or Yellowstone.
        /// </summary>
        /// <param name="customPresetLpiv">The custom preset's logical parameter interface version.</param>
        /// <returns>A bool for the determination.</returns>
        protected static bool IsSourceDeviceLpiVersionG23orYellowstone(ILogicalParameterInterfaceVersion customPresetLpiv)
        {
            LogicalParameterInterfaceVersion g23 = new LogicalParameterInterfaceVersion("0.1.0.0.0");
            LogicalParameterInterfaceVersion yellowstone = new LogicalParameterInterfaceVersion("0.2.5.1.0");

            // Both comparisons are inclusive, so a version equal to either bound counts as within
            // the range.
            customPresetLpiv.ThrowIfNull(nameof(customPresetLpiv));
            if (customPresetLpiv.CompareTo(g23) < 0)
            {
                return false;
            }
            if (customPresetLpiv.CompareTo(yellowstone) > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Add all parameters necessary for this upgrader to function to the <paramref name="presetParameterValues"/>.
        /// </summary>
        /// <param name="presetParameterValues">The preset's parameter values to add the parameters to.</param>
        /// <param name="customPresetValues">Custom memory/environment values to base upgrade on.</param>
        /// <param name="preZurichMemoryUpgrader">The class providing the ability to convert from previous LPI logic to today.</param>
        /// <returns>An updated set of parameter values.</returns>
        protected static DigitalInstrumentValues GetZurichParameters(
            DigitalInstrumentValues presetParameterValues,
            DigitalInstrumentValues customPresetValues,
            ZurichActivityBasedAdaptationPresetUpgrade preZurichMemoryUpgrader)
        {
            DigitalInstrumentValues preset = presetParameterValues.Clone();
            // Overwrites the live entries whose keys also appear in the custom values with the
            // custom values before they are handed to the feature upgrader.
            preset.AddRange(customPresetValues.Intersect(preset.Keys));
            return preZurichMemoryUpgrader.GetFeatureUpgradeParameterValues(preset);
        }

        /// <summary>
        /// Add all zurich parameters to the <paramref name="upgradedCustomPresetValues"/>.
        /// </summary>
        /// <param name="upgradedCustomPresetValues">values to add the zurich parameters to.</param>
        /// <param name="zurichUpgradeResult">A well formatted "Zurich" Feature based result for the upgrader to work with (this will be modified).</param>
        /// <param name="customPresetContext">The custom preset context.</param>
        /// <returns>An updated set of parameter values.</returns>
        public static DigitalInstrumentValues AddZurichParameters(DigitalInstrumentValues upgradedCustomPresetValues, DigitalInstrumentValues zurichUpgradeResult, string customPresetContext)
        {
            // Only entries of the custom preset's own context are copied, overwriting existing
            // values with the same key; the passed-in set is changed and also returned.
            foreach (var pair in zurichUpgradeResult.Where(x => x.Key.Context.Equals(customPresetContext, StringComparison.Ordinal)))
            {
                upgradedCustomPresetValues[pair.Key] = pair.Value;
            }

            return upgradedCustomPresetValues;
        }
    }
}
