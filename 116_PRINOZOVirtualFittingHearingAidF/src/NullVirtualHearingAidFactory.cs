using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Parameters;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;

// ReSharper disable once CheckNamespace
namespace PRINOZO.VirtualFitting.HearingAid.Factory
{
    /// <summary>
    /// Creates null VHAs.
    /// </summary>
    public class NullVirtualHearingAidFactory : IVirtualHearingAidFactory
    {
        /// <summary>The common.</summary>
        private static NullVirtualHearingAidFactory _common;

        /// <summary>
        /// Gets the common.
        /// </summary>
        public static IVirtualHearingAidFactory Common => ThreadSafe.LazyInit(ref _common);

        /// <summary>
        /// Create a VirtualHearingAid with the given hearingAidConfigurationKey and initialized to the 
        /// initialParameterValueProvider's initial parameter values.
        /// </summary>
        /// <param name="hearingAidConfigurationKey">The hearingAidConfigurationKey.</param>
        /// <param name="initialParameterValueProvider">The initial parameter value for the new VirtualHearingAid.</param>
        /// <param name="parameterPropertyAndQuantizationAccess"> The access to properties and quantization of the parameters.</param>
        /// <param name="patientData">Patient data.</param>
        /// <param name="targetPreferences">Target preferences.</param>
        /// <param name="firmwareConfigurationVersion">The firmware configuration version for the VHA.</param>
        /// <returns>Thus created VirtualHearingAid.</returns>
        /// <param name="manufacturingVariationPackageId">The manufacturing variation package for the VHA.</param>
        public IVirtualHearingAid CreateVirtualHearingAid(
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            IInitialParameterValueProvider initialParameterValueProvider,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FirmwareConfigurationVersion firmwareConfigurationVersion = null, int manufacturingVariationPackageId = 0)
        {
            // Every overload and property of this factory returns null, so a caller that takes it
            // from Common must handle a null hearing aid. It never builds one and never reads or
            // checks any of its arguments.
            return null;
        }

        /// <summary>
        /// Create a VirtualHearingAid with the given hearingAidConfigurationKey and initialized to the 
        /// initialParameterValueProvider's initial parameter values.
        /// </summary>
        /// <param name="hearingAidConfigurationKey">The hearingAidConfigurationKey.</param>
        /// <param name="initialParameterValueProvider">The initial parameter value for the new VirtualHearingAid.</param>
        /// <param name="getParameterPropertyAndQuantizationAccessFunc">The access to properties and quantization of the parameters.</param>
        /// <param name="patientData">Patient data.</param>
        /// <param name="targetPreferences">Target preferences.</param>
        /// <param name="firmwareConfigurationVersion">The firmware configuration version for the VHA.</param>
        /// <returns>Thus created VirtualHearingAid.</returns>
        /// <param name="manufacturingVariationPackageId">The manufacturing variation package for the VHA.</param>
        public IVirtualHearingAid CreateVirtualHearingAid(
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            IInitialParameterValueProvider initialParameterValueProvider,
            Func<FirmwareConfigurationVersion, IParameterPropertyAndQuantizationAccess> getParameterPropertyAndQuantizationAccessFunc,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FirmwareConfigurationVersion firmwareConfigurationVersion = null,
            int manufacturingVariationPackageId = 0)
        {
            // This overload takes a function that maps a firmware version to parameter access
            // instead of a ready access object. The function is never called and null is returned.
            return null;
        }

        /// <summary>
        /// Create a VirtualHearingAid with the given hearingAidConfiguration and initialized with the instrumentValues.
        /// </summary>
        /// <param name="hearingAidConfigurationKey">The hearingAidConfigurationKey.</param>
        /// <param name="firmwareConfigurationVersion">The firmware configuration version for the VHA.</param>
        /// <param name="logicalParameterInterfaceVersion"> The logical parameter interface version for the VHA </param>
        /// <param name="initialParameterValueProvider">The initial parameter value for the new VirtualHearingAid.</param>
        /// <param name="parameterPropertyAndQuantizationAccess"> The access to properties and quantization of the parameters.</param>
        /// <param name="patientData">Patient data.</param>
        /// <param name="targetPreferences">Target preferences.</param>
        /// <param name="manufacturingVariationPackageId">The manufacturing variation package for the VHA.</param>
        /// <returns>Thus created VirtualHearingAid.</returns>
        public IVirtualHearingAid CreateVirtualHearingAid(
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            IInitialParameterValueProvider initialParameterValueProvider,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            int manufacturingVariationPackageId = 0)
        {
            // Here the firmware configuration version and logical parameter interface version are
            // required rather than optional, but they are ignored the same way and the result is
            // always null.
            return null;
        }

        /// <summary>
        /// Create a VirtualHearingAid with the given hearingAidConfiguration and initialized with the instrumentValues.
        /// </summary>
        /// <param name="hearingAidConfigurationKey">The hearingAidConfigurationKey.</param>
        /// <param name="firmwareConfigurationVersion">The firmware configuration version for the VHA.</param>
        /// <param name="logicalParameterInterfaceVersion"> The logical parameter interface version for the VHA </param>
        /// <param name="initialParameterValueProvider">The initial parameter value for the new VirtualHearingAid.</param>
        /// <param name="parameterPropertyAndQuantizationAccess"> The access to properties and quantization of the parameters.</param>
        /// <param name="patientData">Patient data.</param>
        /// <param name="targetPreferences">Target preferences.</param>
        /// <param name="callerName">Name of the caller.</param>
        /// <param name="manufacturingVariationPackageId">The manufacturing variation package for the VHA.</param>
        /// <returns>Thus created VirtualHearingAid.</returns>
        public IVirtualHearingAid CreateVirtualHearingAidClone(
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            IInitialParameterValueProvider initialParameterValueProvider,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            string callerName,
            int manufacturingVariationPackageId = 0)
        {
            // The clone variant also takes a caller name, yet it produces no clone. Code that
            // expects a copy of an existing device gets null and must not dereference it.
            return null;
        }

        /// <summary>
        /// Returns all parameter identifiers for a VHA with the given hearingAidConfiguration and
        /// manufacturingVariationPackageId.
        /// </summary>
        /// <param name="hearingAidConfigurationKey">The hearingAidConfigurationKey.</param>
        /// <param name="firmwareConfigurationVersion">The firmware configuration version for the VHA.</param>
        /// <param name="logicalParameterInterfaceVersion">The logical parameter interface version for the VHA</param>
        /// <param name="manufacturingVariationPackageId">The manufacturing variation package for the VHA.</param>
        /// <param name="parameterPropertyAndQuantizationAccess">
        /// The access to properties and quantization of the parameters.
        /// </param>
        /// <returns>Thus created VirtualHearingAid.</returns>
        public IEnumerable<ParameterIdentifier> GetVhaParameterIdentifiers(
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            int manufacturingVariationPackageId,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess)
        {
            // This returns a null sequence, not an empty one, so enumerating the result without a
            // null check throws a NullReferenceException.
            return null;
        }

        ///<summary>
        /// Get the InstrumentSpecifications' file directory service.
        ///</summary>
        ///<value>
        /// The VHAs' file directory service, <see cref="IDirectoryService"/>.
        ///</value>
        public IDirectoryService DirectoryService => null;

        /// <summary>
        /// Gets the shared parameter meta store
        /// </summary>
        public IApplicationCache ApplicationCache => null;

        /// <summary>
        /// Gets the data access.
        /// </summary>
        public RepositoryContainer DataAccess => null;

        /// <summary>
        /// Gets the common data path.
        /// </summary>
        public ICommonDataPath CommonDataPath => null;

        /// <summary>
        /// Gets the model discovery mechanism.
        /// </summary>
        /// <value>The model discovery mechanism.</value>
        public ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> ModelDiscoveryMechanism => null;
    }
}
