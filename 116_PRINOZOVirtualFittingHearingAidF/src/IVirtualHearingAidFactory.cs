/*
 * Declares the factory that builds virtual hearing aids, and clones of them, for a hearing aid
 * configuration key. Each build takes an IInitialParameterValueProvider for the starting values,
 * together with patient data, target preferences and access to parameter properties and
 * quantization. The factory also exposes the directory, cache, data access, data path and model
 * discovery services it works with.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.HearingAid.Factory
{
    /// <summary>
    /// Creates virtual hearing aids (and clones of them) for a hearing aid configuration.
    /// </summary>
    public interface IVirtualHearingAidFactory
    {
        /// <summary>
        /// Services the factory holds, shared by every aid it builds.
        /// </summary>
        IDirectoryService DirectoryService { get; }
        IApplicationCache ApplicationCache { get; }
        RepositoryContainer DataAccess { get; }
        ICommonDataPath CommonDataPath { get; }
        ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> ModelDiscoveryMechanism { get; }

        /// <summary>
        /// The firmware configuration version and the manufacturing variation package are optional
        /// here, defaulting to null and 0.
        /// </summary>
        IVirtualHearingAid CreateVirtualHearingAid(IHearingAidConfigurationKey hearingAidConfigurationKey,
            IInitialParameterValueProvider initialParameterValueProvider,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess, IPatientData patientData,
            ITargetPreferences targetPreferences, FirmwareConfigurationVersion firmwareConfigurationVersion = null,
            int manufacturingVariationPackageId = 0);

        /// <summary>
        /// Like the overload above, but takes a function that gives the property and quantization
        /// access for a firmware configuration version instead of a fixed access object.
        /// </summary>
        IVirtualHearingAid CreateVirtualHearingAid(IHearingAidConfigurationKey hearingAidConfigurationKey,
            IInitialParameterValueProvider initialParameterValueProvider,
            Func<FirmwareConfigurationVersion, IParameterPropertyAndQuantizationAccess> getParameterPropertyAndQuantizationAccessFunc,
            IPatientData patientData, ITargetPreferences targetPreferences,
            FirmwareConfigurationVersion firmwareConfigurationVersion = null, int manufacturingVariationPackageId = 0);

        /// <summary>
        /// Here the firmware configuration version and the logical parameter interface version must
        /// both be passed.
        /// </summary>
        IVirtualHearingAid CreateVirtualHearingAid(IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            IInitialParameterValueProvider initialParameterValueProvider,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess, IPatientData patientData,
            ITargetPreferences targetPreferences, int manufacturingVariationPackageId = 0);

        /// <summary>
        /// Same inputs as the overload above plus callerName, and it builds a clone rather than a
        /// new aid.
        /// </summary>
        IVirtualHearingAid CreateVirtualHearingAidClone(IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            IInitialParameterValueProvider initialParameterValueProvider,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess, IPatientData patientData,
            ITargetPreferences targetPreferences, string callerName, int manufacturingVariationPackageId = 0);

        /// <summary>
        /// Lists the parameter identifiers for a configuration, its versions and package;
        /// IInitialParameterValueProvider methods take identifiers of the same type.
        /// </summary>
        IEnumerable<ParameterIdentifier> GetVhaParameterIdentifiers(IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion, int manufacturingVariationPackageId,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess);
    }
}
