using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea
{
    /// <summary>
    /// The memory block layout of a manufacturer data area identity, by version.
    /// </summary>
    public interface IMdaBlockProvider
    {
        MemoryBlock GetMdaMemoryBlock(MdaIdentity identity, Version version, ICategorizedLogger logger);
    }

    /// <summary>
    /// The newest version of each manufacturer data area identity that a firmware configuration supports.
    /// </summary>
    public interface ICompatibleMdaVersionProvider
    {
        IDictionary<MdaIdentity, Version> GetLatestSupportedVersions(FirmwareConfigurationVersion configurationVersion, ICategorizedLogger logger);

        Version GetLatestSupportedVersion(MdaIdentity identity, FirmwareConfigurationVersion configurationVersion, ICategorizedLogger logger);
    }

    /// <summary>
    /// The values a manufacturer data area identity holds before anything is written to it.
    /// </summary>
    public interface ICompatibleDefaultMdaValueProvider
    {
        DigitalInstrumentValues GetDefaultValuesForIdentity(MdaIdentity identity, FirmwareConfigurationVersion configurationVersion, ICategorizedLogger logger);

        DigitalInstrumentValues GetDefaultValuesForIdentities(IEnumerable<MdaIdentity> identities, FirmwareConfigurationVersion configurationVersion, ICategorizedLogger logger);
    }

    public interface IMdaDefaults
    {
        /// <summary>The factory value of a manufacturer data area parameter.</summary>
        object GetDefaultValue(ParameterIdentifier mdaParameter);

        // Factory values that callers read by name through MdaDefaults.Common.
        int VersionMajor { get; }
        DateTimeOffset FittingTime { get; }
        IReadOnlyList<int> TinnitusStimulusShapingAlgorithms { get; }
        IReadOnlyList<int> TinnitusStimulusOtherShapingAlgorithms { get; }
        int VentOutCorrectionVectorIndex { get; }
        int TalnomexBasedAcousticModelingVersionNumber { get; }
        int TalnomexBasedAcousticModelingIndex { get; }
        bool IsTalnomexBasedAcousticModelingEnabled { get; }
        bool IsScifAllowed { get; }
    }
}
