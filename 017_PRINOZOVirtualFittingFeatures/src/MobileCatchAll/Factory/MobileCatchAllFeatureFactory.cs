using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.MobileCatchAll.Implementation;
using System;

namespace PRINOZO.VirtualFitting.Features.MobileCatchAll.Factory
{
    /// <summary>
    /// Chooses the MobileCatchAll implementation for a firmware configuration. Support is decided
    /// by matching against a fixed list of known configurations per device family.
    /// </summary>
    public class MobileCatchAllFeatureFactory : FeatureFactory
    {
        /// <summary>
        /// Determines whether the feature factory is compatible with the given firmware configuration.
        /// </summary>
        /// <param name="context">The feature factory context for this feature.</param>
        /// <returns>True if the factory is compatible with the component.</returns>
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // A null version is allowed here. IsCompatibleConfiguration returns false for null, so
            // every family check fails and the result is false.
            FirmwareConfigurationVersion firmwareConfigurationVersion = context.FirmwareConfigurationVersion;

            // Check if the the firmware configuration version is supported.
            bool isMobileCatchAllFeatureSupported =
                (IsSupportedNighthawkFirmwareConfiguration(firmwareConfigurationVersion) ||
                IsSupportedPigOrPandaFirmwareConfiguration(firmwareConfigurationVersion) ||
                IsSupportedPythonFirmwareConfiguration(firmwareConfigurationVersion) ||
                IsSupportedQueenOrQuokkaFirmwareConfiguration(firmwareConfigurationVersion) ||
                IsSupportedQuailFirmwareConfiguration(firmwareConfigurationVersion) ||
                IsSupportedRomeFaradayFirmwareConfiguration(firmwareConfigurationVersion) ||
                IsSupportedRomeHopperFirmwareConfiguration(firmwareConfigurationVersion) ||
                IsSupportedSydneyFaradayFirmwareConfiguration(firmwareConfigurationVersion) ||
                IsSupportedSydneyHopperFirmwareConfiguration(firmwareConfigurationVersion) ||
                IsSupportedTulumFaradayFirmwareConfiguration(firmwareConfigurationVersion) ||
                IsSupportedTulumHopperFirmwareConfiguration(firmwareConfigurationVersion));

            // This must stay in step with the checks in CreateComponent. Any family accepted here
            // but not handled there would make CreateComponent throw.
            return isMobileCatchAllFeatureSupported;
        }

        /// <summary>
        /// Gets the component type created by this factory
        /// </summary>
        public override Type ComponentType => typeof(IMobileCatchAllFeature);

        /// <summary>
        /// Creates the component.
        /// </summary>
        /// <param name="context">The feature factory context for this feature.</param>
        /// <returns>The created component.</returns>
        public override object CreateComponent(FeatureFactoryContext context)
        {
            // The family checks below run in the same order as in IsComponentSupportedFor, and the
            // first match wins. The version lists of the families do not overlap, so the order
            // only matters if an overlapping entry is ever added.
            var firmwareConfigurationVersion = context.FirmwareConfigurationVersion;
            var parameterValueProviderFactory = context.ParameterValueProviderFactory;

            // Check if Nighthawk
            if (IsSupportedNighthawkFirmwareConfiguration(firmwareConfigurationVersion))
            {
                // Only this family and Python get no version. Their implementations are built from
                // the factory alone.
                return new MobileCatchAllFeatureForNighthawk(parameterValueProviderFactory);
            }

            // Check if Pig or Panda
            if (IsSupportedPigOrPandaFirmwareConfiguration(firmwareConfigurationVersion))
            {
                // The version is passed on so the implementation can vary its parameter set within
                // the family.
                return new MobileCatchAllFeatureForPig(parameterValueProviderFactory, firmwareConfigurationVersion);
            }

            // Check if Python
            if (IsSupportedPythonFirmwareConfiguration(firmwareConfigurationVersion))
            {
                return new MobileCatchAllFeatureForPython(parameterValueProviderFactory);
            }

            // Check if Queen or Quokka
            if (IsSupportedQueenOrQuokkaFirmwareConfiguration(firmwareConfigurationVersion))
            {
                return new MobileCatchAllFeatureForQueen(parameterValueProviderFactory, firmwareConfigurationVersion);
            }

            // Check if Quail
            if (IsSupportedQuailFirmwareConfiguration(firmwareConfigurationVersion))
            {
                return new MobileCatchAllFeatureForQuail(parameterValueProviderFactory, firmwareConfigurationVersion);
            }

            // Check if Rome Faraday
            if (IsSupportedRomeFaradayFirmwareConfiguration(firmwareConfigurationVersion))
            {
                return new MobileCatchAllFeatureForRomeFaradayDevices(parameterValueProviderFactory, firmwareConfigurationVersion);
            }

            // Check if Rome Hopper
            if (IsSupportedRomeHopperFirmwareConfiguration(firmwareConfigurationVersion))
            {
                return new MobileCatchAllFeatureForRomeHopperDevices(parameterValueProviderFactory, firmwareConfigurationVersion);
            }

            // Check if Sydney Faraday
            if (IsSupportedSydneyFaradayFirmwareConfiguration(firmwareConfigurationVersion))
            {
                return new MobileCatchAllFeatureForSydneyFaradayDevices(parameterValueProviderFactory, firmwareConfigurationVersion);
            }

            // Check if Sydney Hopper
            if (IsSupportedSydneyHopperFirmwareConfiguration(firmwareConfigurationVersion))
            {
                return new MobileCatchAllFeatureForSydneyHopperDevices(parameterValueProviderFactory, firmwareConfigurationVersion);
            }

            // Check if Tulum Faraday
            if (IsSupportedTulumFaradayFirmwareConfiguration(firmwareConfigurationVersion))
            {
                return new MobileCatchAllFeatureForTulumFaradayDevices(parameterValueProviderFactory, firmwareConfigurationVersion);
            }

            // Check if Tulum Hopper
            if (IsSupportedTulumHopperFirmwareConfiguration(firmwareConfigurationVersion))
            {
                // Tulum Hopper is only reached for configurations matching IP2 or IP4. Any version
                // thresholds inside that class are evaluated against versions from that set.
                return new MobileCatchAllFeatureForTulumHopperDevices(parameterValueProviderFactory, firmwareConfigurationVersion);
            }

            // Throw exception if firmware not supported, meaning the factory is not compatible with the firmware configuration
            throw new NotSupportedException($"MobileCatchAll feature is currently not supported for this firmware configuration version: {firmwareConfigurationVersion}");
        }

        /// <summary>
        /// Check for supported Nighthawk firmware configuration versions.
        /// </summary>
        private static bool IsSupportedNighthawkFirmwareConfiguration(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // Exactly one configuration is accepted for this family. A device whose compared
            // fields differ from it is unsupported.
            return IsCompatibleConfiguration(new FirmwareConfigurationVersion(9, 1, 4, 6, 0), firmwareConfigurationVersion); // Nighthawk IP2
        }

        /// <summary>
        /// Check for supported Pig or Panda firmware configuration versions.
        /// </summary>
        private static bool IsSupportedPigOrPandaFirmwareConfiguration(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // Each entry accepts every configuration whose compared fields equal it. Any field of
            // the version that IsCompatibleConfiguration does not compare can differ freely.
            return IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 1, 6, 0), firmwareConfigurationVersion) ||  // Pig IP0
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 1, 7, 0), firmwareConfigurationVersion) ||  // Pig IP1
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 1, 8, 0), firmwareConfigurationVersion) ||  // Panda IP0
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 1, 9, 0), firmwareConfigurationVersion);    // Panda IP1
        }

        /// <summary>
        /// Check for supported Python firmware configuration versions.
        /// </summary>
        private static bool IsSupportedPythonFirmwareConfiguration(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // Adding a newly supported configuration for a family means adding one more entry to
            // its chain of checks.
            return IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 4, 4, 0), firmwareConfigurationVersion) ||  // Python IP0
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 4, 5, 0), firmwareConfigurationVersion) ||  // Python IP1
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 4, 6, 0), firmwareConfigurationVersion);    // Python IP2
        }

        /// <summary>
        /// Check for supported Queen or Quokka firmware configuration versions.
        /// </summary>
        private static bool IsSupportedQueenOrQuokkaFirmwareConfiguration(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // Queen and Quokka share one check because the same implementation class serves both.
            return IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 6, 2, 0), firmwareConfigurationVersion) ||  // Queen IP0
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 6, 3, 0), firmwareConfigurationVersion) ||  // Queen IP1
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 6, 4, 0), firmwareConfigurationVersion) ||  // Queen IP2
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 6, 5, 0), firmwareConfigurationVersion) ||  // Queen IP3
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 6, 6, 0), firmwareConfigurationVersion) ||  // Queen IP4
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 6, 7, 0), firmwareConfigurationVersion) ||  // Quokka IP0
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 6, 8, 0), firmwareConfigurationVersion) ||  // Quokka IP1
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 6, 9, 0), firmwareConfigurationVersion) ||  // Quokka IP2
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 6, 10, 0), firmwareConfigurationVersion);    // Quokka IP3
        }

        /// <summary>
        /// Check for supported Quail firmware configuration versions.
        /// </summary>
        private static bool IsSupportedQuailFirmwareConfiguration(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // The entries run in consecutive order. Supporting a new configuration still needs an
            // explicit entry, because there is no range check.
            return IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 0, 2, 0), firmwareConfigurationVersion) ||  // Quail IP0
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 0, 3, 0), firmwareConfigurationVersion) ||  // Quail IP1
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 0, 4, 0), firmwareConfigurationVersion) ||  // Quail IP2
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 0, 5, 0), firmwareConfigurationVersion) ||  // Quail IP3
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 0, 6, 0), firmwareConfigurationVersion) ||  // Quail IP4
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 0, 7, 0), firmwareConfigurationVersion) ||  // Quail IP5
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 0, 8, 0), firmwareConfigurationVersion) ||  // Quail IP6
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 0, 9, 0), firmwareConfigurationVersion);    // Quail IP7
        }

        /// <summary>
        /// Check for supported Rome Faraday firmware configuration versions.
        /// </summary>
        private static bool IsSupportedRomeFaradayFirmwareConfiguration(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // Rome Faraday and Rome Hopper use different entries and map to different
            // implementation classes.
            return IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 7, 6, 0), firmwareConfigurationVersion) ||  // Rome Faraday IP0
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 7, 7, 0), firmwareConfigurationVersion) ||  // Rome Faraday IP1
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 7, 8, 0), firmwareConfigurationVersion) ||  // Rome Faraday IP2
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 7, 9, 0), firmwareConfigurationVersion) ||  // Rome Faraday IP3
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 7, 10, 0), firmwareConfigurationVersion);    // Rome Faraday IP4
        }

        /// <summary>
        /// Check for supported Rome Hopper firmware configuration versions.
        /// </summary>
        private static bool IsSupportedRomeHopperFirmwareConfiguration(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // The comments list IP2 to IP4+ only. No earlier Rome Hopper configuration is accepted
            // by this factory.
            return IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 2, 6, 0), firmwareConfigurationVersion) ||  // Rome Hopper IP2
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 2, 7, 0), firmwareConfigurationVersion) ||  // Rome Hopper IP3
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 2, 8, 0), firmwareConfigurationVersion) ||  // Rome Hopper IP4
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 2, 9, 0), firmwareConfigurationVersion);    // Rome Hopper IP4+
        }

        /// <summary>
        /// Check for supported Sydney Faraday firmware configuration versions.
        /// </summary>
        private static bool IsSupportedSydneyFaradayFirmwareConfiguration(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // The same exact-match rule applies as for the other families. Configurations outside
            // these four are rejected.
            return IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 10, 4, 0), firmwareConfigurationVersion) ||  // Sydney Faraday IP0
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 10, 5, 0), firmwareConfigurationVersion) ||  // Sydney Faraday IP1
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 10, 6, 0), firmwareConfigurationVersion) ||  // Sydney Faraday IP2
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 10, 7, 0), firmwareConfigurationVersion);    // Sydney Faraday IP3
        }

        /// <summary>
        /// Check for supported Sydney Hopper firmware configuration versions.
        /// </summary>
        private static bool IsSupportedSydneyHopperFirmwareConfiguration(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // Sydney Hopper is handled separately from Sydney Faraday and gets its own
            // implementation class.
            return IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 4, 4, 0), firmwareConfigurationVersion) ||  // Sydney Hopper IP0     
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 4, 5, 0), firmwareConfigurationVersion) ||  // Sydney Hopper IP1
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 4, 6, 0), firmwareConfigurationVersion) ||  // Sydney Hopper IP2
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 4, 7, 0), firmwareConfigurationVersion);    // Sydney Hopper IP3
        }

        /// <summary>
        /// Check for supported Tulum Faraday firmware configuration versions.
        /// </summary>
        private static bool IsSupportedTulumFaradayFirmwareConfiguration(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // Only two Tulum Faraday configurations are accepted, and both are served by
            // MobileCatchAllFeatureForTulumFaradayDevices.
            return IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 12, 2, 0), firmwareConfigurationVersion) ||  // Tulum Faraday IP2
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(10, 1, 12, 3, 0), firmwareConfigurationVersion);    // Tulum Faraday IP4
        }

        /// <summary>
        /// Check for supported Tulum Hopper firmware configuration versions.
        /// </summary>
        private static bool IsSupportedTulumHopperFirmwareConfiguration(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // Only two Tulum Hopper configurations are accepted. Later configurations are rejected
            // here even if the implementation class has parameters for them.
            return IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 6, 2, 0), firmwareConfigurationVersion) ||  // Tulum Hopper IP2
                   IsCompatibleConfiguration(new FirmwareConfigurationVersion(11, 0, 6, 3, 0), firmwareConfigurationVersion);    // Tulum Hopper IP4
        }

        /// <summary>
        /// Check if current firmware is compatible with the original version.
        /// The compatibility check rules are as follows:
        /// 1. The Platform ID and Platform Version must be exactly the same.
        /// 2. The Firmware ID and Fitting Breaking Version of both configuration versions must be the same.
        /// </summary>
        /// <param name="originalVersion">The original firmware configuration version.</param>
        /// <param name="other">The other firmware configuration version.</param>
        /// <returns>True if the current firmware version is compatible with the original version, otherwise false.</returns>
        private static bool IsCompatibleConfiguration(FirmwareConfigurationVersion originalVersion, FirmwareConfigurationVersion other)
        {
            // The cast to object forces a reference comparison with null. This bypasses any
            // overloaded == on FirmwareConfigurationVersion, which could otherwise fail on a null
            // operand.
            if ((object)other == null)
            {
                // A missing version is treated as unsupported rather than raising an exception.
                return false;
            }

            // Only these four properties are compared. Any other component of the version is
            // ignored, so two configurations differing only there count as compatible.
            return originalVersion.PlatformID == other.PlatformID &&
                   originalVersion.PlatformVersion == other.PlatformVersion &&
                   originalVersion.FirmwareID == other.FirmwareID &&
                   originalVersion.FittingBreakingVersion == other.FittingBreakingVersion;
        }
    }
}
