/*
 * Creates one or several clones of a virtual hearing aid through any IVirtualHearingAidFactory.
 * The source state is serialized once and wrapped in a
 * SimulationSpecifiedValueInitialParameterValueProvider, which seeds every clone made during that
 * enumeration. The single-clone methods delegate to the multi-clone ones with a count of one and
 * take the first result. The overloads that take a source aid read its configuration key, firmware
 * and interface versions and serialization orchestrator from the aid itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;

namespace PRINOZO.VirtualFitting.HearingAid.Factory
{
    public static class VirtualHearingAidFactoryExtensions
    {
        /// <summary>
        /// Calling First runs the lazy clone sequence at once, so a serialization error appears
        /// here, and only one clone is built because First stops after the first item.
        /// </summary>
        public static IVirtualHearingAid CreateVirtualHearingAidClone(
            this IVirtualHearingAidFactory factory,
            IVirtualHearingAid sourceAid,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            string callerName)
        {
            return factory
                .CreateVirtualHearingAidClones(sourceAid, patientData, targetPreferences, parameterPropertyAndQuantizationAccess, callerName, 1)
                .First();
        }

        /// <summary>
        /// The source aid supplies its configuration, versions and serialization orchestrator,
        /// while the caller supplies patient data, target preferences and parameter access.
        /// </summary>
        public static IEnumerable<IVirtualHearingAid> CreateVirtualHearingAidClones(
            this IVirtualHearingAidFactory factory,
            IVirtualHearingAid sourceAid,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            string callerName,
            int count)
        {
            return factory.CreateVirtualHearingAidClones(
                sourceAid.HearingAidConfiguration.ToHearingAidConfigurationKey(),
                sourceAid.FirmwareConfigurationVersion,
                sourceAid.LogicalParameterInterfaceVersion,
                patientData,
                targetPreferences,
                sourceAid.SerializationOrchestrator,
                parameterPropertyAndQuantizationAccess,
                callerName,
                count);
        }

        /// <summary>
        /// The same single-clone shortcut, for callers that hold the aid's parts rather than the
        /// aid.
        /// </summary>
        public static IVirtualHearingAid CreateVirtualHearingAidClone(
            this IVirtualHearingAidFactory factory,
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            ISerializationOrchestrator serializationOrchestrator,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            string callerName)
        {
            return factory
                .CreateVirtualHearingAidClones(
                        hearingAidConfigurationKey,
                        firmwareConfigurationVersion,
                        logicalParameterInterfaceVersion,
                        patientData,
                        targetPreferences,
                        serializationOrchestrator,
                        parameterPropertyAndQuantizationAccess,
                        callerName,
                        1)
                .First();
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the result is enumerated, not even the count
        /// check or the serialization. Enumerating it twice serializes again and builds a new set
        /// of clones.
        /// </summary>
        public static IEnumerable<IVirtualHearingAid> CreateVirtualHearingAidClones(
            this IVirtualHearingAidFactory factory,
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            ISerializationOrchestrator serializationOrchestrator,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            string callerName,
            int count)
        {
            // Example: count 0 throws ArgumentOutOfRangeException on the first MoveNext, and count
            // 3 yields three clones.
            if (count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(count), count, "When creating instrument clones, count parameter cannot be less than 1.");
            }

            // Values not meant to be written to an aid are included, so the clones receive them
            // too.
            var sourceModeledInstrumentValues = serializationOrchestrator.Serialize(includeValuesNotToBeWrittenToAnAid: true);
            // One provider is shared by all clones of this enumeration.
            var initialParameterValueProvider = new SimulationSpecifiedValueInitialParameterValueProvider(sourceModeledInstrumentValues);

            for (var i = 0; i < count; i++)
            {
                // Each clone is created only when the caller asks for the next item.
                yield return factory.CreateVirtualHearingAidClone(
                    hearingAidConfigurationKey,
                    firmwareConfigurationVersion,
                    logicalParameterInterfaceVersion,
                    initialParameterValueProvider,
                    parameterPropertyAndQuantizationAccess,
                    patientData,
                    targetPreferences,
                    callerName);
            }
        }
    }
}
